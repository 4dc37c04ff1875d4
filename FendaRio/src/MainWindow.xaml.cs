/*
 * Main window of the client. At construction it loads registry settings into Class_References,
 * hooks the events of the other windows and classes, and shows the start-up screen, or exits at
 * once if another process of the same name is running. When the start-up screen raises
 * Evn_StartLoading, Start_Loading connects to the server, runs a fixed request sequence, starts
 * the listeners and opens the main page. From then on, Server_Message dispatches each server
 * message by its prefix into shared fields and events. Exit_Program is the shutdown path shared by
 * the tray, the menu, window close and the server-closed case.
 */
using System;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ClientConnect;
using Microsoft.Win32;

namespace FendaRio
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// These static events are raised directly by this window, so each must have a subscriber
        /// before its trigger fires.
        /// </summary>
        public static event EventHandler Evn_StartDone;
        public static event EventHandler Evn_AlreadyRunning;
        public static event EventHandler Evn_ServerError;
        public static event EventHandler Evn_ConnectionsFull;
        public static event EventHandler evn_Update_TBL_SW3cardDB;
        public static event EventHandler evn_Update_UserInfo;
        public static event EventHandler Evn_SerialNumbers_Access;
        public static event EventHandler Evn_SerialNumbers_SQL;
        public static event EventHandler Evn_BioReaders_Access;
        public static event EventHandler Evn_BioReaders_SQL;
        public static event EventHandler Evn_SystemData_Access;
        public static event EventHandler Evn_SystemData_SQL;
        public static event EventHandler Evn_Activity;
        public static event EventHandler Evn_UpdatePage1_Data;

        /// <summary>
        /// Runs Class_SW3Listner.MainListner as a background thread, so it does not keep the
        /// process alive after shutdown.
        /// </summary>
        public static Thread t_StartSW3Listner;

        /// <summary>
        /// CreateSubKey opens the key and creates it if it is missing, so on a first run the reads
        /// in Load_Registry get null values instead of failing.
        /// </summary>
        RegistryKey Reg_Get = Registry.CurrentUser.CreateSubKey("Software\\SC_Modules\\SC_HIKFacial");
        System.Windows.Forms.NotifyIcon Systray = new System.Windows.Forms.NotifyIcon();
        Page1_Main page1;
        MenuItem triggerItem;

        public MainWindow()
        {
            InitializeComponent();
            // Settings are loaded before any handler, page or duplicate check can read them.
            Load_Registry();

            Class_Connect.Evn_ReturnServerMessage += Server_Message;
            Class_Connect.Evn_ReturnDatabase += () => Console.WriteLine("Card table received: " + Class_Connect.tbl_CARD_DATA.Rows.Count);
            startUpScreen.Evn_CloseProcess += Exit_Program;
            Page1_Main.Evn_Close_Program += Exit_Program;
            // Dispatcher.Invoke runs the change on the UI thread, whichever thread raises the
            // event.
            Page1_Main.Evn_Close_LoadingLabel += () => Dispatcher.Invoke(() => lbl_Loading.Visibility = Visibility.Collapsed);
            Class_SW3Listner.Evn_Check_ExtLink += () => Console.WriteLine("External Link check from Softwin3");
            // The header becomes the camera name from Tag plus the saved trigger, for example
            // "Gate - 5".
            MyDialogInput.Evn_SaveTriggerValue += () => triggerItem.Header = triggerItem.Tag + " - " + Class_References.SaveTrig_in_mnuHeader;
            MyDialogBrowser.Evn_LoadPicture += () => Window_VideoOverlay.DisplayImage(Class_References.Picture_NamePath);

            Process current = Process.GetCurrentProcess();
            // More than one process with this name means another copy is running. The start-up
            // screen is created but not shown, Evn_AlreadyRunning is raised, and this copy exits
            // before the tray icon or the loading handler is set up.
            if (Process.GetProcessesByName(current.ProcessName).Length > 1)
            {
                new startUpScreen();
                Evn_AlreadyRunning();
                Exit_Program();
                return;
            }
            // Loading begins only when the start-up screen raises Evn_StartLoading.
            startUpScreen.Evn_StartLoading += Start_Loading;
            SystemTray();
            new startUpScreen().Show();
        }

        /// <summary>
        /// Missing string values come back null and become empty through Convert.ToString, a
        /// missing VirtualReader becomes 0, and each flag is true only for the exact text "true",
        /// so "True" reads as false.
        /// </summary>
        private void Load_Registry()
        {
            Class_References.Host_Name = Convert.ToString(Reg_Get.GetValue("HostName"));
            Class_References.AutoStart = Convert.ToString(Reg_Get.GetValue("AutoStart")) == "true";
            Class_References.HideOnStartup = Convert.ToString(Reg_Get.GetValue("HideStartup")) == "true";
            Class_References.AutoSendImage = Convert.ToString(Reg_Get.GetValue("AutoSendImage")) == "true";
            Class_References.Use34BitCards = Convert.ToString(Reg_Get.GetValue("Use34BitCards")) == "true";
            Class_References.DB_Type = Convert.ToString(Reg_Get.GetValue("DBType"));
            Class_References.DB_SQLInstanceName = Convert.ToString(Reg_Get.GetValue("InstancePath"));
            Class_References.DB_Softwin3Path = Convert.ToString(Reg_Get.GetValue("Softwin3Path"));
            Class_References.Virtual_ReaderRef = Convert.ToInt32(Reg_Get.GetValue("VirtualReader"));
            Class_References.hik_port = Convert.ToString(Reg_Get.GetValue("hik_port"));
            Class_References.DevicePW = Convert.ToString(Reg_Get.GetValue("Device"));
            Class_References.ListenToSW3Exlink_IP = Convert.ToString(Reg_Get.GetValue("SW3_ExtListen_IP"));
            Class_References.ListenToSW3Exlink_Port = Convert.ToString(Reg_Get.GetValue("SW3_ExtListen_Port"));
            Class_References.SendToSW3Exlink_IP = Convert.ToString(Reg_Get.GetValue("SW3_ExtSend_IP"));
            Class_References.SendToSW3Exlink_Port = Convert.ToString(Reg_Get.GetValue("SW3_ExtSend_Port"));
            Class_References.DisplayUsers = Convert.ToString(Reg_Get.GetValue("DisplayUsers"));
            Class_References.SearchField = Convert.ToString(Reg_Get.GetValue("SearchField"));
            // Takes the first IPv4 address of this host for the T113 report; if there is none,
            // FirstOrDefault gives null and the field becomes empty.
            IPAddress localIP = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            Class_References.Users_Update_SendLocalIP = Convert.ToString(localIP);
        }

        // The licensed reader count, kept by the server base64-encoded in FACE.KEY_COUNT
        private void Load_maxBio()
        {
            // Both databases run the same query; DB_Type "SQL" chooses SQL Server and anything
            // else chooses the Access file under DB_Softwin3Path.
            string query = "SELECT KEY_COUNT FROM FACE WHERE REF = '1'";
            object keyCount;
            try
            {
                if (Class_References.DB_Type == "SQL")
                {
                    using (SqlConnection connection = new SqlConnection("Server=" + Class_References.DB_SQLInstanceName + ";Database=DB_SOLNOVAN_DATA;Uid=SOLNOVAN;Pwd=<password>;Connect Timeout=10;User Instance=false;"))
                    {
                        connection.Open();
                        keyCount = new SqlCommand(query, connection).ExecuteScalar();
                    }
                }
                else
                {
                    using (OleDbConnection connection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Class_References.DB_Softwin3Path + "\\database\\Report.mdb;Persist Security Info=False"))
                    {
                        connection.Open();
                        keyCount = new OleDbCommand(query, connection).ExecuteScalar();
                    }
                }
                // The scalar is read as base64 text, decoded as UTF-8 and parsed as an integer. A
                // null result becomes "", which decodes to "" and fails to parse, so it throws
                // like bad base64 and is caught below, leaving maxBio unchanged.
                Class_References.maxBio = Convert.ToInt32(Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(keyCount))));
            }
            catch (Exception ex)
            {
                Console.WriteLine("Reader count not read: " + ex.Message);
            }
        }

        /// <summary>
        /// Each request is awaited before the next, in a fixed order: T000, T108, T101, T103 and
        /// only then the client listener. A failed connection raises Evn_ServerError and a "_R000"
        /// reply to T000 raises Evn_ConnectionsFull; either one ends loading before the main page
        /// exists.
        /// </summary>
        private async void Start_Loading()
        {
            Class_Connect.OpenConnection(Class_References.Host_IP);
            if (!Class_Connect.bool_ServerConnected)
            {
                Evn_ServerError();
                return;
            }

            await Class_Connect.Client_Send_GetReply("T000");
            if (Class_Connect.returnMessage == "_R000")
            {
                Evn_ConnectionsFull();
                return;
            }

            await Class_Connect.Client_Send_GetReply("T108");
            // The site reference is everything after the first '|' of the T108 reply, so "R108|42"
            // gives "42"; with no '|', IndexOf gives -1 and the whole reply is kept.
            Class_References.SiteRef = Class_Connect.returnMessage.Substring(Class_Connect.returnMessage.IndexOf('|') + 1);
            await Class_Connect.Client_Send_GetReply("T101");
            await Class_Connect.Client_Send_GetReply("T103");
            // Started only after the handshake replies have been read from returnMessage.
            Class_Connect.StartClientlistner();

            // Both external links are optional: an empty port in the registry skips that link.
            if (!string.IsNullOrEmpty(Class_References.ListenToSW3Exlink_Port))
            {
                t_StartSW3Listner = new Thread(Class_SW3Listner.MainListner);
                t_StartSW3Listner.IsBackground = true;
                t_StartSW3Listner.Start();
            }
            if (!string.IsNullOrEmpty(Class_References.SendToSW3Exlink_Port))
            {
                Class_SW3Listner.ConnectTo_SW3ExLink();
            }

            // The licence count is read before the main page is created.
            Load_maxBio();
            page1 = new Page1_Main();
            MainFrame.Content = page1;
            Evn_StartDone();
            // With HideOnStartup set, the window stays hidden and is reached from the tray icon.
            if (!Class_References.HideOnStartup)
            {
                Show_Window();
            }
        }

        // Replies to this client's requests and the server's pushes on 3710
        private void Server_Message()
        {
            // Every branch reads the shared returnMessage and dispatch is by prefix; a message
            // with no known prefix is ignored.
            string message = Class_Connect.returnMessage;
            if (message.StartsWith("T112|"))
            {
                // T112 fields by position: 1 ID, 2 name, 3 first name, 4 AG, 5 stat, 6 card number
                // and 7 photo quality, with the photo after the eighth '|'.
                string[] info = message.Split('|');
                Class_References.User_Xref = info[1];
                Class_References.Update_Name = info[2];
                Class_References.Update_FirstName = info[3];
                Class_References.Update_AG = info[4];
                Class_References.Update_stat = info[5];
                Class_References.Update_CardNum = info[6];
                Class_References.Update_PhotoQuality = info[7];
                // The photo is saved under a fixed folder as the ID plus ".jpg", so ID 1234 gives
                // 1234.jpg.
                Class_References.Update_PhotoPath = "C:\\Softwin3\\photo\\" + info[1] + ".jpg";

                // The image is binary, so its start is found in the raw receive buffer rather than
                // in the string. Each pass moves just past the next '|', so after eight passes
                // over "T112|a|b|c|d|e|f|g|<jpg>", photoStart points at the first image byte.
                int photoStart = 0;
                for (int i = 0; i < 8; i++)
                {
                    photoStart = Array.IndexOf(Class_Connect.data_ServerListner, (byte)'|', photoStart) + 1;
                }
                byte[] photo = new byte[message.Length - photoStart];
                Buffer.BlockCopy(Class_Connect.data_ServerListner, photoStart, photo, 0, photo.Length);
                File.WriteAllBytes(Class_References.Update_PhotoPath, photo);
                evn_Update_UserInfo();
            }
            else if (message.StartsWith("R11U|"))
            {
                // R11U uses a different order, with 4 card number, 5 photo path taken as sent, 6
                // AG and 7 stat; no photo bytes are read.
                string[] info = message.Split('|');
                Class_References.User_Xref = info[1];
                Class_References.Update_Name = info[2];
                Class_References.Update_FirstName = info[3];
                Class_References.Update_CardNum = info[4];
                Class_References.Update_PhotoPath = info[5];
                Class_References.Update_AG = info[6];
                Class_References.Update_stat = info[7];
                evn_Update_TBL_SW3cardDB();
            }
            else if (message.StartsWith("T1200-"))
            {
                Class_References.Users_incomming_Data = message;
                Class_SW3Listner.Split_T1200_Data();
            }
            else if (message.StartsWith("T00X"))
            {
                // The flag is cleared first so that Exit_Program does not send T10X to a server
                // that has already closed.
                Class_Connect.bool_ServerConnected = false;
                MessageBox.Show("The MisaVel server has closed", "Server", MessageBoxButton.OK, MessageBoxImage.Information);
                Exit_Program();
            }
        }

        /// <summary>
        /// Dispatcher.Invoke lets callers on any thread use this method. While connected it sends
        /// T10X and clears the flag, so a repeated call skips T10X; it then stops the external
        /// link, removes the tray icon and shuts the application down.
        /// </summary>
        private void Exit_Program()
        {
            Dispatcher.Invoke(() =>
            {
                if (Class_Connect.bool_ServerConnected)
                {
                    Class_Connect.Client_Send_GetReply("T10X");
                    Class_Connect.bool_ServerConnected = false;
                }
                Class_SW3Listner.stopConnection();
                // Removes the icon from the notification area before the process ends.
                Systray.Dispose();
                Application.Current.Shutdown();
            });
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Exit_Program();
        }

        /// <summary>
        /// Brings the window back from hidden or minimised, restores its taskbar entry and gives it
        /// focus.
        /// </summary>
        private void Show_Window()
        {
            Show();
            ShowInTaskbar = true;
            WindowState = WindowState.Normal;
            Activate();
        }

        /// <summary>
        /// Called only from the constructor, after the duplicate check, so the tray icon exists
        /// only in the copy that keeps running.
        /// </summary>
        void SystemTray()
        {
            System.Windows.Forms.ContextMenuStrip menu = new System.Windows.Forms.ContextMenuStrip();
            System.Windows.Forms.ToolStripMenuItem exit = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.ToolStripMenuItem show = new System.Windows.Forms.ToolStripMenuItem();

            exit.Text = "Exit";
            exit.Image = Properties.Resources.Close_png;
            exit.Click += (object sender, EventArgs args) => Exit_Program();

            show.Text = "Show";
            show.Image = Properties.Resources.Show_png;
            show.Click += (object sender, EventArgs args) => Show_Window();

            menu.Items.Add(show);
            menu.Items.Add(exit);

            Systray.Icon = Properties.Resources.HIKvision;
            Systray.ContextMenuStrip = menu;
            Systray.Text = "FendaRio face readers";
            Systray.Visible = true;
            Systray.DoubleClick += (object sender, EventArgs args) => Show_Window();
        }

        /// <summary>
        /// Shows the stored page again and raises the three reload events for the configured
        /// database; as in Load_maxBio, only "SQL" selects the SQL set.
        /// </summary>
        private void mnu_Main_Click(object sender, RoutedEventArgs e)
        {
            MainFrame.Content = page1;
            if (Class_References.DB_Type == "SQL")
            {
                Evn_SerialNumbers_SQL();
                Evn_BioReaders_SQL();
                Evn_SystemData_SQL();
            }
            else
            {
                Evn_SerialNumbers_Access();
                Evn_BioReaders_Access();
                Evn_SystemData_Access();
            }
        }

        private void mnu_Config_Click(object sender, RoutedEventArgs e)
        {
            // A new Page2_Config is created on each click, unlike page1, which is reused.
            MainFrame.Content = new Page2_Config();
        }

        private void mnu_Reload_Click(object sender, RoutedEventArgs e)
        {
            Evn_UpdatePage1_Data();
        }

        private void mnu_Activity_Click(object sender, RoutedEventArgs e)
        {
            Evn_Activity();
        }

        private void mnu_Exit_Click(object sender, RoutedEventArgs e)
        {
            Exit_Program();
        }

        private void mnu_Login_Click(object sender, RoutedEventArgs e)
        {
            new Login().ShowDialog();
        }

        private void mnu_Picture_Click(object sender, RoutedEventArgs e)
        {
            new MyDialogBrowser().ShowDialog();
        }

        private void mnu_Help_Click(object sender, RoutedEventArgs e)
        {
            new Window_Help().Show();
        }

        // One item for each camera reader: its name and the Softwin3 trigger saved under its IP
        private void mnu_Triggers_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // SubmenuOpened bubbles up from nested items, so only the event from mnu_Triggers
            // itself rebuilds the list; with no cameras, the previous items stay.
            if (e.OriginalSource != mnu_Triggers || Class_References.cam_list.Count == 0)
            {
                return;
            }
            mnu_Triggers.Items.Clear();
            foreach (string camera in Class_References.cam_list)
            {
                // The trigger is read from the registry value named by the camera IP; an unset
                // value concatenates as empty, giving a header such as "Gate - ".
                string[] nameIP = camera.Split('|');
                MenuItem item = new MenuItem { Tag = nameIP[0], Header = nameIP[0] + " - " + Reg_Get.GetValue(nameIP[1]) };
                // The lambda captures this pass's item and nameIP, so each click acts on its own
                // camera; triggerItem keeps the item so the saved-trigger handler can relabel it.
                item.Click += (s, args) =>
                {
                    triggerItem = item;
                    Class_References.SW3IPNo_Trigger = nameIP[1];
                    // SW3IPNo_Trigger is set before the modal dialog opens, and ShowDialog blocks
                    // until the dialog closes.
                    new MyDialogInput().ShowDialog();
                };
                mnu_Triggers.Items.Add(item);
            }
        }
    }
}
