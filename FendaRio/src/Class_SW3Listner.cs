/*
 * Runs a TCP listener that receives pipe-delimited event strings from connected devices and
 * dispatches them by their type code to card-database updates, reader events and camera triggers.
 * MainListner binds the socket and blocks in Start_Listner, which starts one HandleDeivce thread
 * per accepted client. Each thread feeds every received chunk through the shared EventData field
 * into Convert_Data, one chunk at a time under EventLock. Parsed user fields live in static USER_*
 * fields that Split_R110 or Split_T1200_Data fill before UpdateUserData or Load_DBUser_Info read
 * them. The remaining methods send fixed-format T2100 and T3000 requests through the single shared
 * external_Link.
 */
using ClientConnect;
using ExtLink;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;

namespace FendaRio
{
    /// <summary>
    /// Holds only static state, so every listener thread, parser and sender works on the same
    /// fields.
    /// </summary>
    class Class_SW3Listner
    {
        /// <summary>
        /// One link object is shared by ConnectTo_SW3ExLink, stopConnection and every T2100/T3000
        /// sender, so it must be initialised before those senders can get a response.
        /// </summary>
        public static ExternalLinkInterface external_Link = new ExternalLinkInterface();
        /// <summary>
        /// Written only inside the EventLock block in HandleDeivce and read by Convert_Data, which
        /// takes no parameter and relies on this field.
        /// </summary>
        public static string EventData;
        public static string EventType;
        public static string EventCardNo;
        public static string EventCardTrigGRP;
        public static string EventBreaks;
        public static string EventItemNo;
        public static string EventTD;
        public static string EventCardRef;
        public static string EventEvnRef;
        public static string EventTransaction;
        public static string ConvertData;
        /// <summary>
        /// Overwritten by every accepted connection, so it refers only to the most recent client;
        /// each handler thread keeps its own reference.
        /// </summary>
        public static TcpClient client;
        public static TcpClient clientsend;
        public static TcpListener server;
        public static int GetPort;
        public static Thread t;
        public static bool connected;
        /// <summary>
        /// Replaced on each MainListner call after the previous instance is stopped.
        /// </summary>
        public static TcpListenerEx listner;
        /// <summary>
        /// The USER_* fields carry one parsed user record from Split_R110 or Split_T1200_Data to
        /// UpdateUserData and Load_DBUser_Info; a field a parser does not set keeps its previous
        /// value.
        /// </summary>
        public static int USER_REFERENCE;
        public static string USER_DT;
        public static string USER_NAME;
        public static string USER_FIRST_NAMES;
        public static string USER_CARD_NUM;
        public static int USER_STATUS;
        public static int USER_AREA_GRP;
        public static string USER_CM_PHOTO;
        public static int USER_COUNT_GRP;
        /// <summary>
        /// These events are raised with no arguments, so their handlers take their data from shared
        /// fields such as Class_References and the USER_* fields.
        /// </summary>
        public static event EventHandler evn_SendUserToAll;
        public static event EventHandler evn_DelUserFromAllReaders;
        public static event EventHandler evn_DownloadAllUsersToReader;
        public static event EventHandler evn_CleanFacialReader;
        public static event EventHandler Check_Listen_true;
        public static event EventHandler Check_Listen_false;
        public static event EventHandler Trig_Stop_connection;
        public static event EventHandler Evn_Check_ExtLink;
        public static event EventHandler Evn_Cam_Trigger;
        public static event EventHandler Evn_Cam_Snapshot;
        public static event EventHandler evn_Update_TBL_SW3cardDB;
        public static event EventHandler evn_Update_clients;

        /// <summary>
        /// The OLE DB and table objects below are reused across calls; the connection string is
        /// reassigned before each Open.
        /// </summary>
        public static OleDbConnection OLEConnection_DBUser = new OleDbConnection();
        private SqlConnection ConnectionSQL_DBUser = new SqlConnection();
        public static OleDbDataAdapter Adapter_DBUser = new OleDbDataAdapter();
        private SqlDataAdapter AdapterSQL_DBUser = new SqlDataAdapter();
        public static System.Data.DataTable TBL_DBUser = new System.Data.DataTable();

