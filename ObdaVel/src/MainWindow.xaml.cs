/*
 * Runs a TCP command server on port 3700 whose messages start with a four-character code followed
 * by '|'-separated fields, and answers each on the same connection behind a 4-byte length. Changes
 * such as new photos, user edits and card records are pushed to every other known host over short
 * connections to port 3710. Methods pass data through static Class_References fields such as
 * Message_Received and Message_Activity, which are set just before the methods that read them. The
 * window also logs in to face readers with CHCNetSDK, forwards their pass events through
 * ExternalLinkInterface, hides to the tray and fetches updates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using ObdaVel;
using ExtLink;
using HikActivity;
using Microsoft.Win32;
using System.Xml.Serialization;
using ContextMenu = System.Windows.Controls.ContextMenu;
using System.Reflection;
using System.Windows.Controls;
using Button = System.Windows.Controls.Button;
using Application = System.Windows.Application;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using Control = System.Windows.Controls.Control;
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;

namespace ObdaVel
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared by every instance and by the static ConnectTo_SW3ExLink, which sets its listen
        /// endpoint and initializes it when the window loads. SendTo_SW3ExtLink transmits reader
        /// events through it, and Window_Closing finalizes it only on a real exit.
        /// </summary>
        public static ExternalLinkInterface external_Link = new ExternalLinkInterface();

        /// <summary>
        /// Reg_Save creates the key when it is absent and opens it writable, for the version and
        /// Install_Config values. Reg_Get opens the same key read-only and is null if the key does
        /// not exist. The constructor reads through a local variable of the same name instead of
        /// this field.
        /// </summary>
        RegistryKey Reg_Save = Registry.CurrentUser.CreateSubKey("Software\\SC_Modules\\SC_HIKFacial");
        RegistryKey Reg_Get = Registry.CurrentUser.OpenSubKey("Software\\SC_Modules\\SC_HIKFacial");
        
        /// <summary>
        /// Each group below pairs a connection, a DataTable, an adapter and a command builder for
        /// one table. The methods that use a group replace its adapter and builder with new
        /// instances bound to their own query, so only the connection and the table object carry
        /// over between calls.
        /// </summary>
        OleDbConnection OLEConnection_ACCESS = new OleDbConnection();
        public static Thread t_Start;
        /// <summary>
        /// Filled by GetUserXrefData with the rows for one reference. SendTable later serializes
        /// whatever this table last held, so a T105 reply reflects the most recent Jet lookup.
        /// </summary>
        DataTable TBL_ACCESS = new DataTable();
        OleDbDataAdapter Adapter_ACCESS = new OleDbDataAdapter();
        OleDbCommandBuilder Builder_ACCESS = new OleDbCommandBuilder();

        SqlConnection Connection_SQL = new SqlConnection();
        DataTable TBL_SQL = new DataTable();
        OleDbDataAdapter Adapter_SQL = new OleDbDataAdapter();
        OleDbCommandBuilder Builder_SQL = new OleDbCommandBuilder();

        OleDbConnection OLEConnection_CARD = new OleDbConnection();
        DataTable TBL_CARD = new DataTable();
        OleDbDataAdapter Adapter_CARD = new OleDbDataAdapter();
        OleDbCommandBuilder Builder_CARD = new OleDbCommandBuilder();

        SqlConnection ConnectionSQL_CARD = new SqlConnection();
        DataTable TBL_SQLCARD = new DataTable();
        SqlDataAdapter Adapter_SQLCARD = new SqlDataAdapter();
        SqlCommandBuilder Builder_SQLCARD = new SqlCommandBuilder();

        OleDbConnection OLEConnection_SN_Key = new OleDbConnection();
        DataTable TBL_SN_Key = new DataTable();
        OleDbDataAdapter Adapter_SN_Key = new OleDbDataAdapter();
        OleDbCommandBuilder Builder_SN_Key = new OleDbCommandBuilder();

        OleDbConnection OLEConnection_AREA = new OleDbConnection();
        DataTable TBL_AREA = new DataTable();
        OleDbDataAdapter Adapter_AREA = new OleDbDataAdapter();
        OleDbCommandBuilder Builder_AREA = new OleDbCommandBuilder();
        DataTable TBL_Site = new DataTable();
        OleDbDataAdapter Adapter_Site = new OleDbDataAdapter();
        OleDbCommandBuilder Builder_Site = new OleDbCommandBuilder();

        DataTable TBL_SiteRefSQL = new DataTable();
        SqlDataAdapter Adapter_SiteRefSQL = new SqlDataAdapter();
        SqlCommandBuilder Builder_SiteRefSQL = new SqlCommandBuilder();

        SqlConnection ConnectSQL_FACESITE = new SqlConnection();
        SqlDataAdapter AdapterSQL_FACESITE = new SqlDataAdapter();
        SqlCommandBuilder BuilderSQL_FACESITE = new SqlCommandBuilder();

        OleDbConnection OLEConnect_FACESITE = new OleDbConnection();
        OleDbDataAdapter Adapter_FACESITE = new OleDbDataAdapter();
        OleDbCommandBuilder Builder_FACESITE = new OleDbCommandBuilder();
        DataTable TBL_FACESITE = new DataTable();

        /// <summary>
        /// Endpoint of the command listener: all local interfaces, port 3700. The constructor
        /// probes this port on localhost before Start_Listner binds it, and Start_Listner assigns
        /// both values again before binding.
        /// </summary>
        IPAddress thisIp = IPAddress.Any;
        int thisPort = 3700;
        TcpClient thisclient;
        private string json;
        /// <summary>
        /// Auto-hide timer, started by the constructor only when a site reference is already
        /// stored. Its first tick stops it and hides the window. Clicking the robot image or
        /// focusing the File menu stops it, so the window stays up.
        /// </summary>
        private System.Timers.Timer TM_trig_AutoClose = new System.Timers.Timer();
        bool update_bool = false;

        // the port to send to the clients
        private TcpClient clientclient;
        private NetworkStream clientstream;
        /// <summary>
        /// Port the client stations listen on for pushed messages, separate from the 3700 command
        /// port they connect to here.
        /// </summary>
        private int clientPort = 3710;
        /// <summary>
        /// Holds one IP string per connected host, without the port. An IP is added when a
        /// connection is accepted and removed on T10X and when that connection's read loop ends.
        /// The forwarding loops use it to reach every host except the one named in the message.
        /// </summary>
        List<string> ClientIPlist = new List<string>();

        /// <summary>
        /// Set by Split_IncomeStream_Data from a T1200 message. REFERENCE, STATUS and AREA_GRP are
        /// parsed as integers; the other fields stay text.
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
        /// IP of the station that sent the current change, taken from the message text rather than
        /// from the socket. The forwarding loops compare each list entry with it so the sender does
        /// not receive its own change.
        /// </summary>
        public static string Client_IP;
        int allBytesRead = 0;
        int bytesRead = 0;
        int bufferSize = 1024;
        byte[] bufferImage = null;

        OleDbConnection OLEConnection_SW3fpDB = new OleDbConnection();
        OleDbDataAdapter Adapter_SW3fpDB = new OleDbDataAdapter();
        /// <summary>
        /// Face reader rows loaded by Load_SW3FPDB_Access. Get_LoginReaders logs in to each row's
        /// IP_ADDR, and Get_Act_ReaderXref maps an event's device IP back to the row's READER
        /// value.
        /// </summary>
        DataTable TBL_SW3fpDB = new DataTable();
        
        /// <summary>
        /// Kept in a field because the delegate is handed to native code: a delegate referenced
        /// only from unmanaged code can be garbage collected while the SDK still calls it.
        /// </summary>
        private CHCNetSDK.MSGCallBack m_falarmData = null;
        private string path = null;
        string str;
        uint iLastErr = 0;
        /// <summary>
        /// Live view handle, where -1 means no live view. Login refuses to log out while it is 0 or
        /// more.
        /// </summary>
        int m_lRealHandle = -1;

        public MainWindow()
        {
            InitializeComponent();

            // DBType decides every later branch between SQL Server and the Jet .mdb files. The
            // exact string "SQL" selects SQL Server and any other value the .mdb files.
            // InstancePath, the server name used in every SQL connection string, is read only in
            // the SQL case.
            RegistryKey Reg_Get = Registry.CurrentUser.OpenSubKey("Software\\SC_Modules\\SC_HIKFacial");
            Class_References.DBType = Reg_Get.GetValue("DBType", null).ToString();
            if (Class_References.DBType == "SQL")
            {
                Class_References.InstanceName = Reg_Get.GetValue("InstancePath", null).ToString();
            }

            // Lets MyDialog push newly entered raw site and connection values into the labels
            // through UpdateSiteRefandConnections.
            MyDialog.Evn_Update_lbl_values += UpdateSiteRefandConnections;

            this.Title = "ObdaVel   -   Version:" + AssemblyVersion;
            // The running version is written at each start, so the stored value matches the
            // executable that started last.
            Reg_Save.SetValue("ObdaVelVersion", AssemblyVersion);
            Class_References.Close_Program = false;
            // Files left by an earlier update download are deleted before any new check can start
            // another download into the same names.
            Remove_OldUpdates();

            // The activity list starts collapsed and the window 150 units shorter.
            // View_ActivityList always changes both together, so the height stays in step with the
            // panel.
            stack_activity.Visibility = Visibility.Collapsed;
            this.Height -= 150;

            // The null-conditional chain turns a missing key or a missing value into false. Only
            // the exact string "true" enables the startup version check.
            Class_References.UpdateChk = Registry.CurrentUser.OpenSubKey(@"Software\SC_Modules\CALLAREL_HikFacial")?.GetValue("UpdateCheck")?.ToString() == "true";
            if (Class_References.UpdateChk)
            {
                Check_Version();
            }

            MyUpdateDialog.Evn_TriggerUpdate += Download_Version;

            lbl_ServerName.Content = "Name: " + Environment.MachineName;

            // IsPortOpen runs before Start_Listner binds port 3700, so a green robot means some
            // process already accepts connections on that port on this machine. A refused connect
            // completes the wait early, then EndConnect throws and the port counts as closed, so
            // the 500-second timeout applies only when the connect neither succeeds nor fails.
            TimeSpan ts = TimeSpan.FromSeconds(500);
            IsPortOpen("LocalHost", thisPort, ts);
            if (Class_References.PortIsOpen)
            {
                Img_Robot.Source = new BitmapImage(new Uri("pack://application:,,,/ObdaVel;component/Resources/Robot_GreenA.png", UriKind.Absolute));
            }
            else
            {
                Img_Robot.Source = new BitmapImage(new Uri("pack://application:,,,/ObdaVel;component/Resources/Robot_RedA.png", UriKind.Absolute));
            }

            // The site reference is loaded before the listener starts and before the timer
            // decision below, because both the T100 handler and the timer start compare it with
            // "x".
            if (Class_References.DBType == "SQL")
            {
                Get_SiteRefSQL();
            }
            else
            {
                Get_SiteRef();
            }
            // Start_Listner is async void: it runs until its first await and then returns, so the
            // constructor goes on while accepting continues on the UI thread's context.
            Start_Listner();
            SystemTray();

            // With Add_Bytes false, HandleMessageFromClient dispatches purely by each message's
            // leading code.
            Class_References.Add_Bytes = false;
            // Although AutoReset is true, the tick handler stops the timer first, so the window
            // hides once, about 4 seconds after start. A site still holding "x" keeps the window
            // visible instead.
            TM_trig_AutoClose.Interval = 4000;
            TM_trig_AutoClose.Elapsed += TM_HideProgram_Tick;
            TM_trig_AutoClose.AutoReset = true;
            if (Class_References.SiteRef != "x")
            {
                TM_trig_AutoClose.Start();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Close_Program decides what Close means: false cancels the close and hides the window
            // from the taskbar, true lets it close after finalizing the external link. Callers
            // that want a real exit therefore set the flag immediately before calling Close.
            if (!Class_References.Close_Program)
            {
                this.WindowState = WindowState.Minimized;
                this.ShowInTaskbar = false;
                e.Cancel = true;
            }
            else
            {
                external_Link.FinalizeInterface();
            }
        }

        public string AssemblyVersion
        {
            get
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        void SystemTray()
        {
            // The tray icon is the way back to a hidden window: Show and a double-click restore it
            // to the taskbar and normal state, while Exit is the tray's real shutdown.
            System.Windows.Forms.NotifyIcon Systray = new System.Windows.Forms.NotifyIcon();
            System.Windows.Forms.ContextMenuStrip menu = new System.Windows.Forms.ContextMenuStrip();
            System.Windows.Forms.ToolStripMenuItem exit = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem show = new System.Windows.Forms.ToolStripMenuItem();


            exit.Text = "Exit";
            exit.Image = Properties.Resources.Close_png;
            // The flag is set before notifying clients because SendtoAllClient sends T00X only
            // when Close_Program is true, and Close then ends the program instead of hiding it.
            exit.Click += (object sender, EventArgs args) =>
            {
                Class_References.Close_Program = true;
                this.SendtoAllClient();
                this.Close();
            };

            show.Text = "Show";
            show.Image = Properties.Resources.Show_png;
            show.Click += (object sender, EventArgs args) =>
            {
                this.Show();
                ShowInTaskbar = true;
                this.Activate();
                this.WindowState = WindowState.Normal;
            };

            menu.Items.Add(show);
            menu.Items.Add(exit);

            Systray.Icon = Properties.Resources.server2;
            Systray.ContextMenuStrip = menu;
            Systray.Text = "CALLAREL Applicaton Server";
            Systray.Visible = true;

            Systray.DoubleClick += (object sender, EventArgs args) =>
            {
                this.Show();
                ShowInTaskbar = true;
                this.Activate();
                this.WindowState = WindowState.Normal;
            };
        }

        void GetUserXrefData()
        {
            // An open connection left by an earlier call is closed first, because setting
            // ConnectionString on an open connection throws.
            if (OLEConnection_ACCESS.State == ConnectionState.Open)
            {
                OLEConnection_ACCESS.Close();
            }
            string pathfile = @"C:\softwin3\database\Card.mdb";
            OLEConnection_ACCESS.ConnectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathfile + ";Persist Security Info=False";
            OLEConnection_ACCESS.Open();
            // Clear removes the rows but keeps the columns, and Fill then appends, so the table
            // holds only this lookup's rows.
            TBL_ACCESS.Clear();

            // OleDb binds the ? placeholder by position, so the parameter name is ignored and only
            // the order of the AddWithValue calls matters.
            Adapter_ACCESS = new OleDbDataAdapter("SELECT DISTINCT REFERENCE, AREA_GRP, CM_PHOTO,STATUS,FIRST_NAMES, NAME, CARD_NUM FROM CARD_DATA WHERE REFERENCE = ?", OLEConnection_ACCESS);
            Adapter_ACCESS.SelectCommand.Parameters.AddWithValue("@REFERENCE", Class_References.UserXref);
            Builder_ACCESS = new OleDbCommandBuilder(Adapter_ACCESS);
            Adapter_ACCESS.Fill(TBL_ACCESS);
            OLEConnection_ACCESS.Close();

            // The stored result comes from row 0 in the order
            // REFERENCE|NAME|FIRST_NAMES|CARD_NUM|STATUS|AREA_GRP|CM_PHOTO, for example
            // "42|N|F|1001|1|3|p". When the reference matches no row, Rows[0] throws
            // IndexOutOfRangeException and nothing is stored.
            Class_References.GetUserXrefData = TBL_ACCESS.Rows[0]["REFERENCE"].ToString() + "|" + TBL_ACCESS.Rows[0]["NAME"].ToString() + "|" + TBL_ACCESS.Rows[0]["FIRST_NAMES"].ToString() + "|" + TBL_ACCESS.Rows[0]["CARD_NUM"].ToString() + "|" + TBL_ACCESS.Rows[0]["STATUS"].ToString() + "|" + TBL_ACCESS.Rows[0]["AREA_GRP"].ToString() + "|" + TBL_ACCESS.Rows[0]["CM_PHOTO"].ToString();

        }
        void GetUserXrefDataSQL()
        {
            if (Connection_SQL.State == ConnectionState.Open)
            {
                Connection_SQL.Close();
            }
            // Same lookup as GetUserXrefData against the SQL Server database, with a named
            // @REFERENCE parameter and the same field order in the stored result.
            var conString = "Server=" + Class_References.InstanceName + ";Database=DB_SOLNOVAN_DATA" + ";Uid=SOLNOVAN;Pwd=YOUR_DB_PASSWORD;Connect Timeout=10;User Instance=false;";
            Connection_SQL.ConnectionString = conString;
            Connection_SQL.Open();
            TBL_SQL.Clear();

            SqlDataAdapter Adapter_SQL = new SqlDataAdapter("SELECT DISTINCT REFERENCE, AREA_GRP, CM_PHOTO,STATUS,FIRST_NAMES, NAME, CARD_NUM FROM CARD_DATA WHERE REFERENCE = @REFERENCE", Connection_SQL);
            Adapter_SQL.SelectCommand.Parameters.AddWithValue("@REFERENCE", Class_References.UserXref);
            SqlCommandBuilder Builder_SQL = new SqlCommandBuilder(Adapter_SQL);
            Adapter_SQL.Fill(TBL_SQL);
            Connection_SQL.Close();

            Class_References.GetUserXrefData = TBL_SQL.Rows[0]["REFERENCE"].ToString() + "|" + TBL_SQL.Rows[0]["NAME"].ToString() + "|" + TBL_SQL.Rows[0]["FIRST_NAMES"].ToString() + "|" + TBL_SQL.Rows[0]["CARD_NUM"].ToString() + "|" + TBL_SQL.Rows[0]["STATUS"].ToString() + "|" + TBL_SQL.Rows[0]["AREA_GRP"].ToString() + "|" + TBL_SQL.Rows[0]["CM_PHOTO"].ToString();
        }


        private static string GetPhotoFilePath(string photoNo)
        {
            // The trailing separator is trimmed because GetDirectoryName returns folders without
            // one; with it the comparison below could never match.
            string photoDir = Path.GetFullPath(@"C:\Softwin3\Photo\").TrimEnd('\\');
            try
            {
                // Only a name that resolves to a file directly inside the photo folder is
                // accepted: "123" resolves to 123.jpg in that folder and is returned, while
                // "..\123" resolves one folder up, so its directory differs and null is returned.
                // Names whose characters make GetFullPath throw are caught and also give null.
                string filePath = Path.GetFullPath(Path.Combine(photoDir, photoNo + ".jpg"));
                if (string.Equals(Path.GetDirectoryName(filePath), photoDir, StringComparison.OrdinalIgnoreCase))
                {
                    return filePath;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        void Save_Photo_User_InDB()
        {
            // An open connection from an earlier call is closed so the connection string can be
            // set again.
            if (OLEConnection_CARD.State == ConnectionState.Open)
            {
                OLEConnection_CARD.Close();
            }
            string pathfile = @"C:\softwin3\database\Card.mdb";
            OLEConnection_CARD.ConnectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathfile + ";Persist Security Info=False";
            OLEConnection_CARD.Open();

            // The photo number also serves as the REFERENCE key, so the row updated is the user
            // whose reference equals the photo number, and CM_PHOTO receives that number's .jpg
            // path in the photo folder.
            string updatingPath = "C:\\Softwin3\\photo\\" + Class_References.PhotoNoCM + ".jpg";
            string updatequery = "UPDATE CARD_DATA SET CM_PHOTO = ? WHERE REFERENCE = ?";
            using (OleDbCommand Cmd2 = new OleDbCommand(updatequery, OLEConnection_CARD))
            {
                // Parameters are added in the order of the ? placeholders, CM_PHOTO then
                // REFERENCE, because OleDb binds by position.
                Cmd2.Parameters.AddWithValue("@CM_PHOTO", updatingPath);
                Cmd2.Parameters.AddWithValue("@REFERENCE", Class_References.PhotoNoCM);
                Cmd2.ExecuteNonQuery();
            }

            OLEConnection_CARD.Close();
        }

        void Save_PhotoInDBSQL()
        {
            if (ConnectionSQL_CARD.State == ConnectionState.Open)
            {
                ConnectionSQL_CARD.Close();
            }
            var conString = "Server=" + Class_References.InstanceName + ";Database=DB_SOLNOVAN_DATA" + ";Uid=SOLNOVAN;Pwd=YOUR_DB_PASSWORD;Connect Timeout=10;User Instance=false;";
            ConnectionSQL_CARD.ConnectionString = conString;
            ConnectionSQL_CARD.Open();

            // Same update as Save_Photo_User_InDB on SQL Server; named parameters make the order
            // of the AddWithValue calls irrelevant here.
            string updatingPath = "C:\\Softwin3\\photo\\" + Class_References.PhotoNoCM + ".jpg";
            string updatequery = "UPDATE CARD_DATA SET CM_PHOTO = @CM_PHOTO WHERE REFERENCE = @REFERENCE";
            using (SqlCommand Cmd2 = new SqlCommand(updatequery, ConnectionSQL_CARD))
            {
                Cmd2.Parameters.AddWithValue("@CM_PHOTO", updatingPath);
                Cmd2.Parameters.AddWithValue("@REFERENCE", Class_References.PhotoNoCM);
                Cmd2.ExecuteNonQuery();
            }

            ConnectionSQL_CARD.Close();
        }

        public async void Start_Listner()
        {
            thisIp = IPAddress.Any;
            thisPort = 3700;
            // Binds every local interface on port 3700. Each accepted client goes to
            // HandleMessageFromClient without being awaited, so several clients are served
            // interleaved on the UI thread's context while this loop keeps accepting.
            TcpListener listener = new TcpListener(thisIp, thisPort);
            listener.Start();

            Class_References.Message_Activity = "Waiting for client connections...";

            while (true)
            {
                thisclient = await listener.AcceptTcpClientAsync();
                HandleMessageFromClient(thisclient);
            }
        }

        private async Task HandleMessageFromClient(TcpClient client)
        {


            IPEndPoint clientEndPoint = (IPEndPoint)client.Client.RemoteEndPoint;
            // The endpoint text is "address:port", so element 0 is the address. Only that address
            // enters ClientIPlist, which therefore has one entry per host however many connections
            // the host opens.
            string[] clientIP = clientEndPoint.ToString().Split(':');
            Class_References.Message_Activity = "New connection from client: " + clientEndPoint?.ToString()+ "           ";
            Show_Activity();
            if (!ClientIPlist.Contains(clientIP[0]))
            {
                ClientIPlist.Add(clientIP[0]);
            }
            // The label is set directly because this method resumes on the UI thread's context
            // after each await.
            lbl_ConnectionCount.Content = ClientIPlist.Count.ToString();

            foreach (var ip in ClientIPlist)
            {
                Class_References.Message_Activity = "Client IP " + ip;
                Show_Activity();
            }

            NetworkStream stream = client.GetStream();

            // Each ReadAsync result is handled as one whole message of at most 24000 bytes; only
            // the T111 branch reads further before the next message is dispatched.
            while (true)
            {
                byte[] buffer = new byte[24000];

                int bytesRead;
                try
                {
                    // A reset connection surfaces as IOException and is treated like an orderly
                    // close, ending the loop.
                    bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length);
                }
                catch (IOException)
                {
                    bytesRead = 0;
                }

                if (bytesRead == 0)
                {
                    break;
                }
                string receivedMessage = Encoding.UTF8.GetString(buffer, 0, bytesRead);

                // The reply helpers read Message_Received instead of taking the text as a
                // parameter, so it is set here before dispatch. Being static, it holds the latest
                // message from any client.
                Class_References.Message_Received = receivedMessage;
                Class_References.Message_Activity = "Client: " + clientEndPoint?.ToString() + " Sent: = " + receivedMessage;

                //Receive Photo
                if (receivedMessage.Substring(0, 4) == "T111" || Class_References.Add_Bytes == true)
                {
                    // Offsets of the first eleven '|' separators. A T111 message is
                    // T111|ip|photo|reference|surname|first names|area
                    // group|status|card|quality|spare| followed directly by the JPEG bytes, so
                    // location11 marks where the image starts.
                    int location1 = receivedMessage.IndexOf("|");
                    int location2 = receivedMessage.IndexOf("|", location1 + 1);
                    int location3 = receivedMessage.IndexOf("|", location2 + 1);
                    int location4 = receivedMessage.IndexOf("|", location3 + 1);
                    int location5 = receivedMessage.IndexOf("|", location4 + 1);
                    int location6 = receivedMessage.IndexOf("|", location5 + 1);
                    int location7 = receivedMessage.IndexOf("|", location6 + 1);
                    int location8 = receivedMessage.IndexOf("|", location7 + 1);
                    int location9 = receivedMessage.IndexOf("|", location8 + 1);
                    int location10 = receivedMessage.IndexOf("|", location9 + 1);
                    int location11 = receivedMessage.IndexOf("|", location10 + 1);
                    // Split runs over the whole text, decoded image bytes included, but indices 3
                    // to 10 all lie in the header before the eleventh separator.
                    string[] ReceivedInfoSplit = receivedMessage.Split('|');
                    Console.WriteLine("Reference: - " + ReceivedInfoSplit[3]);
                    Console.WriteLine("SurName  : - " + ReceivedInfoSplit[4]);
                    Console.WriteLine("FirstName: - " + ReceivedInfoSplit[5]);
                    Console.WriteLine("AreaGRP  : - " + ReceivedInfoSplit[6]);
                    Console.WriteLine("Status   : - " + ReceivedInfoSplit[7]);
                    Console.WriteLine("Card No  : - " + ReceivedInfoSplit[8]);
                    Console.WriteLine("Quality  : - " + ReceivedInfoSplit[9]);
                    Console.WriteLine("Spare  : - " + ReceivedInfoSplit[10]);
                    Class_References.Update_Xref = ReceivedInfoSplit[3];
                    Class_References.Update_Name = ReceivedInfoSplit[4];
                    Class_References.Update_firstname = ReceivedInfoSplit[5];
                    Class_References.Update_ag = ReceivedInfoSplit[6];
                    Class_References.Update_stat = ReceivedInfoSplit[7];
                    Class_References.Update_CardNo = ReceivedInfoSplit[8];
                    Class_References.Update_photoquality = ReceivedInfoSplit[9];
                    Class_References.Update_Spare = ReceivedInfoSplit[10];
                    // The photo number is the five characters after the second separator with
                    // leading zeros removed, so "00123" becomes "123".
                    string input = receivedMessage.Substring(location2 + 1, 5);
                    string PhotoNo = input.TrimStart('0');

                    // The number is checked before any file or database write; a rejected number
                    // gets a reply and the loop reads on.
                    string photoFile = GetPhotoFilePath(PhotoNo);
                    if (photoFile == null)
                    {
                        Class_References.Message_Activity = "Rejected photo number: " + PhotoNo;
                        Show_Activity();
                        SendStringBacktoClient(client);
                        continue;
                    }

                    // Text between the first and second separators is the sender's own IP, which
                    // the forwarding loop below skips.
                    Client_IP = receivedMessage.Substring(location1 + 1, location2 - location1 - 1);
                    Class_References.PhotoNoCM = PhotoNo;

                    // The image starts after the header counted in bytes, not characters, so the
                    // header is re-encoded to count them. A 40-character ASCII header gives 40 and
                    // the photo begins at buffer[40]; a name with multi-byte UTF-8 letters makes
                    // the byte count larger than the character count.
                    int MinusFromBuffer = Encoding.UTF8.GetByteCount(receivedMessage.Substring(0, location11 + 1));
                    using (MemoryStream photo = new MemoryStream())
                    {
                        // The rest of the first read, bytesRead minus the header bytes, is the
                        // first part of the image.
                        photo.Write(buffer, MinusFromBuffer, bytesRead - MinusFromBuffer);
                        // The photo has no length before it: read on until the JPEG's end marker (FF D9) has come.
                        while (photo.Length < 2 || photo.GetBuffer()[photo.Length - 2] != 0xFF || photo.GetBuffer()[photo.Length - 1] != 0xD9)
                        {
                            // Further reads reuse the buffer. A result of 0 means the sender
                            // closed, and whatever has arrived is saved.
                            int more = await stream.ReadAsync(buffer, 0, buffer.Length);
                            if (more == 0)
                            {
                                break;
                            }
                            photo.Write(buffer, 0, more);
                        }
                        // An existing photo with the same number is overwritten.
                        File.WriteAllBytes(photoFile, photo.ToArray());
                    }
                    // The database row points to the file only after the file has been written.
                    if (Class_References.DBType == "SQL")
                    {
                        Save_PhotoInDBSQL();
                    }
                    else
                    {
                        Save_Photo_User_InDB();
                    }
                    // The acknowledgment is not awaited, but its write happens synchronously
                    // before its delay. Update_NewUser runs after the Update_* fields above were
                    // set from this message.
                    ReceiveNewPhoto(client);
                    Class_UpdateNewUser.Update_NewUser();
                    Class_References.Message_Activity = "T112|" + PhotoNo + "|";
                    // PhotoNoTosend is what sendPhotoToClient reads to find the saved file and
                    // build its T112 header.
                    Class_References.PhotoNoTosend = PhotoNo;
                    // Every other connected host gets the photo. sendPhotoToClient catches its own
                    // errors, so the success line is printed for each other host whether or not
                    // the send worked.
                    foreach (var ip in ClientIPlist)
                    {
                        if (ip != Client_IP)
                        {
                            Console.WriteLine("Wat is die IP:" + ip);
                            sendPhotoToClient(ip);
                            Console.WriteLine("Successfully Send photo to - " + ip);
                        }
                        else
                        {
                            Console.WriteLine("Did not Send photo to - " + ip);
                        }
                    }
                    Console.WriteLine("Done with this part");

                }
                else if (receivedMessage.Substring(0, 4) == "T113" || Class_References.Add_Bytes == true)
                {
                    // Format is T113|ip|card|reference|flag, for example "T113|ip|1001|42|1" gives
                    // card "1001", reference "42" and update value "1"; only the first character
                    // of the flag is kept. Without a fourth separator the Substring calls below
                    // throw.
                    int location1 = receivedMessage.IndexOf("|");
                    int location2 = receivedMessage.IndexOf("|", location1 + 1);
                    int location3 = receivedMessage.IndexOf("|", location2 + 1);
                    int location4 = receivedMessage.IndexOf("|", location3 + 1);
                    // Five characters after the second separator, only printed to the console.
                    string input = receivedMessage.Substring(location2 + 1, 5);

                    Client_IP = receivedMessage.Substring(location1 + 1, location2 - location1 - 1);
                    string Cardno = receivedMessage.Substring(location2 + 1, location3 - location2 - 1);
                    string Xref = receivedMessage.Substring(location3 + 1, location4 - location3 - 1); 
                    string UpdateValue = receivedMessage.Substring(location4 + 1, 1);

                    Console.WriteLine("Wat is input="+input);
                    Console.WriteLine("Wat is IP=" + Client_IP);
                    Console.WriteLine("Wat is CardNo=" + Cardno);
                    Console.WriteLine("Wat is Xref=" + Xref);
                    Console.WriteLine("Wat is Update="+UpdateValue);

                    // These three values are set right before Update_CardtoXref is called.
                    Class_References.Update_Xref = Xref;
                    Class_References.Update_CardNo = Cardno;
                    Class_References.Update_Value = UpdateValue;

                    //Function to update CARD DB link between Cardnumber and Reference
                    Class_UpdateCardNoExrefLink.Update_CardtoXref();

                    // The R113 text reaches only the activity log; SendStringBacktoClient answers
                    // with "_Server reply: " plus the received message.
                    Class_References.Message_Activity = "R113|" + Xref + "|";
                    SendStringBacktoClient(client);
                }
                else if (receivedMessage.Substring(0, 4) == "T115")
                {
                    Console.WriteLine("Got T115");
                    Console.WriteLine("What is client - "+ client?.ToString());

                    // T115 is a one-shot request: a fixed reply is sent and the loop breaks, so
                    // the clean-up after the loop removes the host's IP and closes the connection.
                    Class_References.Message_Return = "R115|XXXXXXXXXXX";
                    Class_References.Message_Activity = "R115|XXXXXXXXXXX";
                    Show_Activity();
                    SendBackClient(client);
                    break;
                }
                else if (receivedMessage.Substring(0, 4) == "T3xx")
                {
                    // Compared with the literal "T3xx"; the reply echoes the message after "Server
                    // returned: ".
                    SendClientAddedSN(client);
                }
                else if (receivedMessage.Substring(0, 4) == "T100")
                {
                    // Format is T100|ip|key|serial|max|site|reference. The max field must be
                    // integer text or Convert.ToInt32 throws FormatException.
                    string[] Values = receivedMessage.Split('|');
                    Client_IP = Values[1];
                    Class_References.SN_Key = Values[2];
                    Class_References.SerialNo = Values[3];
                    Class_References.maxBio = Convert.ToInt32(Values[4]);
                    Class_References.NewSiteRef = Values[5];
                    Class_References.Add_SNRef = Values[6];

                    string returnToClients = Class_References.SN_Key + "|" + Class_References.SerialNo + "|" + Class_References.maxBio.ToString() + "|" + Class_References.NewSiteRef;
                    // The site reference is stored only while the site is still unset ("x"), so
                    // the first registration fixes it and later ones keep it.
                    if (Class_References.SiteRef == "x")
                    {
                        Save_FaceSiteRef();
                    }

                    // These writes always go to the .mdb files, whatever DBType holds: first the
                    // encoded face count, then a new serial number row.
                    Save_FaceReaderCount();
                    Save_FaceSN();
                    Class_References.Message_Activity = "T001|" + returnToClients;
                    // This loop only writes a console line for each host; nothing is sent from it.
                    foreach (var ip in ClientIPlist)
                    {
                        if (ip != Client_IP)
                        {
                            Console.WriteLine("Successfully Send to - " + Client_IP);
                        }
                        else
                        {
                            Console.WriteLine("Did not Send to - " + Client_IP);
                        }
                    }
                    // The activity line joins key, serial and maximum with '-', for example
                    // "K-S-10".
                    Class_References.Message_Activity = Class_References.SN_Key + "-" + Class_References.SerialNo + "-" + Class_References.maxBio.ToString();
                    Show_Activity();
                    SendClientAddedSN(client);
                }
                else if (receivedMessage == "T10X")
                {
                    // T10X must match exactly. The host is removed from ClientIPlist and told
                    // "Exit", but the loop keeps reading until the client closes the connection.
                    clientIP = clientEndPoint.ToString().Split(':');
                    if (ClientIPlist.Contains(clientIP[0]))
                    {
                        ClientIPlist.Remove(clientIP[0]);
                    }
                    lbl_ConnectionCount.Content = ClientIPlist.Count.ToString();
                    Class_References.Message_Activity = "Client Disconnected";
                    Show_Activity();
                    SendClose(client);
                }
                else if (receivedMessage.Substring(0, 4) == "T10U")
                {
                    // The second field goes to BioTempToletUpdate before Insert_Templet runs, and
                    // the reply echoes the message.
                    string[] SplitMessage = receivedMessage.Split('|');
                    Class_References.BioTempToletUpdate = SplitMessage[1];
                    Class_References.Message_Activity = "Update Record";
                    Show_Activity();
                    Class_UpdateBioTemplets.Insert_Templet();
                    SendStringBacktoClient(client);
                }
                else if (receivedMessage.Substring(0, 4) == "T11U")
                {
                    // Needs at least nine fields; with fewer, the console lines below throw
                    // IndexOutOfRangeException.
                    string[] SplitMessage = receivedMessage.Split('|');
                    Class_References.BioTempToletUpdate = SplitMessage[1];
                    Class_References.Message_Activity = "Update User info from softwin3 changes";
                    Show_Activity();
                    Console.WriteLine(SplitMessage[0]);
                    Console.WriteLine(SplitMessage[1]);
                    Console.WriteLine(SplitMessage[2]);
                    Console.WriteLine(SplitMessage[3]);
                    Console.WriteLine(SplitMessage[4]);
                    Console.WriteLine(SplitMessage[5]);
                    Console.WriteLine(SplitMessage[6]);
                    Console.WriteLine(SplitMessage[7]);
                    Console.WriteLine(SplitMessage[8]);
                    //T11U|IP|Reference|Surname|FirstName|Card Number|Photo number|Area group|Status

                    Client_IP = SplitMessage[1];
                    // For example "T11U|ipA|42|S|F|1001|123|3|1" becomes
                    // "R11U|42|S|F|1001|123|3|1", the same fields without the IP.
                    Class_References.Update_Xref = SplitMessage[2];
                    Class_References.Update_Name = SplitMessage[3];
                    Class_References.Update_firstname = SplitMessage[4];
                    Class_References.Update_CardNo = SplitMessage[5];
                    Class_References.Update_photo = SplitMessage[6];
                    Class_References.Update_ag = SplitMessage[7];
                    Class_References.Update_stat = SplitMessage[8];

                    string changeduserinfo = "R11U|" + Class_References.Update_Xref + "|" + Class_References.Update_Name + "|" + Class_References.Update_firstname + "|" + Class_References.Update_CardNo + "|" + Class_References.Update_photo + "|" + Class_References.Update_ag + "|" + Class_References.Update_stat;

                    //Send userinfoback
                    Console.WriteLine("going to send to clients");
                    // Sent to every host but the sender, each over its own connection to port
                    // 3710.
                    foreach (var ip in ClientIPlist)
                    {
                        Console.WriteLine("wat ip - " + ip + " en wat is "+ Client_IP);
                        if (ip != Client_IP)
                        {
                            SendUserchangesToClients(ip, changeduserinfo);
                            Console.WriteLine("Successfully Send user info - " + Client_IP);
                        }
                        else
                        {
                            Console.WriteLine("Did not Send user info- " + Client_IP);
                        }
                    }
                    SendStringBacktoClient(client);
                }
                else if (receivedMessage == "T000")
                {
                    // The asking host is already in the list, so the limit counts as exceeded only
                    // when the list is larger than Connections: with a limit of 3, three hosts get
                    // R001 and a fourth gets R000. The reply travels as "_R001" or "_R000".
                    if (ClientIPlist.Count > Class_References.Connections)
                    {
                        Class_References.Message_Activity = "Connections full";
                        Console.WriteLine("Connections full");
                        Class_References.Message_Return = "R000";
                    }
                    else
                    {
                        Class_References.Message_Activity = "Connections available";
                        Console.WriteLine("Connections available");
                        Class_References.Message_Return = "R001";
                    }
                    SendStringBacktoClient(client);
                }
                else if (receivedMessage.Substring(0, 4) == "T114")
                {
                    // Handled exactly like T10U.
                    string[] SplitMessage = receivedMessage.Split('|');
                    Class_References.BioTempToletUpdate = SplitMessage[1];
                    Class_References.Message_Activity = "Update Record";
                    Show_Activity();
                    Class_UpdateBioTemplets.Insert_Templet();
                    SendStringBacktoClient(client);
                }
                else if (receivedMessage == "T101" || receivedMessage == "T102" || receivedMessage == "T103" || receivedMessage == "T104")
                {
                    // These reply methods are async but contain no await, so they run to
                    // completion synchronously even though their tasks are not awaited.
                    SendFile(client);
                }
                else if (receivedMessage == "T105")
                {
                    SendTable(client);
                }
                else if (receivedMessage == "T106")
                {
                    SendXML(client);
                }
                else if (receivedMessage == "T107")
                {
                    SendJson(client);
                }
                else if (receivedMessage == "T108")
                {
                    SendSiteRef(client);
                }
                else if (receivedMessage == "T109")
                {
                    SendServerVersion(client);
                }
                else if (receivedMessage.StartsWith("T110|", StringComparison.Ordinal))
                {
                    // Matches any message starting "T110|"; UpdateOneRecordOnClient takes the
                    // reference from the second field of Message_Received.
                    UpdateOneRecordOnClient(client);
                }
                else if (receivedMessage.StartsWith("T1200", StringComparison.Ordinal))
                {
                    // Messages starting "T1200", such as "T1200-ip|...", are parsed and forwarded
                    // by Split_IncomeStream_Data.
                    UpdateCardDBonClients(client);
                }
                else
                {
                    // Any other message, unknown codes included, gets the echo reply.
                    SendStringBacktoClient(client);
                }
                // Whatever Message_Activity last held is logged once more for each message.
                Show_Activity();
            }

            // Ending any connection from a host drops that host from forwarding, even if it has
            // another connection open. Remove returns false without throwing when T10X already
            // removed the IP.
            ClientIPlist.Remove(clientIP[0]);
            lbl_ConnectionCount.Content = ClientIPlist.Count.ToString();
            client.Close();
        }

        private async Task SendFile(TcpClient client)
        {
            int bufferSize = 1024;
            NetworkStream netStream = client.GetStream();

            // The requested database is copied to the temp folder and the copy is read; overwrite
            // is true, so the previous copy is replaced.
            byte[] data = new byte[0];

            if (Class_References.Message_Received == "T101")
            {
                File.Copy(@"C:\Softwin3\Database\access.mdb", @"C:\Softwin3\temp\access.mdb", true);
                data = File.ReadAllBytes(@"C:\Softwin3\temp\access.mdb");
            }
            else if (Class_References.Message_Received == "T102")
            {
                File.Copy(@"C:\Softwin3\Database\area.mdb", @"C:\Softwin3\temp\area.mdb", true);
                data = File.ReadAllBytes(@"C:\Softwin3\temp\area.mdb");
            }
            else if (Class_References.Message_Received == "T103")
            {
                File.Copy(@"C:\Softwin3\Database\card.mdb", @"C:\Softwin3\temp\card.mdb", true);
                data = File.ReadAllBytes(@"C:\Softwin3\temp\card.mdb");
            }
            else if (Class_References.Message_Received == "T104")
            {
                File.Copy(@"C:\Softwin3\Database\report.mdb", @"C:\Softwin3\temp\report.mdb", true);
                data = File.ReadAllBytes(@"C:\Softwin3\temp\report.mdb");
            }

            // Frame shared by every reply method: a 4-byte length from BitConverter in machine
            // byte order, which is little-endian on x86 and x64 Windows, then the payload. A
            // 2500-byte file becomes a 2504-byte package written as 1024, 1024 and 456 bytes.
            byte[] dataLength = BitConverter.GetBytes(data.Length);
            byte[] package = new byte[4 + data.Length];
            dataLength.CopyTo(package, 0);
            data.CopyTo(package, 4);
            int bytesSent = 0;
            int bytesLeft = package.Length;
            while (bytesLeft > 0)
            {
                int nextPacketSize = Math.Min(bufferSize, bytesLeft);
                netStream.Write(package, bytesSent, nextPacketSize);
                bytesSent += nextPacketSize;
                bytesLeft -= nextPacketSize;
            }
        }
        private async Task SendLogs(TcpClient client)
        {
            int bufferSize = 1024;
            NetworkStream netStream = client.GetStream();

            byte[] data = new byte[0];

            // Same selection by request code and same framing as SendFile.
            if (Class_References.Message_Received == "T101")
            {
                File.Copy(@"C:\Softwin3\Database\access.mdb", @"C:\Softwin3\temp\access.mdb", true);
                data = File.ReadAllBytes(@"C:\Softwin3\temp\access.mdb");
            }
            else if (Class_References.Message_Received == "T102")
            {
                File.Copy(@"C:\Softwin3\Database\area.mdb", @"C:\Softwin3\temp\area.mdb", true);
                data = File.ReadAllBytes(@"C:\Softwin3\temp\area.mdb");
            }
            else if (Class_References.Message_Received == "T103")
            {
                File.Copy(@"C:\Softwin3\Database\card.mdb", @"C:\Softwin3\temp\card.mdb", true);
                data = File.ReadAllBytes(@"C:\Softwin3\temp\card.mdb");
            }
            else if (Class_References.Message_Received == "T104")
            {
                File.Copy(@"C:\Softwin3\Database\report.mdb", @"C:\Softwin3\temp\report.mdb", true);
                data = File.ReadAllBytes(@"C:\Softwin3\temp\report.mdb");
            }

            byte[] dataLength = BitConverter.GetBytes(data.Length);
            byte[] package = new byte[4 + data.Length];
            dataLength.CopyTo(package, 0);
            data.CopyTo(package, 4);
            int bytesSent = 0;
            int bytesLeft = package.Length;
            while (bytesLeft > 0)
            {
                int nextPacketSize = Math.Min(bufferSize, bytesLeft);
                netStream.Write(package, bytesSent, nextPacketSize);
                bytesSent += nextPacketSize;
                bytesLeft -= nextPacketSize;
            }
        }

        private async Task SendSiteRef(TcpClient client)
        {
            int bufferSize = 1024;
            NetworkStream netStream = client.GetStream();

            // The raw stored site reference is sent after "T108-|", not the decoded number shown
            // in the label.
            byte[] data = Encoding.UTF8.GetBytes("T108-|"+Class_References.SiteRef);

            byte[] dataLength = BitConverter.GetBytes(data.Length);
            byte[] package = new byte[4 + data.Length];
            dataLength.CopyTo(package, 0);
            data.CopyTo(package, 4);
            int bytesSent = 0;
            int bytesLeft = package.Length;
            while (bytesLeft > 0)
            {
                int nextPacketSize = Math.Min(bufferSize, bytesLeft);
                netStream.Write(package, bytesSent, nextPacketSize);
                bytesSent += nextPacketSize;
                bytesLeft -= nextPacketSize;
            }
        }
        private async Task SendServerVersion(TcpClient client)
        {
            int bufferSize = 1024;
            NetworkStream netStream = client.GetStream();

            byte[] data = Encoding.UTF8.GetBytes("T109-|" + AssemblyVersion);

            byte[] dataLength = BitConverter.GetBytes(data.Length);
            byte[] package = new byte[4 + data.Length];
            dataLength.CopyTo(package, 0);
            data.CopyTo(package, 4);
            int bytesSent = 0;
            int bytesLeft = package.Length;
            while (bytesLeft > 0)
            {
                int nextPacketSize = Math.Min(bufferSize, bytesLeft);
                netStream.Write(package, bytesSent, nextPacketSize);
                bytesSent += nextPacketSize;
                bytesLeft -= nextPacketSize;
            }
        }

        private async Task SendXML(TcpClient client)
        {
            int bufferSize = 1024;
            NetworkStream netStream = client.GetStream();


            string ApplicationDir = AppDomain.CurrentDomain.BaseDirectory;


            // BaseDirectory already ends in a separator, so the path holds a doubled backslash,
            // which Windows path handling accepts.
            byte[] data = File.ReadAllBytes(ApplicationDir + "\\table.xml");

            byte[] dataLength = BitConverter.GetBytes(data.Length);
            byte[] package = new byte[4 + data.Length];
            dataLength.CopyTo(package, 0);
            data.CopyTo(package, 4);
            int bytesSent = 0;
            int bytesLeft = package.Length;
            while (bytesLeft > 0)
            {
                int nextPacketSize = Math.Min(bufferSize, bytesLeft);
                netStream.Write(package, bytesSent, nextPacketSize);
                bytesSent += nextPacketSize;
                bytesLeft -= nextPacketSize;
            }
        }
        private async Task SendJson(TcpClient client)
        {
            int bufferSize = 1024;
            NetworkStream netStream = client.GetStream();


            string ApplicationDir = AppDomain.CurrentDomain.BaseDirectory;


            // Same as SendXML, with tbl.json.
            byte[] data = File.ReadAllBytes(ApplicationDir + "\\tbl.json");

            byte[] dataLength = BitConverter.GetBytes(data.Length);
            byte[] package = new byte[4 + data.Length];
            dataLength.CopyTo(package, 0);
            data.CopyTo(package, 4);
            int bytesSent = 0;
            int bytesLeft = package.Length;
            while (bytesLeft > 0)
            {
                int nextPacketSize = Math.Min(bufferSize, bytesLeft);
                netStream.Write(package, bytesSent, nextPacketSize);
                bytesSent += nextPacketSize;
                bytesLeft -= nextPacketSize;
            }
        }

        private async Task UpdateOneRecordOnClient(TcpClient client)
        {
            // "T110|42" looks up reference 42 and replies "R110|" plus the seven fields of the
            // lookup, for example "R110|42|N|F|1001|1|3|p". An unknown reference throws in the
            // lookup before anything is sent.
            string[] Data = Class_References.Message_Received.Split('|');
            Class_References.UserXref = Data[1];

            if (Class_References.DBType == "SQL")
            {
                GetUserXrefDataSQL();
            }
            else
            {
                GetUserXrefData();
            }

            int bufferSize = 1024;
            NetworkStream netStream = client.GetStream();

            byte[] data = Encoding.UTF8.GetBytes("R110|"+Class_References.GetUserXrefData);

            byte[] dataLength = BitConverter.GetBytes(data.Length);
            byte[] package = new byte[4 + data.Length];
            dataLength.CopyTo(package, 0);
            data.CopyTo(package, 4);
            int bytesSent = 0;
            int bytesLeft = package.Length;
            while (bytesLeft > 0)
            {
                int nextPacketSize = Math.Min(bufferSize, bytesLeft);
                netStream.Write(package, bytesSent, nextPacketSize);
                bytesSent += nextPacketSize;
                bytesLeft -= nextPacketSize;
            }
        }

        private async Task ReceiveNewPhoto(TcpClient client)
        {
            Console.WriteLine("receive new photo");
            int bufferSize = 1024;
            NetworkStream netStream = client.GetStream();

            byte[] data = Encoding.UTF8.GetBytes("Server returned your text: Photo ws received");

            byte[] dataLength = BitConverter.GetBytes(data.Length);
            byte[] package = new byte[4 + data.Length];
            dataLength.CopyTo(package, 0);
            data.CopyTo(package, 4);
            int bytesSent = 0;
            int bytesLeft = package.Length;
            while (bytesLeft > 0)
            {
                int nextPacketSize = Math.Min(bufferSize, bytesLeft);
                netStream.Write(package, bytesSent, nextPacketSize);
                bytesSent += nextPacketSize;
                bytesLeft -= nextPacketSize;
            }
            // The 100 ms delay comes after the acknowledgment is written; the caller does not
            // await the task, so the delay does not hold up the photo handling.
            await Task.Delay(100);
        }

        private async Task UpdateCardDBonClients(TcpClient client)
        {
            int bufferSize = 1024;
            NetworkStream netStream = client.GetStream();

            // The change is parsed and pushed to the other hosts before the sender gets its echo
            // reply.
            Split_IncomeStream_Data(Class_References.Message_Received);

            byte[] data = Encoding.UTF8.GetBytes("Server returned your text: " + Class_References.Message_Received);

            byte[] dataLength = BitConverter.GetBytes(data.Length);
            byte[] package = new byte[4 + data.Length];
            dataLength.CopyTo(package, 0);
            data.CopyTo(package, 4);
            int bytesSent = 0;
            int bytesLeft = package.Length;
            while (bytesLeft > 0)
            {
                int nextPacketSize = Math.Min(bufferSize, bytesLeft);
                netStream.Write(package, bytesSent, nextPacketSize);
                bytesSent += nextPacketSize;
                bytesLeft -= nextPacketSize;
            }
        }

        private async Task SendClose(TcpClient client)
        {
            int bufferSize = 1024;
            NetworkStream netStream = client.GetStream();

            // The four bytes "Exit" answer a T10X disconnect request.
            byte[] data = Encoding.UTF8.GetBytes("Exit");

            byte[] dataLength = BitConverter.GetBytes(data.Length);
            byte[] package = new byte[4 + data.Length];
            dataLength.CopyTo(package, 0);
            data.CopyTo(package, 4);
            int bytesSent = 0;
            int bytesLeft = package.Length;
            while (bytesLeft > 0)
            {
                int nextPacketSize = Math.Min(bufferSize, bytesLeft);
                netStream.Write(package, bytesSent, nextPacketSize);
                bytesSent += nextPacketSize;
                bytesLeft -= nextPacketSize;
            }
        }

        private async Task SendNewSN(TcpClient client)
        {
            int bufferSize = 1024;
            NetworkStream netStream = client.GetStream();

            byte[] data = Encoding.UTF8.GetBytes("New SN was added");

            byte[] dataLength = BitConverter.GetBytes(data.Length);
            byte[] package = new byte[4 + data.Length];
            dataLength.CopyTo(package, 0);
            data.CopyTo(package, 4);
            int bytesSent = 0;
            int bytesLeft = package.Length;
            while (bytesLeft > 0)
            {
                int nextPacketSize = Math.Min(bufferSize, bytesLeft);
                netStream.Write(package, bytesSent, nextPacketSize);
                bytesSent += nextPacketSize;
                bytesLeft -= nextPacketSize;
            }
        }

        private async Task SendClientAddedSN(TcpClient client)
        {
            int bufferSize = 1024;
            NetworkStream netStream = client.GetStream();

            // For example "T3xx" is answered with "Server returned: T3xx".
            string returnmessage = "Server returned: " + Class_References.Message_Received;

            byte[] data = Encoding.UTF8.GetBytes(returnmessage);

            byte[] dataLength = BitConverter.GetBytes(data.Length);
            byte[] package = new byte[4 + data.Length];
            dataLength.CopyTo(package, 0);
            data.CopyTo(package, 4);
            int bytesSent = 0;
            int bytesLeft = package.Length;
            while (bytesLeft > 0)
            {
                int nextPacketSize = Math.Min(bufferSize, bytesLeft);
                netStream.Write(package, bytesSent, nextPacketSize);
                bytesSent += nextPacketSize;
                bytesLeft -= nextPacketSize;
            }
        }

        public void SendData(TcpClient client)
        {
            int bufferSize = 1024;
            NetworkStream netStream = client.GetStream();

            byte[] data = Encoding.UTF8.GetBytes("From Main Server: What to send");

            byte[] dataLength = BitConverter.GetBytes(data.Length);
            byte[] package = new byte[4 + data.Length];
            dataLength.CopyTo(package, 0);
            data.CopyTo(package, 4);
            int bytesSent = 0;
            int bytesLeft = package.Length;
            while (bytesLeft > 0)
            {
                int nextPacketSize = Math.Min(bufferSize, bytesLeft);
                netStream.Write(package, bytesSent, nextPacketSize);
                bytesSent += nextPacketSize;
                bytesLeft -= nextPacketSize;
            }
        }

        private async Task SendTable(TcpClient client)
        {
            // WriteXml needs a table name, so one is set each time. The schema is written with the
            // rows so the receiver can rebuild the column types with ReadXml. The rows are those
            // last loaded by GetUserXrefData; before any lookup the table is empty.
            TBL_ACCESS.TableName = "CARD_DATA";

            MemoryStream xmlStream = new MemoryStream();
            TBL_ACCESS.WriteXml(xmlStream, System.Data.XmlWriteMode.WriteSchema);

            xmlStream.Position = 0;

            int bufferSize = 1024;
            NetworkStream netStream = client.GetStream();
            byte[] data = xmlStream.ToArray();

            byte[] dataLength = BitConverter.GetBytes(data.Length);
            byte[] package = new byte[4 + data.Length];
            dataLength.CopyTo(package, 0);
            data.CopyTo(package, 4);
            int bytesSent = 0;
            int bytesLeft = package.Length;
            while (bytesLeft > 0)
            {
                int nextPacketSize = Math.Min(bufferSize, bytesLeft);
                netStream.Write(package, bytesSent, nextPacketSize);
                bytesSent += nextPacketSize;
                bytesLeft -= nextPacketSize;
            }
        }
        public void Split_IncomeStream_Data(string EventData)
        {
            Console.WriteLine("Split now" + EventData);
            // Expected form is "T1200-ip|reference|DT|name|first names|card|status|area
            // group|photo", and the part of the first field after '-' is the sender IP. Reference,
            // status and area group must be integer text or Convert.ToInt32 throws
            // FormatException.
            string[] SplitMessage = EventData.Split('|');
            string[] SplitSource = SplitMessage[0].Split('-');
            USER_REFERENCE = Convert.ToInt32(SplitMessage[1]);
            USER_DT = SplitMessage[2];
            USER_NAME = SplitMessage[3];
            USER_FIRST_NAMES = SplitMessage[4];
            USER_CARD_NUM = SplitMessage[5];
            USER_STATUS = Convert.ToInt32(SplitMessage[6]);
            USER_AREA_GRP = Convert.ToInt32(SplitMessage[7]);
            USER_CM_PHOTO = SplitMessage[8];
            Client_IP = SplitSource[1];
            Console.WriteLine("Update REFERENCE - " + USER_REFERENCE.ToString());
            Console.WriteLine("Update DT - " + USER_DT);
            Console.WriteLine("Update NAME - " + USER_NAME);
            Console.WriteLine("Update FIRST NAMES - " + USER_FIRST_NAMES);
            Console.WriteLine("Update CARD_NUM - " + USER_CARD_NUM);
            Console.WriteLine("Update STATUS - " + USER_STATUS.ToString());
            Console.WriteLine("Update AREA_GRP - " + USER_AREA_GRP.ToString());
            Console.WriteLine("Update CM_PHOTO - " + USER_CM_PHOTO);
            Console.WriteLine("Received from - " + Client_IP);
            // The whole received text becomes Message_Activity, which sendToClient pushes
            // unchanged to every other host.
            Class_References.Message_Activity = EventData;
            foreach (var ip in ClientIPlist)
            {
                if (ip != Client_IP)
                {
                    sendToClient(ip);
                    Console.WriteLine("Successfully Send to - " + Client_IP);
                }
                else
                {
                    Console.WriteLine("Did not Send to - " + Client_IP);
                }
            }
        }

        private void sendToClient(string ClientIp)
        {
            try
            {
                // Opens a fresh connection to port 3710, writes Message_Activity and closes.
                // Connect blocks until the host answers or fails, and any error becomes an
                // activity line instead of propagating.
                IPAddress clientIp = IPAddress.Parse(ClientIp);
                // create a new TCP client and connect it to the remote device
                clientclient = new TcpClient();
                clientclient.Connect(clientIp, clientPort);

                // get a network stream for the client
                clientstream = clientclient.GetStream();

                // send the message to the remote device
                byte[] bytes = Encoding.ASCII.GetBytes(Class_References.Message_Activity);
                // Encoding.ASCII gives one byte per character, so the string length equals the
                // byte count.
                clientstream.Write(bytes, 0, Class_References.Message_Activity.Length);

                Show_Activity();

                // close the client and stream
                clientclient.Close();
                clientstream.Close();
            }
            catch (Exception e)
            {
                Class_References.Message_Activity = "Error connecting to client: " + e.Message;
                Show_Activity();
            }
        }

        private void sendPhotoToClient(string ClientIp)
        {
            try
            {
                // The work runs through Dispatcher.Invoke, which executes inline on the UI thread;
                // an exception inside it is rethrown to this call and caught below.
                Dispatcher.Invoke(() =>
                {
                    IPAddress clientIp = IPAddress.Parse(ClientIp);
                    // create a new TCP client and connect it to the remote device
                    clientclient = new TcpClient();
                    clientclient.Connect(clientIp, clientPort);

                    // get a network stream for the client
                    clientstream = clientclient.GetStream();

                    // send the photo with its user info prefix to the remote device
                    byte[] buf = File.ReadAllBytes("C:\\Softwin3\\photo\\" + Class_References.PhotoNoTosend + ".jpg");

                    // The pushed frame is "T112|photo|surname|first names|area
                    // group|status|card|quality|" followed by the JPEG bytes, with no length
                    // prefix. Unlike T111 it carries the photo number but neither reference nor
                    // IP.
                    byte[] Prefix = Encoding.ASCII.GetBytes("T112|" + Class_References.PhotoNoTosend+ "|" + Class_References.Update_Name + "|" + Class_References.Update_firstname + "|" + Class_References.Update_ag + "|" + Class_References.Update_stat + "|" + Class_References.Update_CardNo + "|" + Class_References.Update_photoquality + "|");
                    byte[] finalarray = Prefix.Concat(buf).ToArray();
                    clientstream.Write(finalarray, 0, finalarray.Length);

                    Show_Activity();

                    // close the client and stream
                    clientclient.Close();
                    clientstream.Close();
                }
                , DispatcherPriority.Background);
            }
            catch (Exception e)
            {
                Class_References.Message_Activity = "Error connecting to client: " + e.Message;
                Show_Activity();
            }
        }

        private void SendUserchangesToClients(string ClientIp, string userinfotosend)
        {
            try
            {
                // Same connect, write and close pattern as sendToClient, with the R11U text passed
                // in instead of Message_Activity.
                IPAddress clientIp = IPAddress.Parse(ClientIp);
                // create a new TCP client and connect it to the remote device
                clientclient = new TcpClient();
                clientclient.Connect(clientIp, clientPort);

                // get a network stream for the client
                clientstream = clientclient.GetStream();


                // send the message to the remote device
                byte[] bytes = Encoding.ASCII.GetBytes(userinfotosend);
                clientstream.Write(bytes, 0, userinfotosend.Length);

                Class_References.Message_Activity = "Send user info to client";

                Show_Activity();

                // close the client and stream
                clientclient.Close();
                clientstream.Close();
            }
            catch (Exception e)
            {
                Class_References.Message_Activity = "Error connecting to client: " + e.Message;
                Show_Activity();
            }
        }

        private async Task SendStringBacktoClient(TcpClient client)
        {
            Console.WriteLine("stuur nou client terug begin");
            int bufferSize = 1024;
            NetworkStream netStream = client.GetStream();

            //Check response - message type
            string returnmessage;

            // Only a T000 request is answered with the stored verdict; every other message is
            // echoed. Both get a leading "_", for example "_R001" or "_Server reply: T3yy".
            if (Class_References.Message_Received == "T000")
            {
                returnmessage = Class_References.Message_Return;
                
            }
            else
            {
                returnmessage = "Server reply: " + Class_References.Message_Received;
            }

            byte[] data = Encoding.UTF8.GetBytes("_"+returnmessage);

            byte[] dataLength = BitConverter.GetBytes(data.Length);
            byte[] package = new byte[4 + data.Length];
            dataLength.CopyTo(package, 0);
            data.CopyTo(package, 4);
            int bytesSent = 0;
            int bytesLeft = package.Length;
            while (bytesLeft > 0)
            {
                int nextPacketSize = Math.Min(bufferSize, bytesLeft);
                netStream.Write(package, bytesSent, nextPacketSize);
                bytesSent += nextPacketSize;
                bytesLeft -= nextPacketSize;
            }
        }

        private async Task SendBackClient(TcpClient client)
        {
            Console.WriteLine("receive new user info");
            int bufferSize = 1024;
            NetworkStream netStream = client.GetStream();

            // Fixed acknowledgment for T115.
            byte[] data = Encoding.UTF8.GetBytes("Server returned your text: new userinfo received received");

            byte[] dataLength = BitConverter.GetBytes(data.Length);
            byte[] package = new byte[4 + data.Length];
            dataLength.CopyTo(package, 0);
            data.CopyTo(package, 4);
            int bytesSent = 0;
            int bytesLeft = package.Length;
            while (bytesLeft > 0)
            {
                int nextPacketSize = Math.Min(bufferSize, bytesLeft);
                netStream.Write(package, bytesSent, nextPacketSize);
                bytesSent += nextPacketSize;
                bytesLeft -= nextPacketSize;
            }
        }

        void SendtoAllClient()
        {
            // T00X goes to each known host only once Close_Program is set, so callers set the flag
            // first.
            if (Class_References.Close_Program)
            {
                Class_References.Message_Activity = "T00X";
                foreach (var ip in ClientIPlist)
                {
                    sendToClient(ip);
                    Console.WriteLine("Send close to - " + Client_IP);
                }
            }
        }

        public void Show_Activity()
        {
            // Dispatcher.Invoke lets callers on any thread add a row. Message_Activity is read
            // when the delegate runs, then the newest entry is selected and scrolled into view.
            Dispatcher.Invoke(() =>
            {
                lv_list_data.Items.Add(new ActivityFilter { Description = Class_References.Message_Activity });
                lv_list_data.SelectedIndex = lv_list_data.Items.Count - 1;
                lv_list_data.ScrollIntoView(lv_list_data.SelectedItem);
            }
            ,DispatcherPriority.Background);
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            // The close button hides the window rather than exiting.
            Class_References.Close_Program = false;
            this.Close();
        }

        void Hide_program()
        {
            Class_References.Close_Program = false;
            this.Close();
        }

        private void TM_HideProgram_Tick(object sender, EventArgs e)
        {
            // Elapsed fires on a thread-pool thread, so stopping and closing are marshalled to the
            // UI thread; stopping first keeps AutoReset from hiding the window again.
            Dispatcher.Invoke(() =>
            {
                TM_trig_AutoClose.Stop();
                Class_References.Close_Program = false;
                this.Close();
            }, DispatcherPriority.Background);
        }

        void View_ActivityList()
        {
            // Showing the panel adds 150 to the height and hiding it takes 150 away.
            if (stack_activity.Visibility == Visibility.Collapsed)
            {
                stack_activity.Visibility = Visibility.Visible;
                this.Height += 150;
            }
            else
            {
                stack_activity.Visibility = Visibility.Collapsed;
                this.Height -= 150;
            }
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A click on the robot also cancels auto-hide for good, since only the constructor
            // starts the timer.
            TM_trig_AutoClose.Stop();
            View_ActivityList();
        }

        private bool IsPortOpen(string host, int port, TimeSpan timeout)
        {
            // The result is also stored in Class_References.PortIsOpen, which the constructor
            // reads instead of the return value. Any connect error counts as closed.
            Class_References.PortIsOpen = false;
            try
            {
                using (var client = new TcpClient())
                {
                    var result = client.BeginConnect(host, port, null, null);
                    var success = result.AsyncWaitHandle.WaitOne(timeout);
                    if (success)
                    {
                        client.EndConnect(result);
                        Console.WriteLine("Port is open");
                        Class_References.PortIsOpen = true;
                    }
                    else
                    {
                        Console.WriteLine("Port is closed");
                        Class_References.PortIsOpen = false;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Class_References.PortIsOpen = false;
            }
            return Class_References.PortIsOpen;
        }

        #region Check Software Version
        void Check_Version()
        {
            try
            {
                //Grab values from web
                var request = (System.Net.HttpWebRequest)WebRequest.Create("https://updates.example/Downloads/ObdaVel/version.txt");
                // The version text is fetched synchronously, so the constructor waits for this
                // request when the startup check is enabled.
                request.UserAgent = "Hej";
                string[] versionsplit;
                string[] Currentversionsplit = AssemblyVersion.Split('.');
                update_bool = false;

                var response = request.GetResponse();
                var stream = response.GetResponseStream();
                using (StreamReader reader = new StreamReader(stream))
                {
                    var t_Result = reader.ReadToEnd();
                    versionsplit = t_Result.Split('.');
                }
                for (int i = 0; i < 4; i++)
                {
                    if (Convert.ToInt32(versionsplit[i]) > Convert.ToInt32(Currentversionsplit[i]))
                    {
                        update_bool = true;
                        break;
                    }
                    if (Convert.ToInt32(versionsplit[i]) < Convert.ToInt32(Currentversionsplit[i]))
                    {
                        break;
                    }
                }

                // The dialog opens in both cases; update_OK tells it whether a newer version
                // exists.
                if (update_bool)
                {
                    Class_References.update_OK = true;
                    MyUpdateDialog MyDialog = new MyUpdateDialog();
                    MyDialog.Show();
                }
                else
                {
                    Class_References.update_OK = false;
                    MyUpdateDialog MyDialog = new MyUpdateDialog();
                    MyDialog.Show();
                }
            }
            catch (Exception)
            {
                
            }
        }

        void Download_Version()
        {
            // Downloads the package, the updater and the info text into the application folder,
            // starts the updater when present, then exits for real after telling clients.
            // Remove_OldUpdates deletes these files at the next start.
            string ApplicationDir = AppDomain.CurrentDomain.BaseDirectory;
            WebClient zipClient = new WebClient();
            zipClient.DownloadFile("https://updates.example/Downloads/ObdaVel/ObdaVel.zip", ApplicationDir + "\\ObdaVel.zip");
            WebClient updaterClient = new WebClient();
            updaterClient.DownloadFile("https://updates.example/Downloads/Update/Update_Program.exe", ApplicationDir + "\\Update_Program.exe");
            WebClient infoClient = new WebClient();
            infoClient.DownloadFile("https://updates.example/Downloads/ObdaVel/info.txt", ApplicationDir + "\\info.txt");
            if (File.Exists(ApplicationDir + "\\Update_Program.exe"))
            {
                Process.Start(ApplicationDir + "\\Update_Program.exe");
            }
            Class_References.Close_Program = true;
            this.SendtoAllClient();
            this.Close();
        }
        #endregion

        #region Get stuff from DB
        void Get_SiteRef()
        {
            try
            {
                // Load and store SiteRef. This is saved to DB. This will be the SiteRef that is back on all cards of that site.
                string pathFile1 = @"c:\Softwin3\database\Report.mdb";
                // Reads every FACESITE row from Report.mdb; this path is used whenever DBType is
                // not "SQL".
                OleDbConnection OLEConnection_SITE = new OleDbConnection(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathFile1 + ";Persist Security Info=False");
                OLEConnection_SITE.Open();
                TBL_Site.Clear();
                Adapter_Site = new OleDbDataAdapter("SELECT * FROM FACESITE", OLEConnection_SITE);
                Builder_Site = new OleDbCommandBuilder(Adapter_Site);
                Adapter_Site.Fill(TBL_Site);

                //First row on DB, is the SiteRef in encoded format
                Class_References.SiteRef = TBL_Site.Rows[0][1].ToString();

                //Second row on DB, is the amount of connections you can do in encoded format
                if (TBL_Site.Rows.Count > 1)
                {
                    // The connection limit is decoded with the same routine as the site reference.
                    // With only one row, Connections keeps its previous value.
                    string sitekey = TBL_Site.Rows[1][1].ToString();
                    Console.WriteLine("Current Connections = " + DecodeSite_Current(sitekey));
                    Class_References.Connections = Convert.ToInt32(DecodeSite_Current(sitekey));
                }

                OLEConnection_SITE.Close();
                Console.WriteLine("Raw SiteRef-" + Class_References.SiteRef);
                Console.WriteLine("Connections-" + Class_References.Connections.ToString());
                lbl_totalConnections.Content = "Max Connections = " + Class_References.Connections.ToString();

                // "x" marks a site not yet registered and is shown undecoded; any other value is
                // decoded for the label and for SiteRef_Current.
                if (Class_References.SiteRef != "x")
                {
                    Console.WriteLine("Current SiteRef = " + DecodeSite_Current(Class_References.SiteRef));
                    lbl_siteRef.Content = "Site Reference = " + DecodeSite_Current(Class_References.SiteRef);
                    Class_References.SiteRef_Current = DecodeSite_Current(Class_References.SiteRef);
                }
                else
                {
                    lbl_siteRef.Content = "Site Reference = " + Class_References.SiteRef;
                    Console.WriteLine("Current SiteRef = " + Class_References.SiteRef);
                }
                
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing FACESITE table, no rows or an undecodable value,
                // shows an error box and ends the program for real.
                Console.WriteLine(ex.Message);
                MessageBox.Show("Softwin3 was not upgraded with Hikvision protocols!\nPlease upgrade Softwin3 for Hikvision before you continue.", "AppServer Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                Class_References.Close_Program = true;
                this.Close();
            }
        }

        void UpdateSiteRefandConnections()
        {
            // Refreshes the labels and decoded values after MyDialog stores new raw values; a
            // value that fails decoding throws here.
            lbl_siteRef.Content = "Site Reference = " + DecodeSite_Current(Class_References.SiteRef_New_raw);
            Class_References.SiteRef_Current = DecodeSite_Current(Class_References.SiteRef);
            Class_References.Connections = Convert.ToInt32(DecodeSite_Current(Class_References.Connections_new_raw));
            lbl_totalConnections.Content = "Max Connections = " + Class_References.Connections.ToString();
        }

        void Get_SiteRefSQL()
        {
            try
            {
                // Load and store SiteRef. This is saved to DB. This will be the SiteRef that is back on all cards of that site.
                SqlConnection Connection_SITE = new SqlConnection();
                // Same reading and decoding as Get_SiteRef, against the FACESITE table on SQL
                // Server.
                var conString = "Server=" + Class_References.InstanceName + ";Database=DB_SOLNOVAN_DATA" + ";Uid=SOLNOVAN;Pwd=YOUR_DB_PASSWORD;Connect Timeout=10;User Instance=false;";
                Connection_SITE.ConnectionString = conString;
                Connection_SITE.Open();
                TBL_SiteRefSQL.Clear();
                Adapter_SiteRefSQL = new SqlDataAdapter("SELECT * FROM FACESITE", Connection_SITE);
                Builder_SiteRefSQL = new SqlCommandBuilder(Adapter_SiteRefSQL);
                Adapter_SiteRefSQL.Fill(TBL_SiteRefSQL);

                //First row on DB, is the SiteRef in encoded format
                Class_References.SiteRef = TBL_SiteRefSQL.Rows[0][1].ToString();
                Console.WriteLine("count rows:"+TBL_SiteRefSQL.Rows.Count.ToString());
                //Second row on DB, is the amount of connections you can do in encoded format
                if (TBL_SiteRefSQL.Rows.Count > 1)
                {
                    string sitekey = TBL_SiteRefSQL.Rows[1][1].ToString();
                    Console.WriteLine("Current! Connections = " + DecodeSite_Current(sitekey));
                    Class_References.Connections = Convert.ToInt32(DecodeSite_Current(sitekey));
                }

                Connection_SITE.Close();

                lbl_totalConnections.Content = "Max Connections = " + Class_References.Connections.ToString();

                if (Class_References.SiteRef != "x")
                {
                    lbl_siteRef.Content = "Site Reference = " + DecodeSite_Current(Class_References.SiteRef);
                    Class_References.SiteRef_Current = DecodeSite_Current(Class_References.SiteRef);
                    Console.WriteLine("Connections-" + Class_References.Connections.ToString());
                    Console.WriteLine("Current SiteRef = " + DecodeSite_Current(Class_References.SiteRef));
                }
                else
                {
                    lbl_siteRef.Content = "Site Reference = " + Class_References.SiteRef;
                    Console.WriteLine("Current! SiteRef = " + Class_References.SiteRef);
                }
                
            }
            catch (Exception)
            {
                MessageBox.Show("Softwin3 SQL database was not upgraded with Hikvision protocols!\nPlease upgrade Softwin3 for Hikvision before you continue.", "AppServer Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                Class_References.Close_Program = true;
                this.Close();
            }
        }
        #endregion

        #region Save stuff to DB
        void Save_FaceReaderCount()
        {
            DataTable TBL_FACE = new DataTable();
            string pathFile1 = @"c:\Softwin3\database\Report.mdb";
            OleDbConnection OLEConnect_FACE = new OleDbConnection(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathFile1 + ";Persist Security Info=False");
            OLEConnect_FACE.Open();
            // The count is stored as Base64 of its decimal text: 10 becomes "10" and then "MTA=".
            // Base64 output holds only letters, digits, '+', '/' and '=', so it sits inside the
            // quoted literal without escaping.
            var plainTextBytes = Encoding.UTF8.GetBytes(Class_References.maxBio.ToString());
            var Fid = Convert.ToBase64String(plainTextBytes);
            string updatequery = "UPDATE FACE SET [KEY_COUNT] = '" + Fid + "' WHERE REF = '1'";
            using (OleDbCommand Cmd2 = new OleDbCommand(updatequery, OLEConnect_FACE)) Cmd2.ExecuteNonQuery();
            OLEConnect_FACE.Close();
        }

        void Save_FaceSiteRef()
        {
            string pathFile = @"c:\Softwin3\database\Report.mdb";
            OleDbConnection OLEConnect_FACE = new OleDbConnection(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathFile + ";Persist Security Info=False");
            OLEConnect_FACE.Open();
            // Overwrites the SITE value of the row whose REF is '1'.
            string updatequery = "UPDATE FACESITE SET [SITE] = ? WHERE REF = '1'";
            using (OleDbCommand Cmd2 = new OleDbCommand(updatequery, OLEConnect_FACE))
            {
                Cmd2.Parameters.AddWithValue("@SITE", Class_References.NewSiteRef);
                Cmd2.ExecuteNonQuery();
            }
            OLEConnect_FACE.Close();

            // The in-memory value changes too, so later T100 messages see a set site and skip this
            // save.
            Class_References.SiteRef = Class_References.NewSiteRef;
        }

        void Save_FaceSN()
        {
            string pathFile = @"c:\softwin3\database\access.mdb";
            OleDbConnection OLEConnect_FACE = new OleDbConnection(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathFile + ";Persist Security Info=False");
            OLEConnect_FACE.Open();
            // Each call inserts a new SERIALNUMBER row with type '4'; the three parameters follow
            // the order of the ? placeholders.
            string updatequery = "INSERT INTO SERIALNUMBER (REFERENCE,SN_KEY, SN_SN, SN_TYPE) VALUES(?,?,?,'4')";
            using (OleDbCommand Cmd2 = new OleDbCommand(updatequery, OLEConnect_FACE))
            {
                Cmd2.Parameters.AddWithValue("@REFERENCE", Class_References.Add_SNRef);
                Cmd2.Parameters.AddWithValue("@SN_KEY", Class_References.SN_Key);
                Cmd2.Parameters.AddWithValue("@SN_SN", Class_References.SerialNo);
                Cmd2.ExecuteNonQuery();
            }
            OLEConnect_FACE.Close();
        }

        void Save_SN_Key()
        {
            try
            {
                string pathFile = @"c:\Softwin3\database\Access.mdb";
                OleDbConnection OLEConnect_SN_Key = new OleDbConnection(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + pathFile + ";Persist Security Info=False");
                OLEConnect_SN_Key.Open();
                TBL_SN_Key.Clear();
                Adapter_SN_Key = new OleDbDataAdapter("SELECT * FROM SERIALNUMBER", OLEConnect_SN_Key);
                Builder_SN_Key = new OleDbCommandBuilder(Adapter_SN_Key);
                Adapter_SN_Key.Fill(TBL_SN_Key);

                //Count Rows
                int b = TBL_SN_Key.Rows.Count + 1;

                // The first column gets the row count plus one, so 7 existing rows give 8. Values
                // are positional and follow the column order returned by SELECT *. Update inserts
                // the row through the builder's generated command, and errors reach only the
                // console.
                TBL_SN_Key.Rows.Add(new object[] { b, Class_References.SN_Key, Class_References.SerialNo, 4 });
                Adapter_SN_Key.Update(TBL_SN_Key);

                OLEConnect_SN_Key.Close();

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message.ToString());
            }
        }
        #endregion

        void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }

        void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Ctrl+Shift+X exits for real after notifying clients.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.LeftShift) && e.Key == Key.X)
            {
                Class_References.Close_Program = true;
                this.SendtoAllClient();
                this.Close();
            }
            // Ctrl+Shift+C closes without touching the flag, so the window hides unless an exit
            // was already requested.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.LeftShift) && e.Key == Key.C)
            {
                this.Close();
            }
        }

        // This section is to test ACS functionality

        private void Menu_Activity_Click(object sender, RoutedEventArgs e)
        {
            // Test hook: Login toggles the session with one fixed device, logging in when no
            // session exists and out when one does.
            Class_References.LoginIP = "192.168.1.22";
            Login();
        }

        private void Menu_Clear_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Menu_Send_Click(object sender, RoutedEventArgs e)
        {
        }

        // This is connecting to Softwin3 and do user registration for event logging
        public static void ConnectTo_SW3ExLink()
        {
            // The listener IP
            external_Link.ListenIP = System.Net.IPAddress.Parse("127.0.0.1");
            // The listener Port
            external_Link.ListenPort = 7700;

            // Initialization errors are swallowed, so the program runs on without the link; later
            // transmit failures are caught in SendTo_SW3ExtLink.
            try
            {
                //Interface Link Initialisation                   
                external_Link.InitializeInterface();
            }
            catch
            {
            }
        }

        // load DB
        private void Load_SW3FPDB_Access()
        {
            // Only readers with an IP address and TYPE 30 are loaded. When the database file is
            // missing, a message box appears and the table stays empty, so Get_LoginReaders logs
            // in to nothing.
            if (File.Exists(@"c:\softwin3\database\access.mdb"))
            {
                string updatingPath = @"c:\softwin3\database\access.mdb";
                OLEConnection_SW3fpDB.ConnectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + updatingPath + ";Persist Security Info=False";
                OLEConnection_SW3fpDB.Open();
                TBL_SW3fpDB.Clear();
                Adapter_SW3fpDB = new OleDbDataAdapter("SELECT DISTINCT REFERENCE, READER, IP_ADDR, NO_CONTROLLER FROM FP_READER WHERE IP_ADDR IS NOT NULL AND TYPE = 30", OLEConnection_SW3fpDB);
                Adapter_SW3fpDB.Fill(TBL_SW3fpDB);
                OLEConnection_SW3fpDB.Close();
            }
            else
            {
                MessageBox.Show("Softwin3 folder not accessable\nPlease make sure Softwin3 folder exists", "Folder Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void Get_LoginReaders()
        {
            // Each login overwrites Class_References.m_UserID, so after the loop it holds the last
            // device's session, while every device that logged in had its alarm channel armed by
            // Connect_deploy.
            foreach (DataRow row in TBL_SW3fpDB.Rows)
            {
                Console.WriteLine("Line IP - " + row["IP_ADDR"].ToString());
                Class_References.LoginIP = row["IP_ADDR"].ToString();
                Login_Info();
            }
        }

        // This logs into the Reader
        private void Login()
        {
            // A negative m_UserID means no session, so this call logs in; otherwise it logs out.
            Console.WriteLine("Wat is  " + Class_References.m_UserID.ToString());
            if (Class_References.m_UserID < 0)
            {
                // Login the device
                string MyDeviceIP = Class_References.LoginIP;
                // Port 8000 and fixed credentials are used for the V30 login.
                var port = Int16.Parse("8000");
                string address_user = "admin";
                string address_pw = "YOUR_DEVICE_PASSWORD";
                
                CHCNetSDK.NET_DVR_DEVICEINFO_V30 DeviceInfo = new CHCNetSDK.NET_DVR_DEVICEINFO_V30();
                Class_References.m_UserID = CHCNetSDK.NET_DVR_Login_V30(MyDeviceIP, port, address_user, address_pw, ref DeviceInfo);
                if (Class_References.m_UserID < 0)
                {
                    iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                    str = "NET_DVR_Login_V30 failed, error code= " + iLastErr;
                    MessageBox.Show(str, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                else
                {
                    //success, start video
                    Console.WriteLine("start video with Login " + Class_References.m_UserID.ToString());
                }
            }
            else
            {
                //whether or not one-touch preview, firstly it is necessary to stop live view
                if (m_lRealHandle >= 0)
                {
                    MessageBox.Show("Please stop live view firstly");
                    return;
                }

                //log out
                if (!CHCNetSDK.NET_DVR_Logout(Class_References.m_UserID))
                {
                    iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                    str = "NET_DVR_Logout failed, error code= " + iLastErr;
                    MessageBox.Show(str);
                    return;
                }
                // -1 marks no session, so the next call logs in again.
                Class_References.m_UserID = -1;
                Console.WriteLine("Under Login- Logout " + Class_References.m_UserID.ToString());
            }
        }

        private void Login_Info()
        {
            //If user-name and password is required
            Class_References.LoginUser = "admin";
            Class_References.LoginPW = "YOUR_DEVICE_PASSWORD";
            Class_References.LoginPort = "8000";

            Console.WriteLine("Log in nou UserID" + Class_References.m_UserID.ToString());

            // The SDK is initialized before each login.
            CHCNetSDK.NET_DVR_Init();

            CHCNetSDK.NET_DVR_USER_LOGIN_INFO struLogInfo = new CHCNetSDK.NET_DVR_USER_LOGIN_INFO();
            CHCNetSDK.NET_DVR_DEVICEINFO_V40 DeviceInfoV40 = new CHCNetSDK.NET_DVR_DEVICEINFO_V40();
            DeviceInfoV40.struDeviceV30 = new CHCNetSDK.NET_DVR_DEVICEINFO_V30();
            DeviceInfoV40.struDeviceV30.sSerialNumber = new byte[CHCNetSDK.SERIALNO_LEN];

            String MyDeviceIP = Class_References.LoginIP;
            String address_user = Class_References.LoginUser;
            String address_pw = Class_References.LoginPW;
            String port = Class_References.LoginPort;

            struLogInfo.sDeviceAddress = MyDeviceIP;
            struLogInfo.sUserName = address_user;
            struLogInfo.sPassword = address_pw;

            // A port that fails to parse leaves wPort at 0.
            UInt16.TryParse(port, out struLogInfo.wPort);

            // A non-negative ID is a session, which Connect_deploy needs before it can arm the
            // alarm channel.
            Class_References.m_UserID = CHCNetSDK.NET_DVR_Login_V40(ref struLogInfo, ref DeviceInfoV40);
            if (Class_References.m_UserID >= 0)
            {
                Console.WriteLine("Log in OK");
                Connect_deploy();
            }
            else
            {
                uint iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                if (iLastErr == CHCNetSDK.NET_DVR_PASSWORD_ERROR)
                {
                    // Remaining tries and remaining lock time are shown only when the device
                    // reports lock support with bySupportLock equal to 1.
                    if (1 == DeviceInfoV40.bySupportLock)
                    {
                        string st_Retry = string.Format("Left {0} try opportunity", DeviceInfoV40.byRetryLoginTime);
                        MessageBox.Show(st_Retry);
                    }
                }
                else if (iLastErr == CHCNetSDK.NET_DVR_USER_LOCKED)
                {
                    if (1 == DeviceInfoV40.bySupportLock)
                    {
                        string st_LockTime = string.Format("user is locked, the remaining lock time is {0}", DeviceInfoV40.dwSurplusLockTime);
                        MessageBox.Show(st_LockTime);
                    }
                }
                else
                {
                    Console.WriteLine("No Connection");
                }
            }
        }

        // This deploys the connection to the Reader and waiting for trigger events
        private void Connect_deploy()
        {
            //register
            if (Class_References.m_UserID < 0)
            {
                MessageBox.Show("Please Login First!");
                return;
            }

            CHCNetSDK.NET_DVR_SETUPALARM_PARAM struAlarmParam = new CHCNetSDK.NET_DVR_SETUPALARM_PARAM();
            // dwSize must be the marshalled size of the structure. Level, info type and deploy
            // type are each set to 1.
            struAlarmParam.dwSize = (uint)Marshal.SizeOf(struAlarmParam);
            struAlarmParam.byLevel = 1;
            struAlarmParam.byAlarmInfoType = 1;
            struAlarmParam.byDeployType = 1;
            if (CHCNetSDK.NET_DVR_SetupAlarmChan_V41(Class_References.m_UserID, ref struAlarmParam) < 0)
            {
                MessageBox.Show("NET_DVR_SetupAlarmChan_V41 fail error: " + CHCNetSDK.NET_DVR_GetLastError().ToString(), "Setup alarm chan failed");
                return;
            }

            // Activity_Type starts as "Login", which ProcessCommAlarmACS does not forward; only
            // pass events switch it to "Reader".
            Class_References.Activity_DateTime = DateTime.Now.ToString();
            Class_References.Activity_Type = "Login";
            m_falarmData = new CHCNetSDK.MSGCallBack(MsgCallback);
            //Set alarm callback function
            if (CHCNetSDK.NET_DVR_SetDVRMessageCallBack_V50(0, m_falarmData, System.IntPtr.Zero))
            {
                //Message listening callback function to this machine
                Class_References.Message_Activity = "Activity log set for IP: " + Class_References.LoginIP;
                Show_Activity();
            }
            else
            {
                MessageBox.Show("NET_DVR_SetDVRMessageCallBack_V50 fail", "operation fail", MessageBoxButton.OK);
                return;
            }
        }

        //Info to return from the Access Control Reader
        private void MsgCallback(int lCommand, ref CHCNetSDK.NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser)
        {
            // Only access-control alarms are processed. The reader is looked up from the event's
            // device IP first, so Activity_ReaderXref is set before ProcessCommAlarmACS builds the
            // message; an IP missing from the reader table throws in that lookup.
            switch (lCommand)
            {
                case CHCNetSDK.COMM_ALARM_ACS: //Access Control Alarm Information
                    //Find reader
                    Class_References.eventIP = pAlarmer.sDeviceIP;
                    Class_References.Activity_ReaderXref = Get_Act_ReaderXref(Class_References.eventIP);
                    ProcessCommAlarmACS(ref pAlarmer, pAlarmInfo, dwBufLen, pUser);
                    break;
                default:
                    break;
            }
        }

        //This read the Access Control Reader Return Info
        private void ProcessCommAlarmACS(ref CHCNetSDK.NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser)
        {
            // Copies the native alarm structure from the pointer the SDK passes.
            CHCNetSDK.NET_DVR_ACS_ALARM_INFO struAcsAlarmInfo = (CHCNetSDK.NET_DVR_ACS_ALARM_INFO)Marshal.PtrToStructure(pAlarmInfo, typeof(CHCNetSDK.NET_DVR_ACS_ALARM_INFO));

            CHCNetSDK.NET_DVR_LOG_V30 struAlarm = new CHCNetSDK.NET_DVR_LOG_V30();
            struAlarm.dwMajorType = struAcsAlarmInfo.dwMajor;
            struAlarm.dwMinorType = struAcsAlarmInfo.dwMinor;
            char[] MajorStr = new char[256];
            // TypeMap fills MajorStr with the minor event name for the major type; the padding
            // nulls are trimmed, so outputMessage holds just the name, such as
            // MINOR_FACE_VERIFY_PASS.
            if (struAlarm.dwMajorType == CHCNetSDK.MAJOR_ALARM)
            {
                TypeMap.AlarmMinorTypeMap(struAlarm, MajorStr);
            }
            else if (struAlarm.dwMajorType == CHCNetSDK.MAJOR_OPERATION)
            {
                TypeMap.OperationMinorTypeMap(struAlarm, MajorStr);
            }
            else if (struAlarm.dwMajorType == CHCNetSDK.MAJOR_EXCEPTION)
            {
                TypeMap.ExceptionMinorTypeMap(struAlarm, MajorStr);
            }
            else if (struAlarm.dwMajorType == CHCNetSDK.MAJOR_EVENT)
            {
                TypeMap.EventMinorTypeMap(struAlarm, MajorStr);
            }
            string strMajor = new string(MajorStr).TrimEnd('\0');

            string outputMessage = strMajor;

            string strName = System.Text.Encoding.UTF8.GetString(struAcsAlarmInfo.sNetUser).TrimEnd('\0');
            // strName is cut at the first zero byte, dropping anything after it as well as the
            // trailing nulls.
            for (int i = 0; i < struAcsAlarmInfo.sNetUser.Length; i++)
            {
                if (struAcsAlarmInfo.sNetUser[i] == 0)
                {
                    strName = strName.Substring(0, i);
                    break;
                }
            }

            //Set class for send activity data
            if (outputMessage == "MINOR_FACE_VERIFY_PASS")
            {
                Class_References.Activity_Type = "Reader";
                // The timestamp is year, zero-padded month, unpadded day and zero-padded hour,
                // minute and second.
                Class_References.Activity_DateTime = string.Format("{1,4}-{2:D2}-{3} {4:D2}:{5:D2}:{6:D2}",
                                                            strMajor,
                                                            struAcsAlarmInfo.struTime.dwYear, struAcsAlarmInfo.struTime.dwMonth, struAcsAlarmInfo.struTime.dwDay,
                                                            struAcsAlarmInfo.struTime.dwHour, struAcsAlarmInfo.struTime.dwMinute, struAcsAlarmInfo.struTime.dwSecond,
                                                            struAcsAlarmInfo.struRemoteHostAddr.sIpV4, strName);

                outputMessage = string.Format("{0} time:{1,4}-{2:D2}-{3} {4:D2}:{5:D2}:{6:D2} IP:"+Class_References.eventIP, strMajor,
                                                            struAcsAlarmInfo.struTime.dwYear, struAcsAlarmInfo.struTime.dwMonth, struAcsAlarmInfo.struTime.dwDay,
                                                            struAcsAlarmInfo.struTime.dwHour, struAcsAlarmInfo.struTime.dwMinute, struAcsAlarmInfo.struTime.dwSecond,
                                                            struAcsAlarmInfo.struRemoteHostAddr.sIpV4, strName);
                // Card number and employee number are taken only when the event carries nonzero
                // values; otherwise the fields keep what they held.
                if (struAcsAlarmInfo.struAcsEventInfo.byCardNo[0] != 0)
                {

                    Class_References.Activity_UserNo = System.Text.Encoding.UTF8.GetString(struAcsAlarmInfo.struAcsEventInfo.byCardNo).TrimEnd('\0');
                }
                if (struAcsAlarmInfo.struAcsEventInfo.dwEmployeeNo != 0)
                {
                    Class_References.Activity_UserXref = struAcsAlarmInfo.struAcsEventInfo.dwEmployeeNo.ToString();
                }
            }
            // For a face pass, outputMessage was already replaced by the formatted line, so this
            // test fails and the else branch appends any alarm input and output numbers.
            if (outputMessage == "MINOR_LEGAL_CARD_PASS")
            {
                Console.WriteLine("Card IP - " + pAlarmer.sDeviceIP);
                Class_References.Activity_Type = "Reader";
                Class_References.Activity_UserNo = System.Text.Encoding.UTF8.GetString(struAcsAlarmInfo.struAcsEventInfo.byCardNo).TrimEnd('\0');
                Class_References.Activity_UserXref = struAcsAlarmInfo.struAcsEventInfo.dwEmployeeNo.ToString();
            }
            else
            {
                if (struAcsAlarmInfo.struAcsEventInfo.dwAlarmInNo != 0)
                {
                    outputMessage = outputMessage + "  " + "Alarm Input Number:" + struAcsAlarmInfo.struAcsEventInfo.dwAlarmInNo.ToString();
                }
                if (struAcsAlarmInfo.struAcsEventInfo.dwAlarmOutNo != 0)
                {
                    outputMessage = outputMessage + "  " + "Alarm Output Number:" + struAcsAlarmInfo.struAcsEventInfo.dwAlarmOutNo.ToString();
                }
            }

            //Picture read
            if (struAcsAlarmInfo.dwPicDataLen != 0)
            {
                // A picture arriving with the event is saved as a .bmp named after the event and a
                // random number seeded from the clock; the target folder must exist or FileStream
                // throws.
                System.Random ran = new System.Random((int)DateTime.Now.Ticks);
                path = string.Format("C:/Picture/ACS_LocalTime{0}_{1}.bmp", strMajor, ran.Next());

                using (FileStream fs = new FileStream(path, FileMode.Create))
                {
                    int iLen = (int)struAcsAlarmInfo.dwPicDataLen;
                    byte[] by_Pic = new byte[iLen];
                    Marshal.Copy(struAcsAlarmInfo.pPicData, by_Pic, 0, iLen);
                    fs.Write(by_Pic, 0, iLen);
                    fs.Close();
                }
                outputMessage = outputMessage + "  " + "SavePath:" + path;
            }

            // Only events marked "Reader" are forwarded and logged; SendTo_SW3ExtLink clears the
            // type after transmitting.
            if (Class_References.Activity_Type == "Reader")
            {
                Class_References.Message_Activity = "ReaderXref:"+ Class_References.Activity_ReaderXref+" - UserXref:" + Class_References.Activity_UserXref;
                SendTo_SW3ExtLink();
                Show_Activity();
            }
        }

        //Find Activity_ReaderXref
        public string Get_Act_ReaderXref(string RD_Ipaddress)
        {
            // DataTable.Select filters on the quoted IP, and the READER value of the first match
            // is returned.
            string serarchCmd = "IP_ADDR = '" + RD_Ipaddress + "'";
            DataRow[] dr = TBL_SW3fpDB.Select(serarchCmd);
            Console.WriteLine(dr[0]["READER"].ToString());
            return dr[0]["READER"].ToString();
        }

         // Transmit info to Softwin3
        public void SendTo_SW3ExtLink()
        {
            // The Invoke runs synchronously, so the activity fields are cleared before the SDK
            // callback returns.
            Console.WriteLine("ReaderXref:" + Class_References.Activity_ReaderXref + " - UserXref:" + Class_References.Activity_UserXref);
            Dispatcher.Invoke(() =>
            {
                if (Class_References.Activity_Type == "Reader")
                {
                    string response = string.Empty;

                    try
                    {
                        // Transmit Reader Info
                        string event_info = "T3000[T1 N" + Class_References.Activity_ReaderXref + " S22 X" + Class_References.Activity_UserXref + " V0]";
                        // The message has the shape "T3000[T1 N<reader> S22 X<user> V0]", so
                        // reader 5 and user 42 give "T3000[T1 N5 S22 X42 V0]".
                        response = external_Link.TransmitMessage(event_info);

                        //clear
                        Class_References.Activity_Type = "";
                        // Cleared after each transmission so the next event starts empty; if
                        // TransmitMessage throws, the values stay.
                        Class_References.Activity_ReaderXref = "";
                        Class_References.Activity_UserXref = "";

                    }
                    catch (Exception)
                    {
                    }
                    if (!String.IsNullOrEmpty(response))
                    {
                        Console.WriteLine(string.Format("Response: {0}", response));
                        Class_References.Activity_Type = "";
                    }
                }
            }, DispatcherPriority.Background);
        }

        // ADD EXTRA Reader Connection
        private void Menu_AddConnection_Click(object sender, RoutedEventArgs e)
        {
            // Opens the dialog with its key panel shown; results reach this window through
            // Evn_Update_lbl_values, not through the dialog's return value.
            MyDialog MyDialog = new MyDialog();
            MyDialog.stk_Key.Visibility = Visibility.Visible;

            if (MyDialog.ShowDialog() == true)
            {
            }

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The link is set up first so reader events can be forwarded as soon as they arrive,
            // then the reader table is loaded, then each reader is logged in.
            ConnectTo_SW3ExLink();
            Load_SW3FPDB_Access();
            Get_LoginReaders();

        }

        private string DecodeSite_Current(string sitekey)
        {

            // Hex text becomes characters, those are Base64-decoded, each byte is XORed with 235,
            // and the bytes are read as UTF-8 decimal text. Parsing to int and back normalizes the
            // result, so "007" becomes "7", and non-numeric text throws FormatException.
            byte[] data = Convert.FromBase64String(HEX2ASCII(sitekey));

            for (int i = 0; i < data.Length; i++)
            {
                data[i] = (byte)(data[i] ^ 235);
            }

            int siteref = Convert.ToInt32(Encoding.UTF8.GetString(data));

            return siteref.ToString();
        }

        private string DecodeConnections_Current(string siteCon)
        {

            // Same steps as DecodeSite_Current, with each byte XORed with 236.
            byte[] data = Convert.FromBase64String(HEX2ASCII(siteCon));



            for (int i = 0; i < data.Length; i++)
            {

                data[i] = (byte)(data[i] ^ 236);
            }

            int Connections = Convert.ToInt32(Encoding.UTF8.GetString(data));

            return Connections.ToString();
        }

        private string DecodeSite_Connections(string sitekey)
        {

            // Same steps and key as DecodeConnections_Current.
            byte[] data = Convert.FromBase64String(HEX2ASCII(sitekey));

            for (int i = 0; i < data.Length; i++)
            {
                data[i] = (byte)(data[i] ^ 236);
            }

            int siteref = Convert.ToInt32(Encoding.UTF8.GetString(data));

            return siteref.ToString();
        }

        public static string HEX2ASCII(string hex)
        {

            string res = string.Empty;

            try
            {

                // Each pair of hex digits becomes one character, so "4D54" gives "MT". An odd
                // trailing digit or a non-hex pair throws inside the loop, which is caught and
                // returns the characters decoded so far: "414" gives "A".
                for (int a = 0; a < hex.Length; a += 2)
                {
                    string Sub = hex.Substring(a, 2);
                    int Value = Convert.ToInt32(Sub, 16);

                    char converted = (char)Value;

                    res += converted.ToString();
                }
            }
            catch
            {

            }

            return res;

        }

        private void Menu_Config_Click(object sender, RoutedEventArgs e)
        {
            // ExecuteCommand waits for the tool to exit, so this window is blocked until it
            // closes; a failure to start it is shown in a message box.
            Reg_Save.SetValue("Install_Config", "Config");
            try
            {
                ExecuteCommand(@"C:\softwin3\exe\HIKvision\SW3_HK_DBFix\ValroZa.exe");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Menu_AddFaceReader_Click(object sender, RoutedEventArgs e)
        {
            // The window opens non-modal, so this window stays usable.
            Window_AddFaceReader MyDialog = new Window_AddFaceReader();
            MyDialog.Show();
        }

        private void mnu_File_GotFocus(object sender, RoutedEventArgs e)
        {
            // Opening the File menu cancels auto-hide.
            TM_trig_AutoClose.Stop();
        }

        public static void ExecuteCommand(string command)
        {
            //Start the process and wait until it exits.

            int exitCode;
            ProcessStartInfo processInfo = new ProcessStartInfo(command);

            // Blocks the calling thread until the process exits; the exit code is read before the
            // process handle is released.
            Process process = Process.Start(processInfo);

            process.WaitForExit();

            exitCode = process.ExitCode;

            process.Close();
        }

        private void Menu_Exit_Click(object sender, RoutedEventArgs e)
        {
            // Same real exit as the tray's Exit item.
            Class_References.Close_Program = true;
            this.SendtoAllClient();
            this.Close();
        }

        void Remove_OldUpdates()
        {
            // Deletes the files Download_Version leaves in the application folder, plus
            // ObdaVel.001.
            string ApplicationDir = AppDomain.CurrentDomain.BaseDirectory;
            if (File.Exists(ApplicationDir + "\\Update_Program.exe"))
            {
                File.Delete(ApplicationDir + "\\Update_Program.exe");            
            }
            if (File.Exists(ApplicationDir + "\\ObdaVel.zip"))
            {
                File.Delete(ApplicationDir + "\\ObdaVel.zip");
            }
            if (File.Exists(ApplicationDir + "\\ObdaVel.001"))
            {
                File.Delete(ApplicationDir + "\\ObdaVel.001");
            }
            if (File.Exists(ApplicationDir + "\\info.txt"))
            {
                File.Delete(ApplicationDir + "\\info.txt");
            }
        }

        private void MenuItem_CheckUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Runs the same check as at startup; the dialog appears whether or not a newer version
            // exists, as long as the version text can be fetched and parsed.
            Check_Version();
        }

    }
}
