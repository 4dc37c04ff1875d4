/*
 * Talks to a server over TCP by sending short ASCII command codes to port 3700 and reading
 * length-prefixed replies, and also listens on port 3710 for messages the server pushes.
 * OpenConnection must run first, because it sets the shared client. Client_Send_GetReply then
 * writes a command and reads the reply, and by command code it saves the reply to a file under
 * Database, loads it into a table, or decodes it as text. Results pass through static fields such
 * as returnMessage, and handlers read those fields after a parameterless static event fires.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace ClientConnect
{
    public class Class_Connect
    {

        /// <summary>
        /// Filled from the XML reply to T105, and cleared before each load so rows never pile up
        /// across requests.
        /// </summary>
        public static DataTable tbl_CARD_DATA = new DataTable();
        public static DataTable tbl_AREA_GROUP = new DataTable();
        /// <summary>
        /// Base for every file path built here; the Database subfolder under it is created by
        /// OpenConnection.
        /// </summary>
        public static String ApplicationDir = AppDomain.CurrentDomain.BaseDirectory;

        public static TcpListener tcpListener;
        public static Thread listeningThread;
        /// <summary>
        /// Holds the error text when OpenConnection fails; a later success does not clear it.
        /// </summary>
        public static string message;
        public static event Handelevents Evn_ReturnServerMessage;
        public static event Handelevents Evn_ReturnDatabase;
        public static event Handelevents Evn_ReturnConnection;
        public static event Handelevents Evn_ReturnError;

        /// <summary>
        /// Set true only after Connect succeeds, and cleared by a failed connect or once
        /// Client_Close writes its close message.
        /// </summary>
        public static Boolean bool_ServerConnected = false;

        public static IPAddress serverIp;
        public static int serverPort;
        public static TcpClient client;
        public static NetworkStream stream;
        public static string command;
        /// <summary>
        /// Result slot that Evn_ReturnServerMessage handlers read: either a fixed R-code, or a
        /// decoded reply or pushed message.
        /// </summary>
        public static string returnMessage;



        /// <summary>
        /// The whole 20000-byte receive buffer of the last pushed message, zero past the bytes
        /// actually read.
        /// </summary>
        public static byte[] data_ServerListner;
        public static string GotInfofromServer;



        /// <summary>
        /// Parse sits before the try, so a malformed address throws to the caller; only socket
        /// errors are caught and reported.
        /// </summary>
        public static void OpenConnection(string serverip)
        {
            serverIp = IPAddress.Parse(serverip);
            serverPort = 3700;
            client = new TcpClient();
            try
            {
                client.Connect(serverIp, serverPort);
                bool_ServerConnected = true;
            }
            catch (SocketException ex)
            {
                Console.WriteLine("Cannot connect to the server.");
                Console.WriteLine(ex.ToString());

                message = "Cannot connect to the server.\n" + ex.ToString();
                bool_ServerConnected = false;
                return;
            }

            // Reached only after a successful connect, so a failed attempt leaves the Database
            // folder uncreated.
            if (!Directory.Exists(ApplicationDir + "Database"))
            {
                Directory.CreateDirectory(ApplicationDir + "Database");
            }
        }

        /// <summary>
        /// Contains no await, so it runs to completion on the caller's thread before its task is
        /// returned. If OpenConnection never ran, it returns without doing anything.
        /// </summary>
        public static async Task Client_Send_GetReply(string message)
        {
            command = message;
            int bufferSize = 1024;
            int bytesRead = 0;

            if (client == null)
            {
                return;
            }

            stream = client.GetStream();

            // T111 sends the command text followed directly by the raw bytes of TempImg.jpg, with
            // no separator or length between them.
            if (command.StartsWith("T111", StringComparison.Ordinal))
            {

                byte[] ImageBytes = File.ReadAllBytes(ApplicationDir + "\\TempImg.jpg");
                byte[] commandStart = Encoding.ASCII.GetBytes(command);

                var result = commandStart.Concat(ImageBytes).ToArray();
                stream.Write(result, 0, result.Length);
            }
            else
            {
                // ASCII gives one byte per character, so the character count equals the byte
                // count.
                stream.Write(Encoding.ASCII.GetBytes(command), 0, command.Length);
            }



            // Every reply begins with a 4-byte length, and the loop repeats because a single Read
            // may return fewer bytes than asked.
            byte[] length = new byte[4];
            for (int lengthRead = 0; lengthRead < 4; lengthRead += bytesRead)
            {
                bytesRead = stream.Read(length, lengthRead, 4 - lengthRead);
                if (bytesRead == 0)
                {
                    throw new IOException("The server closed the connection.");
                }
            }

            // BitConverter uses the machine's byte order, so on a little-endian machine the bytes
            // 00 04 00 00 give 1024.
            int dataLength = BitConverter.ToInt32(length, 0);
            if (dataLength < 0)
            {
                throw new InvalidDataException("Invalid reply length.");
            }
            // A zero length skips the loop and passes an empty array on.
            int bytesLeft = dataLength;
            byte[] data;

            using (MemoryStream received = new MemoryStream())
            {
                byte[] packet = new byte[bufferSize];
                while (bytesLeft > 0)
                {
                    // Reads at most 1024 bytes at a time: a 2500-byte reply asks for 1024, 1024,
                    // then 452 when each read fills fully.
                    int nextPacketSize = (bytesLeft > bufferSize) ? bufferSize : bytesLeft;

                    bytesRead = stream.Read(packet, 0, nextPacketSize);
                    if (bytesRead == 0)
                    {
                        throw new IOException("The server closed the connection before the whole reply arrived.");
                    }
                    received.Write(packet, 0, bytesRead);
                    bytesLeft -= bytesRead;
                }
                data = received.ToArray();
            }


            // For an empty command the reply is still read, but the stream is then closed and no
            // event fires.
            if (string.IsNullOrEmpty(command))
            {
                stream.Close();
            }
            else if (command == "T101")
            {
                // T101 to T104 each overwrite one database file with the reply bytes and report a
                // fixed R-code.
                File.WriteAllBytes(ApplicationDir + @"Database\Access.mdb", data);
                returnMessage = "R101";

                Evn_ReturnServerMessage();
            }
            else if (command == "T102")
            {
                File.WriteAllBytes(ApplicationDir + @"Database\Area.mdb", data);
                returnMessage = "R102";

                Evn_ReturnServerMessage();
            }
            else if (command == "T103")
            {
                File.WriteAllBytes(ApplicationDir + @"Database\Card.mdb", data);
                returnMessage = "R103";

                Evn_ReturnServerMessage();
            }
            else if (command == "T104")
            {
                File.WriteAllBytes(ApplicationDir + @"Database\Report.mdb", data);
                returnMessage = "R104";

                Evn_ReturnServerMessage();
            }
            else if (command == "T105")
            {

                // Parses with DTDs prohibited and no external resolver, then raises
                // Evn_ReturnDatabase instead of the message event, leaving returnMessage
                // unchanged.
                MemoryStream xmlStream = new MemoryStream(data);
                tbl_CARD_DATA.Clear();
                System.IO.StreamReader reader = new System.IO.StreamReader(xmlStream);
                tbl_CARD_DATA.ReadXml(XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));

                Evn_ReturnDatabase();
            }
            else if (command == "T106")
            {
                File.WriteAllBytes(ApplicationDir + @"Database\CardXML.xml", data);
                returnMessage = "R106";

                Evn_ReturnServerMessage();
            }
            else if (command == "T107")
            {
                File.WriteAllBytes(ApplicationDir + @"Database\CARDJson.json", data);
                returnMessage = "R107";
                Evn_ReturnServerMessage();
            }
            else if (command == "T108")
            {
                // T108 and T109 pass the reply on as text decoded with the platform default
                // encoding.
                returnMessage = Encoding.Default.GetString(data);
                Evn_ReturnServerMessage();
            }
            else if (command == "T109")
            {
                returnMessage = Encoding.Default.GetString(data);

                Evn_ReturnServerMessage();
            }
            else if (command == "T10X")
            {
                // These commands ignore the reply bytes and report a fixed code, which is the
                // command with its T replaced by R.
                returnMessage = "R10X";
                Evn_ReturnServerMessage();
            }
            else if (command == "T10U")
            {
                returnMessage = "R10U";
                Evn_ReturnServerMessage();
            }
            else if (command == "T110")
            {
                returnMessage = "R110";
                Evn_ReturnServerMessage();
            }
            else if (command == "T00X")
            {
                returnMessage = "R00X";
                Evn_ReturnServerMessage();
            }
            else if (command == "T00S")
            {
                returnMessage = "R00S";
                Evn_ReturnServerMessage();

            }
            else if (command == "T001")
            {
                returnMessage = "R001";
                Evn_ReturnServerMessage();
            }
            else if (command == "T200")
            {
                returnMessage = "R200";
                Evn_ReturnServerMessage();
            }
            else
            {
                // Any unlisted command, T111 included, lands here.
                returnMessage = Encoding.Default.GetString(data);//return code from the message
                Evn_ReturnServerMessage();

            }
        }

        /// <summary>
        /// Every failure is swallowed, so the call never throws, and the connected flag changes
        /// only if the write succeeds.
        /// </summary>
        public static void Client_Close()
        {
            try
            {
                String buffer = "Close";
                try
                {

                    // If GetStream fails, stream keeps its earlier value, and the write below uses
                    // that.
                    stream = client.GetStream();
                }
                catch (Exception)
                {

                }

                try
                {

                    stream.Write(Encoding.ASCII.GetBytes(buffer), 0, buffer.Length);
                    bool_ServerConnected = false;
                }
                catch
                {

                }
            }
            catch
            {

            }

        }

        public static void StartClientlistner()
        {
            // Accepts on all interfaces, on a port separate from the 3700 used for requests.
            int listenPort = 3710;
            tcpListener = new TcpListener(IPAddress.Any, listenPort);
            tcpListener.Start();

            listeningThread = new Thread(new ThreadStart(ListenForClients));
            // Because the thread is a background thread, the endless accept loop does not keep the
            // process alive.
            listeningThread.IsBackground = true;
            listeningThread.Start();

            returnMessage = "P3710x";
            Evn_ReturnServerMessage();

        }

        /// <summary>
        /// Blocks on each accept and hands every connection to the thread pool, so handling one
        /// message does not hold up the next accept.
        /// </summary>
        public static void ListenForClients()
        {
            while (true)
            {
                TcpClient client = tcpListener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(HandleClient, client);
            }
        }

        /// <summary>
        /// Runs on a pool thread and does a single Read of up to 20000 bytes, so a longer or split
        /// message keeps only what that read returned. It overwrites the shared statics and raises
        /// the event on that thread.
        /// </summary>
        public static void HandleClient(object state)
        {
            TcpClient client = (TcpClient)state;
            NetworkStream stream = client.GetStream();
            byte[] buffer = new byte[20000];

            int bytesRead = stream.Read(buffer, 0, buffer.Length);
            string message = Encoding.ASCII.GetString(buffer, 0, bytesRead);


            data_ServerListner = buffer;
            returnMessage = message;
            Evn_ReturnServerMessage();
            client.Close();
        }

    }
}

/// <summary>
/// Takes no arguments, so handlers read their results from the static fields.
/// </summary>
public delegate void Handelevents();