        public static OleDbConnection OLEConnection_UpdateCARD = new OleDbConnection();
        public static System.Data.DataTable TBL_UpdateCARD = new System.Data.DataTable();
        public static OleDbDataAdapter Adapter_UpdateCARD = new OleDbDataAdapter();
        public static OleDbCommandBuilder Builder_UpdateCARD = new OleDbCommandBuilder();

        /// <summary>
        /// Starts as "nothing", so the comparison in MainListner's catch cannot match the
        /// listener's endpoint until a bind has succeeded once.
        /// </summary>
        public static string ipEndPoint = "nothing";

        private static OleDbConnection OLEConnection_SW3Bio = new OleDbConnection();
        /// <summary>
        /// Serialises Convert_Data across device threads because it reads and writes shared static
        /// state.
        /// </summary>
        private static readonly object EventLock = new object();

        /// <summary>
        /// Binds to the configured IP and port and, once bound, blocks the calling thread inside
        /// Start_Listner until accepting fails.
        /// </summary>
        public static void MainListner()
        {
            Class_References.Users_Send_Data = true;
            try
            {
                
                // Stops any earlier listener first so that rebinding the same endpoint does not
                // fail because the port is in use.
                if (listner != null)
                {
                    listner.Stop();
                }

                // Convert.ToInt32 and IPAddress.Parse throw on malformed settings, which sends
                // control to the catch below and sets the status to "Connect".
                int Socket_port = Convert.ToInt32(Class_References.ListenToSW3Exlink_Port);
                IPAddress hostadd = IPAddress.Parse(Class_References.ListenToSW3Exlink_IP);
                listner = null;
                listner = new TcpListenerEx(hostadd, Socket_port);
                listner.Start();

                if (listner.Server.IsBound)
                {
                    connected = true;
                    ipEndPoint = null;
                    // Recording the bound endpoint lets the catch block recognise a failure on
                    // this same listener and leave the status untouched.
                    ipEndPoint = listner.LocalEndpoint.ToString();
                    Class_References.ListenToSW3Exlink_Status = "Stop";
                    Start_Listner();
                }
                else
                {
                    Console.WriteLine(listner.LocalEndpoint.ToString());
                }
            }
            catch
            {
                // If the exception comes from the listener that is already recorded as bound, the
                // status stays "Stop"; any other failure sets it to "Connect".
                if(listner != null && ipEndPoint.ToString() == listner.LocalEndpoint.ToString())
                {
                    return;
                }
                else
                {
                    Class_References.ListenToSW3Exlink_Status = "Connect";
                }
                
            }
        }
        
        /// <summary>
        /// Accept loop: AcceptTcpClient blocks until a device connects, and each client is passed
        /// to its own thread so one slow device does not hold up the others.
        /// </summary>
        public static void Start_Listner()
        {
            Class_References.ListenToSW3Exlink_Status = "Stop";
            while (connected)
            {
                try
                {
                    client = listner.AcceptTcpClient();
                    t = new Thread(HandleDeivce);
                    t.Start(client);
                }
                catch
                {
                    connected = false;
                }
            }

         
        }

        /// <summary>
        /// Reads from one device until it disconnects. Each Read returns up to 512 bytes, and every
        /// chunk is treated as one complete message.
        /// </summary>
        public static void HandleDeivce(Object obj)
        {
            // Each device's thread keeps its own client
            TcpClient client = (TcpClient)obj;
            var stream = client.GetStream();
            string imei = null;
            Byte[] bytes = new Byte[512];

            try
            {
                int i;
                // Read returns 0 when the remote side closes, which ends the loop and closes this
                // client only.
                while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
                {
                    // Decodes with the system default code page rather than ASCII.
                    imei = Encoding.Default.GetString(bytes, 0, i);
                    // One message at a time through the shared event fields
                    lock (EventLock)
                    {
                        EventData = imei;
                        Convert_Data();
                    }
                }
                stream.Close();
                client.Close();
            }
            catch (Exception)
            {
                stream.Close();
                client.Close();
            }
        }
        

