/*
 * Carries the program's TCP traffic with a server. The client side sends short ASCII commands to
 * port 3700 and reads length-prefixed replies, and a listener on port 3710 accepts incoming
 * connections. OpenConnection must succeed before Client_Send_GetReply is used, because both share
 * the static client and stream. Each reply is saved as a file under the Database folder, loaded
 * into tbl_CARD_DATA, or turned into text in returnMessage. The result is then announced by
 * raising a static event. The listener writes to the same returnMessage and raises
 * Evn_ReturnServerMessage from thread-pool threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.IO;
using System.Net;
using System.Windows;
using System.Data;
using System.Runtime.Remoting.Channels;
using System.Data.OleDb;
using Microsoft.Win32;
using Log = System.Diagnostics.EventLog;
using ClientConnect;
using System.Threading;
using System.IO.Packaging;
using System.Collections;
using System.Windows.Markup;
using Point = System.Drawing.Point;

namespace FendaRio
{
    public class Class_Connect1
    {
        public static TcpListener tcpListener;
        public static Thread listeningThread;
        /// <summary>
        /// Holds the connection error text that OpenConnection sets when the connect fails.
        /// </summary>
        public static string message;

        public static bool bool_ServerConnected;
        public static IPAddress serverIp;
        public static int serverPort;

        public static TcpClient client;
        public static NetworkStream stream;

        public static string command;
        public static string returnMessage;
        /// <summary>
        /// Raw receive buffer from the last listener read: all 20000 bytes, including the zeros
        /// past the received data.
        /// </summary>
        public static byte[] data_ServerListner;
        public static string GotInfofromServer;

        public static DataTable tbl_CARD_DATA = new DataTable();
        public static DataTable tbl_AREA_GROUP = new DataTable();
        /// <summary>
        /// BaseDirectory normally ends in a separator, so the paths below append folder and file
        /// names to it directly.
        /// </summary>
        public static string ApplicationDir = System.AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// These events are raised with Invoke and no null check. A handler must be attached to
        /// each one before any path that raises it runs, or a NullReferenceException follows.
        /// </summary>
        public static event Handelevents Evn_ReturnServerMessage;
        public static event Handelevents Evn_ReturnDatabase;
        public static event Handelevents Evn_ReturnConnection;
        public static event Handelevents Evn_ReturnError;

        public static void OpenConnection(string serverip)
        {
            // Parse throws FormatException on a malformed address, and that exception is not
            // caught here.
            serverIp = System.Net.IPAddress.Parse(serverip);
            serverPort = 3700;

            client = new System.Net.Sockets.TcpClient();

            try
            {
                // A failed connect returns before the Database folder is created, leaving
                // bool_ServerConnected false and the error text in message.
                client.Connect(serverIp, serverPort);
                bool_ServerConnected = true;
            }
            catch (SocketException e)
            {
                Console.WriteLine("Cannot connect to the server.");
                Console.WriteLine(e.ToString());
                message = "Cannot connect to the server." + "\n" + e.ToString();
                bool_ServerConnected = false;
                return;
            }

            

            //if dir doesnt exist.
            if (!Directory.Exists(ApplicationDir + "Database"))
            {
                Directory.CreateDirectory(ApplicationDir + "Database");
            }
        }

        //Connect to server.
        //Send a message to the server; then WAIT for a specific reply. And then show the message
        public static async Task Client_Send_GetReply(string message)
        {
            command = message;

            int bufferSize = 1024; // Adjust buffer size as needed
            int bytesRead = 0;
            int allBytesRead = 0;

            // The method contains no await, so it reads and writes the stream synchronously and
            // returns an already completed task. A null client makes it do nothing.
            if (client == null) { return; }

            stream = client.GetStream();

  
            // message must have at least four characters, or Substring throws before anything is
            // sent. A T111 command is sent as the ASCII command text followed directly by the raw
            // bytes of TempImg.jpg, in one write with no separator or length.
            if (command.Substring(0, 4) == "T111")
            {
                byte[] commandStart = new byte[0];
                byte[] commandEnd = new byte[0];
                byte[] ImageBytes = new byte[0];

                string ApplicationDir = System.AppDomain.CurrentDomain.BaseDirectory;
                ImageBytes = File.ReadAllBytes(ApplicationDir + "\\TempImg.jpg");

                commandStart = Encoding.ASCII.GetBytes(command);

                IEnumerable<byte> combinedArrays = commandStart.Concat(ImageBytes);
                byte[] result = combinedArrays.ToArray();

                Console.Write(result.Length);

                stream.Write(result, 0, result.Length);

            }
            else
            {
                // ASCII encodes one byte per character, so command.Length is also the byte count.
                stream.Write(Encoding.ASCII.GetBytes(command), 0, command.Length);
            }

            //First Received Lenght
            byte[] length = new byte[4];
            // Every reply starts with a 4-byte length read in the machine's byte order, which is
            // little-endian on x86 and x64, so the bytes 00 04 00 00 give 1024.
            bytesRead = stream.Read(length, 0, 4);
            int dataLength = BitConverter.ToInt32(length, 0);


            // A short read of the prefix or a negative length aborts with an exception. A zero
            // length skips the loop and yields an empty payload.
            if (bytesRead < 4 || dataLength < 0)
            {
                throw new InvalidDataException("Invalid reply length received from the server.");
            }

            int bytesLeft = dataLength; // data.Length is length sent

            // This byte[] holds the whole data once it has been received
            byte[] data;

            using (MemoryStream received = new MemoryStream())
            {
                // This byte[] holds the received bytes
                byte[] packet = new byte[bufferSize];

                while (bytesLeft > 0)
                {

                    // One Read can return fewer bytes than asked, so the loop keeps reading, at
                    // most 1024 bytes at a time, until the announced length has arrived. A
                    // 2500-byte reply takes at least three reads: 1024, 1024 and 452.
                    int nextPacketSize = (bytesLeft > bufferSize) ? bufferSize : bytesLeft;

                    bytesRead = stream.Read(packet, 0, nextPacketSize);
                    if (bytesRead <= 0)
                    {
                        throw new IOException("Connection closed before the full reply was received.");
                    }

                    received.Write(packet, 0, bytesRead);

                    allBytesRead = allBytesRead + bytesRead;
                    bytesLeft = bytesLeft - bytesRead;
                }

                data = received.ToArray();
            }

            if (String.IsNullOrEmpty(command))
            {
                stream.Close();
            }
            else
            {
                //Check if its the tables that gets save.
                if (command == "T101")  //Card_Access
                {
                    // T101 to T104 overwrite whole .mdb files in the Database folder with the
                    // received bytes; the handler sees only the fixed reply code in returnMessage.
                    File.WriteAllBytes(Class_Connect1.ApplicationDir + "Database\\Access.mdb", data);
                    returnMessage = "R101";
                    Evn_ReturnServerMessage.Invoke();
                }
                else if (command == "T102") //Card_Area
                {
                    File.WriteAllBytes(Class_Connect1.ApplicationDir + "Database\\Area.mdb", data);
                    returnMessage = "R102";
                    Evn_ReturnServerMessage.Invoke();
                }
                else if (command == "T103") //Card_Temp
                {
                    File.WriteAllBytes(Class_Connect1.ApplicationDir + "Database\\Card.mdb", data);
                    returnMessage = "R103";
                    Evn_ReturnServerMessage.Invoke();
                }
                else if (command == "T104") //Report
                {
                    File.WriteAllBytes(Class_Connect1.ApplicationDir + "Database\\Report.mdb", data);
                    returnMessage = "R104";
                    Evn_ReturnServerMessage.Invoke();
                }
                else if (command == "T105")  //Has to save a as XML
                {
                    // T105 loads the payload as XML into tbl_CARD_DATA without touching disk and
                    // raises Evn_ReturnDatabase instead of the message event. Clear drops the
                    // existing rows but keeps the table's columns.
                    MemoryStream xmlStream = new MemoryStream(data);

                    tbl_CARD_DATA.Clear();


                    StreamReader reader = new StreamReader(xmlStream);
                    tbl_CARD_DATA.ReadXml(reader);

                    Evn_ReturnDatabase.Invoke();
                }
                else if (command == "T106")  //Card Backup
                {
                    File.WriteAllBytes(Class_Connect1.ApplicationDir + "Database\\CardXML.xml", data);
                    returnMessage = "R106";
                    Evn_ReturnServerMessage.Invoke();
                }
                else if (command == "T107")  //Card Backup
                {
                    File.WriteAllBytes(Class_Connect1.ApplicationDir + "Database\\CARDJson.json", data);
                    returnMessage = "R107";
                    Evn_ReturnServerMessage.Invoke();
                }
                else if (command == "T108")  //Card Add.
                {
                    // On .NET Framework, Encoding.Default is the system ANSI code page, so the
                    // text the server sends must use that page.
                    returnMessage = System.Text.Encoding.Default.GetString(data);
                    Evn_ReturnServerMessage.Invoke();
                }
                else if (command == "T109")  //process_photo.
                {
                    returnMessage = System.Text.Encoding.Default.GetString(data);
                    Evn_ReturnServerMessage.Invoke();
                }
                else if (command == "T10X")  //Live
                {
                    // The status commands from here on ignore the payload bytes and report only
                    // their fixed reply code.
                    returnMessage = "R10X";
                    Evn_ReturnServerMessage.Invoke();
                }
                else if (command == "T10U")  //Record Save
                {
                    returnMessage = "R10U";
                    Evn_ReturnServerMessage.Invoke();
                }
                else if (command == "T110")  //Record Save
                {
                    returnMessage = "R110";
                    Evn_ReturnServerMessage.Invoke();
                }
                else if (command == "T00X")  //NVR On Action.
                {
                    returnMessage = "R00X";
                    Evn_ReturnServerMessage.Invoke();
                }
                else if (command == "T00S")  //NVR On Action.
                {
                    returnMessage = "R00S";
                    Evn_ReturnServerMessage.Invoke();
                }
                else if (command == "T001")  //GetAccessData.
                {
                    returnMessage = "R001";
                    Evn_ReturnServerMessage.Invoke();
                }
                else if (command == "T200")   //Not Used.
                {
                    returnMessage = "R200";
                    Evn_ReturnServerMessage.Invoke();
                }
                else
                {
                    // Any other command, T111 included, passes the payload through as text. A
                    // reply shorter than five characters makes Substring throw before the event is
                    // raised.
                    returnMessage = System.Text.Encoding.Default.GetString(data);
                    string subreturn = returnMessage.Substring(0, 5);
                    Evn_ReturnServerMessage.Invoke();
                }

            }

        }

        /// <summary>
        /// Tells the server the session is ending by sending the ASCII text Close. Every exception
        /// is swallowed, bool_ServerConnected turns false only if the write succeeds, and the
        /// TcpClient is not closed here.
        /// </summary>
        public static void Client_Close()
        {
            try
            {

                try
                {
                    // If GetStream fails, for example on a null or disconnected client, stream
                    // keeps its previous value and the write below uses that.
                    stream = client.GetStream();

                }
                catch (Exception)
                {
                    //if lost connection.
                }


                string Close = "Close";
                try
                {
                    stream.Write(Encoding.ASCII.GetBytes(Close), 0, Close.Length);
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
            // The listener binds port 3710 on every local interface; Start throws a
            // SocketException if the port is already taken, for example by a second call.
            int listenerPort = 3710;
            tcpListener = new TcpListener(System.Net.IPAddress.Any, listenerPort);
            tcpListener.Start();


            listeningThread = new Thread(new ThreadStart(ListenForClients));

            // A background thread does not keep the process alive once the last foreground thread
            // ends.
            listeningThread.IsBackground = true;
            listeningThread.Start();

            // P3710x reports, through the usual message event, that the listener is up.
            returnMessage = "P3710x";
            Evn_ReturnServerMessage.Invoke();
        }

        public static void ListenForClients()
        {
            while (true)
            {
                TcpClient client = tcpListener.AcceptTcpClient();
                // Each accepted connection is handed to the thread pool, so the loop can return to
                // AcceptTcpClient at once; the loop has no exit condition.
                ThreadPool.QueueUserWorkItem(new WaitCallback(HandleClient), client);
            }
        }

        public static void HandleClient(object state)
        {
            TcpClient client = (TcpClient)state;
            NetworkStream stream = client.GetStream();

            byte[] buffer = new byte[20000];

            // A single Read takes whatever has arrived, up to 20000 bytes. A longer message, or
            // one split across packets, is cut off at this point, because the connection is not
            // read again.
            int bytesRead = stream.Read(buffer, 0, buffer.Length);

            string receivedMessage = Encoding.ASCII.GetString(buffer, 0, bytesRead);

            data_ServerListner = buffer;
            // Handlers run on this pool thread, not the UI thread. They read the shared static
            // fields, which a concurrent client may already have replaced.
            returnMessage = receivedMessage;

            Evn_ReturnServerMessage.Invoke();
        }
    }
}