        /// <summary>
        /// Classifies one message by the five characters after the first character and routes it.
        /// T9990 raises the link check, T1200 updates a user, and T1700 from the virtual reader
        /// handles user sync, while other T1700 messages trigger the camera.
        /// </summary>
        public static void  Convert_Data()
        {
            Console.WriteLine("Hier is event data - " + EventData);
            // Example: for "xT1700x5|47|..." the type is "T1700". The first '|' is at index 9, so
            // TrigReader is the two characters at indexes 7 and 8, "x5". A message with fewer than
            // 6 characters, or with its first '|' before index 7, throws here.
            string Event_Type = EventData.Substring(1, 5);
            string TrigReader = EventData.Substring(7, EventData.IndexOf('|') - 7);

            ////////////////Check for Ext link object//////////////////
            if (Event_Type == "T9990")
            {
                Evn_Check_ExtLink.Invoke();
                return;
            }
            ///////////////////////Check User transaction///////////////////
            string Etype = string.Empty;
            string CardNo = string.Empty;
            string reader = string.Empty;
            string Xref = string.Empty;
            int TransReason = 0;

            // T1200 messages are processed only when AutoSendImage is on and are otherwise
            // dropped.
            if (Event_Type == "T1200")
            {
                if (Class_References.AutoSendImage == true)
                {
                    Class_References.Users_incomming_Data = EventData;
                    Split_T1200_Data();
                }
                else
                {
                    return;
                }
            }
            else
            {
                Console.WriteLine("???? " + TrigReader + " - " + Class_References.Virtual_ReaderRef.ToString());

                // The reader number is compared as text, so "05" does not match a
                // Virtual_ReaderRef of 5.
                if (Event_Type == "T1700" && TrigReader == Convert.ToString(Class_References.Virtual_ReaderRef))
                {
                    // Field layout used here: [1] event type, [2] Xref, [3] transaction reason
                    // (must be numeric), [4] card number, [6] reader; fewer than 7 fields throws.
                    string[] SplitXref = EventData.Split('|');
                    Etype = SplitXref[1];
                    Xref = SplitXref[2];
                    TransReason = Convert.ToInt32(SplitXref[3]);
                    CardNo = SplitXref[4];
                    reader = SplitXref[6];
                    Class_References.User_Xref = Xref;

                    // With a nonzero Xref and reason 0, the user record is fetched from the server
                    // with T110. The local database is updated only if the reply starts with R110,
                    // and the record is then reloaded and sent to all readers.
                    if (Etype == "47" && TransReason == 0 && Xref != "0")
                    {
                        Console.WriteLine("Load info for Xref - " + Class_References.User_Xref);

                        Class_Connect.Client_Send_GetReply("T110|" + Xref);

                        // Substring(0, 4) throws if the reply is shorter than four characters.
                        if (Class_Connect.returnMessage.Substring(0, 4) == "R110")
                        {
                            Split_R110();
                            UpdateUserData();
                        }
                        Load_DBUser_Info();
                        evn_SendUserToAll.Invoke();
                    }

                    // A positive reason is treated as a reader reference, stored in CurReaderRef
                    // before the event is raised so the handler can read it.
                    if (Etype == "47" && TransReason > 0)
                    {
                        int read = TransReason;
                        Console.WriteLine("Download to reader = " + TransReason.ToString());
                        Class_References.CurReaderRef = read;

                        Class_References.sw3DownloadAll = true;
                        evn_DownloadAllUsersToReader.Invoke();
                    }

                    // Loads the user before raising the delete event so the handler sees that
                    // user's card data. It then sends T10U and asks the link to reload that card.
                    if (Etype == "48" && TransReason == 0 && Xref != "0")
                    {
                        Load_DBUser_Info();
                        evn_DelUserFromAllReaders.Invoke();

                        Console.WriteLine("Delete button Xref to Update = " + Xref);

                        Class_Connect.Client_Send_GetReply("T10U|" + Xref);
                        UpdateRam_SW3ExtLink();
                        return;
                    }

                    // Here too a positive reason is taken as the reader to clean, stored before
                    // the event is raised.
                    if (Etype == "48" && TransReason > 0)
                    {
                        Class_References.CurReaderRef = TransReason;
                        Console.WriteLine("Watter Ref: " + Class_References.CurReaderRef.ToString());
                        evn_CleanFacialReader.Invoke();
                    }
                }
                else if (Event_Type == "T1700")
                {
                    Console.WriteLine("Reader event - " + EventData);

                    string[] SplitXref = EventData.Split('|');
                    Console.WriteLine("1 = " + SplitXref[1]);
                    Console.WriteLine("2 = " + SplitXref[2]);
                    Console.WriteLine("3 = " + SplitXref[3]);
                    Console.WriteLine("4 = " + SplitXref[4]);

                    Etype = SplitXref[1];
                    Xref = SplitXref[2];
                    TransReason = Convert.ToInt32(SplitXref[3]);
                    CardNo = SplitXref[4];

                    // Raises the video trigger and then captures a JPEG, in that order, on the
                    // same thread while the lock is held.
                    if (Etype == "33") //Start here Video
                    {
                        Console.WriteLine("Start Vid on reader no = " + TransReason.ToString());
                        Class_References.BioReaderNo_Trigger = TransReason;
                        Evn_Cam_Trigger.Invoke();
                        Class_CaptureImage.JPEG_Capture();
                        return;
                    }

                    if (Etype == "39") //Start here Snapshot
                    {
                        Console.WriteLine("Capture Image on reader no = " + TransReason.ToString());
                        Class_References.BioReaderNo_Trigger = TransReason;
                        Evn_Cam_Snapshot.Invoke();
                        return;
                    }
                }

                // Input events are only logged.
                if (Event_Type == "T0700") /// This will be for input events
                {
                    Console.WriteLine("Input event - " + EventData);
                    return;
                }
            }
        }

        /// <summary>
        /// Parses the R110 reply held in Class_Connect.returnMessage. Fields 1 to 7 are reference,
        /// name, first names, card number, status, area group and photo; fewer fields or
        /// non-numeric numbers throw.
        /// </summary>
        public static void Split_R110()
        {
            string[] SplitUserInfo = Class_Connect.returnMessage.Split('|');
            USER_REFERENCE = Convert.ToInt32(SplitUserInfo[1]);
            USER_NAME = SplitUserInfo[2];
            USER_FIRST_NAMES = SplitUserInfo[3];
            USER_CARD_NUM = SplitUserInfo[4];
            USER_STATUS = Convert.ToInt32(SplitUserInfo[5]);
            USER_AREA_GRP = Convert.ToInt32(SplitUserInfo[6]);
            USER_CM_PHOTO = SplitUserInfo[7];

            // An empty first name is stored as the literal "Empty" and is written as such by
            // UpdateUserData.
            if (string.IsNullOrEmpty(USER_FIRST_NAMES.ToString()))
            {
                USER_FIRST_NAMES = "Empty";
            }
        }

        /// <summary>
        /// Parses a T1200 update, passes it on to clients as a rebuilt string, copies it into the
        /// Update_* fields, writes it to the local card database and raises the table-update event.
        /// </summary>
        public static void Split_T1200_Data()
        {
            Console.WriteLine("T1200 was found - splittin data now");
            Console.WriteLine(Class_References.Users_incomming_Data);

            string[] SplitUpdateInfo = Class_References.Users_incomming_Data.Split('|');


            // This only guards against a message with no '|' at all; a message with fewer than
            // nine fields still throws at the indexes below.
            if (SplitUpdateInfo.Length > 1)
            {
                USER_REFERENCE = Convert.ToInt32(SplitUpdateInfo[1]);
                USER_DT = SplitUpdateInfo[2];
                USER_NAME = SplitUpdateInfo[3];
                USER_FIRST_NAMES = SplitUpdateInfo[4];
                USER_CARD_NUM = SplitUpdateInfo[5];
                USER_STATUS = Convert.ToInt32(SplitUpdateInfo[6]);
                USER_AREA_GRP = Convert.ToInt32(SplitUpdateInfo[7]);
                USER_CM_PHOTO = SplitUpdateInfo[8];

                if(string.IsNullOrEmpty(USER_FIRST_NAMES.ToString()))
                {
                    USER_FIRST_NAMES = "Empty";
                }
                

                Console.WriteLine("Update REFERENCE - " + USER_REFERENCE.ToString());
                Console.WriteLine("Update DT - " + USER_DT.ToString());
                Console.WriteLine("Update NAME - " + USER_NAME.ToString());
                Console.WriteLine("Update FIRST NAMES - " + USER_FIRST_NAMES.ToString());
                Console.WriteLine("Update CARD_NUM - " + USER_CARD_NUM.ToString());
                Console.WriteLine("Update STATUS - " + USER_STATUS.ToString());
                Console.WriteLine("Update AREA_GRP - " + USER_AREA_GRP.ToString());
                Console.WriteLine("Update CM_PHOTO - " + USER_CM_PHOTO.ToString());

                Class_References.Users_Update_T1200Clients = "T1200-" + Class_References.Users_Update_SendLocalIP + "|" + USER_REFERENCE.ToString() + "|" + USER_DT.ToString() + "|" + USER_NAME.ToString() + "|" + USER_FIRST_NAMES.ToString() + "|" + USER_CARD_NUM.ToString() + "|" + USER_STATUS.ToString() + "|" + USER_AREA_GRP.ToString() + "|" + USER_CM_PHOTO.ToString();

                Class_References.User_Xref = USER_REFERENCE.ToString();
                Class_References.Update_Name = USER_NAME.ToString();
                Class_References.Update_FirstName = USER_FIRST_NAMES.ToString();
                Class_References.Update_CardNum = USER_CARD_NUM.ToString();
                Class_References.Update_PhotoPath = USER_CM_PHOTO.ToString();
                Class_References.Update_AG = USER_AREA_GRP.ToString();
                Class_References.Update_stat = USER_STATUS.ToString();


                // UpdateUserData runs before the event so that handlers reloading the table see
                // the new row.
                UpdateUserData();
                evn_Update_TBL_SW3cardDB.Invoke();
                Class_References.Users_Send_Data = true;
            }else
            {
                return;
            }

        }

        /// <summary>
        /// Sends the Update_* fields as a T11U request, prefixed with the local IP; the field order
        /// must stay as built here.
        /// </summary>
        private static void TriggerSendInfotoServer()
        {
            Class_Connect.Client_Send_GetReply("T11U|" + Class_References.Users_Update_SendLocalIP + "|" + Class_References.User_Xref + "|" + Class_References.Update_Name + "|" + Class_References.Update_FirstName + "|" + Class_References.Update_CardNum + "|" + Class_References.Update_PhotoPath + "|" + Class_References.Update_AG + "|" + Class_References.Update_stat);
        }


        /// <summary>
        /// Writes the USER_* fields to the CARD_DATA row whose REFERENCE matches, in card.mdb under
        /// the application's base directory. Load_DBUser_Info reads from DB_Softwin3Path instead.
        /// </summary>
        public static void UpdateUserData()
        {
            string curFile = AppDomain.CurrentDomain.BaseDirectory;
            string Path = curFile + "\\database\\card.mdb";
            OLEConnection_UpdateCARD.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Path + ";Persist Security Info=False";
            // Opening before the try means a failed Open throws without reaching Close.
            OLEConnection_UpdateCARD.Open();
            try
            {
                // OLE DB binds '?' placeholders by position, so the AddWithValue calls below must
                // stay in this order; their names are not used for matching.
                string updateRecords = "UPDATE CARD_DATA SET [NAME] = ?, [FIRST_NAMES] = ?, [CARD_NUM] = ?" +
                    ", [STATUS] = ?, [AREA_GRP] = ?, [CM_PHOTO] = ? WHERE REFERENCE = ?";

                using (OleDbCommand cmd = new OleDbCommand(updateRecords, OLEConnection_UpdateCARD))
                {
                    // Null strings are stored as empty text; an unmatched REFERENCE updates no row
                    // and raises no error.
                    cmd.Parameters.AddWithValue("@NAME", USER_NAME ?? string.Empty);
                    cmd.Parameters.AddWithValue("@FIRST_NAMES", USER_FIRST_NAMES ?? string.Empty);
                    cmd.Parameters.AddWithValue("@CARD_NUM", USER_CARD_NUM ?? string.Empty);
                    cmd.Parameters.AddWithValue("@STATUS", USER_STATUS);
                    cmd.Parameters.AddWithValue("@AREA_GRP", USER_AREA_GRP);
                    cmd.Parameters.AddWithValue("@CM_PHOTO", USER_CM_PHOTO ?? string.Empty);
                    cmd.Parameters.AddWithValue("@REFERENCE", USER_REFERENCE);
                    cmd.ExecuteNonQuery();
                }

                Console.WriteLine("Update Done");
            }
            finally
            {
                OLEConnection_UpdateCARD.Close();
            }
        }

        /// <summary>
        /// Reads the User_Xref user from CARD_DATA in Access or SQL Server, depending on DB_Type,
        /// and copies it into the AllReaders_load_* fields. Both branches then set SendUsertoAll.
        /// </summary>
        public static void Load_DBUser_Info()
        {
            if (Class_References.DB_Type == "Access")
            {
                string curFile = Class_References.DB_Softwin3Path + "\\database\\card.mdb";
                OLEConnection_DBUser.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source='" + curFile + "';Persist Security Info=False";
                OLEConnection_DBUser.Open();
                try
                {
                    TBL_DBUser.Clear();
                    Adapter_DBUser = new OleDbDataAdapter("SELECT * FROM CARD_DATA WHERE REFERENCE = ?", OLEConnection_DBUser);
                    // Convert.ToInt32 throws if User_Xref is not numeric, and Rows[0] throws if no
                    // row matches.
                    Adapter_DBUser.SelectCommand.Parameters.AddWithValue("@REFERENCE", Convert.ToInt32(Class_References.User_Xref));
                    Adapter_DBUser.Fill(TBL_DBUser);
                    Class_References.AllReaders_load_cardNumber = TBL_DBUser.Rows[0]["CARD_NUM"].ToString();
                    Class_References.AllReaders_load_cardID = Convert.ToInt32(TBL_DBUser.Rows[0]["REFERENCE"]);
                    Class_References.AllReaders_load_cardname = TBL_DBUser.Rows[0]["NAME"].ToString();
                    Class_References.AllReaders_load_Photo = TBL_DBUser.Rows[0]["CM_PHOTO"].ToString();
                    // Area group and status come from the last parsed USER_* values, not from the
                    // row just read.
                    Class_References.Update_AG = USER_AREA_GRP.ToString();
                    Class_References.Update_stat = USER_STATUS.ToString();
                }
                finally
                {
                    OLEConnection_DBUser.Close();
                }

                Class_References.SendUsertoAll = true;
            }
            else
            {
                // Every DB_Type other than "Access" takes this SQL Server path.
                string connectionString = @"Server=" + Class_References.DB_SQLInstanceName + ";Database=DB_SOFTCON_DATA;Uid=SOFTCON;Pwd=YOUR_DB_PASSWORD;Connect Timeout=10;User Instance=false;";
                // These locals shadow the instance fields of the same names, which a static method
                // cannot reach.
                SqlConnection ConnectionSQL_DBUser = new SqlConnection(connectionString);
                ConnectionSQL_DBUser.ConnectionString = connectionString;
                ConnectionSQL_DBUser.Open();

                TBL_DBUser.Clear();
                SqlDataAdapter AdapterSQL_DBUser = new SqlDataAdapter("SELECT * FROM CARD_DATA WHERE REFERENCE = @REFERENCE", ConnectionSQL_DBUser);
                AdapterSQL_DBUser.SelectCommand.Parameters.AddWithValue("@REFERENCE", Convert.ToInt32(Class_References.User_Xref));
                AdapterSQL_DBUser.Fill(TBL_DBUser);
                Class_References.AllReaders_load_cardNumber = TBL_DBUser.Rows[0]["CARD_NUM"].ToString();
                Class_References.AllReaders_load_cardID = Convert.ToInt32(TBL_DBUser.Rows[0]["REFERENCE"]);
                Class_References.AllReaders_load_cardname = TBL_DBUser.Rows[0]["NAME"].ToString();
                Class_References.AllReaders_load_Photo = TBL_DBUser.Rows[0]["CM_PHOTO"].ToString();
                Class_References.Update_AG = USER_AREA_GRP.ToString();
                Class_References.Update_stat = USER_STATUS.ToString();

                ConnectionSQL_DBUser.Close();

                Class_References.SendUsertoAll = true;
            }
        }

        /// <summary>
        /// Sets the link's address and port before initialising it; an initialisation failure is
        /// swallowed, so a caller cannot tell whether the link is up.
        /// </summary>
        public static void ConnectTo_SW3ExLink()
        {
            external_Link.ListenIP = IPAddress.Parse(Class_References.SendToSW3Exlink_IP);
            external_Link.ListenPort = Convert.ToInt32(Class_References.SendToSW3Exlink_Port);

            try
            {
                external_Link.InitializeInterface();
            }
            catch 
            {
                return;
            }
            
        }

        /// <summary>
        /// Shuts the listener down in order: clearing connected first makes Start_Listner exit when
        /// the stopped listener's pending accept throws.
        /// </summary>
        public static void stopConnection()
        {
            connected = false;
            if (listner != null)
            {
                listner.Stop();
                listner.Server.Close();
            }
            try
            {
                // Only the most recently accepted client is closed here; other handler threads
                // keep their connections until their devices disconnect.
                if (client != null)
                {
                    client.Close();
                }
            }
            catch 
            {
            }
            if (external_Link != null)
            {
                external_Link.FinalizeInterface();
            }

            // Aborts the MainWindow listener thread last, after the sockets are already closed.
            if (MainWindow.t_StartSW3Listner != null)
            {
                MainWindow.t_StartSW3Listner.Abort();
            }


        }

        /// <summary>
        /// Sends one fixed T3000 request and logs the response only when one arrives; failures are
        /// swallowed.
        /// </summary>
        public static void SendTo_SW3ExtLink()
        {
            string response = string.Empty;
            try
            {
                string request = "T3000[T1 N1 S22 X4 V0]";
                response = external_Link.TransmitMessage(request);
            }
            catch (Exception)
            {
                //Nothing
            }

            if (!string.IsNullOrEmpty(response))
            {
                Console.WriteLine(string.Format("Response: {0}", response));
            }
        }

        /// <summary>
        /// Stores the ASCII bytes of a fixed text in FP_CARDS.WAVETEMPLATE for User_Xref, then asks
        /// the link to reload that card. The two parameters bind by position as in UpdateUserData.
        /// </summary>
        public static void Insert_Templet()
        {

            string curFile = Class_References.DB_Softwin3Path + "\\database\\card.mdb";
            OLEConnection_SW3Bio.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + curFile + ";Persist Security Info=False";
            OLEConnection_SW3Bio.Open();
            try
            {
                string HikTeplet = AppDomain.CurrentDomain.BaseDirectory + "HIKtemplet.tmp";
                byte[] bytes = Encoding.ASCII.GetBytes("Hikvision Templet");

                string Insert_Query = "UPDATE FP_CARDS SET [WAVETEMPLATE] = ? WHERE REFERENCE = ?";

                using (OleDbCommand cmd = new OleDbCommand(Insert_Query, OLEConnection_SW3Bio))
                {
                    cmd.Parameters.AddWithValue("@WAVETEMPLATE", bytes);
                    cmd.Parameters.AddWithValue("@REFERENCE", Convert.ToInt32(Class_References.User_Xref));
                    cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                OLEConnection_SW3Bio.Close();
            }

            // Waits 100 ms after the write before requesting the reload.
            System.Threading.Thread.Sleep(100);
            UpdateRam_SW3ExtLink();
        }

        /// <summary>
        /// Asks the link to reload one card, identified by User_Xref, into its memory; this variant
        /// also logs the request.
        /// </summary>
        public static void UpdateRam_SW3ExtLink()
        {
            string response = string.Empty;
            try
            {
                string request = "T2100[reload RAM|DBT_CD|UPDATE_CARD_CD " + Class_References.User_Xref + "| 0]";

                response = external_Link.TransmitMessage(request);

                Console.WriteLine("T2100 Update ram and update " + Class_References.User_Xref);
            }
            catch (Exception)
            {
                //Nothing
            }
        }

        /// <summary>
        /// Same reload request as above but with the DBT_FP_CARDS table token.
        /// </summary>
        public static void UpdateRam_SW3ExtLink_SQL()
        {
            string response = string.Empty;
            try
            {
                string request = "T2100[reload RAM|DBT_FP_CARDS|UPDATE_CARD_CD " + Class_References.User_Xref + "|0]";

                response = external_Link.TransmitMessage(request);
            }
            catch (Exception)
            {
                //Nothing
            }
        }

        /// <summary>
        /// Same reload request using the UPDATE_CARD_DATA token with DBT_CD.
        /// </summary>
        public static void UpdateRam_SW3ExtLink_SQL2()
        {
            string response = string.Empty;
            try
            {
                string request = "T2100[reload RAM|DBT_CD|UPDATE_CARD_DATA " + Class_References.User_Xref + "|0]";

                response = external_Link.TransmitMessage(request);
            }
            catch (Exception)
            {
                //Nothing
            }
        }

        /// <summary>
        /// Example: SW3_Reader 3 and load_cardID 42 give "T3000[T1 N3 S511 X42 V0]". The add
        /// variant uses load_cardID, while the remove variant below uses User_Xref.
        /// </summary>
        public static void SendSuccessAdd_SW3ExtLink()
        {
            string response = string.Empty;
            try
            {
                string request = "T3000[T1 N" + Class_References.SW3_Reader.ToString() + " S511 X" + Class_References.load_cardID.ToString() + " V0]";
                response = external_Link.TransmitMessage(request);
            }
            catch (Exception)
            {
                //Nothing
            }
        }

        public static void SendSuccessRemove_SW3ExtLink()
        {
            string response = string.Empty;

            try
            {
                string request = "T3000[T1 N" + Class_References.SW3_Reader.ToString() + " S513 X" + Class_References.User_Xref + " V0]";
                response = external_Link.TransmitMessage(request);
            }
            catch (Exception)
            {
                //Nothing
            }
        }

        /// <summary>
        /// Users_NoAlowedforReader is appended directly after "Z2" with no separator, so 150 gives
        /// "...Z10 Z2150]".
        /// </summary>
        public static void SendSuccessAll_SW3ExtLink()
        {
            string response = string.Empty;

            try
            {
                string request = "T3000[T1 N" + Class_References.SW3_Reader.ToString() + " S515 X0 V0 Z10 Z2" + Class_References.Users_NoAlowedforReader + "]";
                response = external_Link.TransmitMessage(request);
            }
            catch (Exception)
            {
                //Nothing
            }
        }

        public static void RemoveSuccessAll_SW3ExtLink()
        {
            string response = string.Empty;

            try
            {
                string request = "T3000[T1 N" + Class_References.SW3_Reader.ToString() + " S517 X0 V0 Z10 Z2" + Class_References.Users_NoAlowedforReader + "]";
                response = external_Link.TransmitMessage(request);
            }
            catch (Exception)
            {
                //Nothing
            }
        }

        /// <summary>
        /// Wraps SW3Trig_Trigger in T3000[...] and sends it; nothing is sent when the trigger is
        /// null or empty.
        /// </summary>
        public static void Send_Cam_Trig_to_SW3()
        {
            if (!string.IsNullOrEmpty(Class_References.SW3Trig_Trigger))
            {
                Console.WriteLine("Gaan nou tig stuur = " + Class_References.SW3Trig_Trigger);

                string response = string.Empty;

                try
                {
                    string request = "T3000[" + Class_References.SW3Trig_Trigger + "]";
                    response = external_Link.TransmitMessage(request);

                }
                catch (Exception)
                {
                    //Nothing
                }
            }
        }

        /// <summary>
        /// Sends one ASCII message to the given host on fixed port 7500 and reads a single reply of
        /// up to 256 bytes. Only ArgumentNullException and SocketException are caught; any other
        /// exception propagates to the caller.
        /// </summary>
        public static void Connect(String server, String message)
        {
            try
            {
                Int32 port = 7500;
                TcpClient client = new TcpClient(server, port);
                Byte[] data = System.Text.Encoding.ASCII.GetBytes(message);
                NetworkStream stream = client.GetStream();
                stream.Write(data, 0, data.Length);
                data = new Byte[256];
                String responseData = String.Empty;
                Int32 bytes = stream.Read(data, 0, data.Length);
                responseData = System.Text.Encoding.ASCII.GetString(data, 0, bytes);
            }
            catch (ArgumentNullException e)
            {
                Console.WriteLine("ArgumentNullException: {0}", e);
            }
            catch (SocketException e)
            {
                Console.WriteLine("SocketException: {0}", e);
            }
        }


    }// EOC

    /// <summary>
    /// Subclasses TcpListener only to make its protected Active property publicly readable.
    /// </summary>
    public class TcpListenerEx : TcpListener
    {
        public TcpListenerEx(IPEndPoint localEP)
           : base(localEP)
        {

        }

        public TcpListenerEx(IPAddress localaddr, int port)
           : base(localaddr, port)
        {

        }

        public bool Active
        {
            get { return base.Active; }
        }
    }
}
