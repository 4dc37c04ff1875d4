/*
 * Drives the main WPF page of a face-reader manager. It loads card holders, registered serial keys
 * and the list of readers from either Jet OLE DB (.mdb) files or SQL Server, depending on
 * Class_References.DB_Type, and binds them to the user combo box and the reader grid. For the
 * selected reader it works out the reader's area, then the area groups and multi-groups for that
 * area. From these it builds the list of users authorized there. It logs in through the device SDK
 * and checks the device serial against its stored key before enabling the add and delete buttons.
 * Most state passes through static Class_References fields that are set just before each device
 * call, so call order matters; results are logged by setting Act_DT and Act_Description and then
 * calling Show_Activity.
 */
#pragma warning disable CS8618
#pragma warning disable CS8601
using FendaRio.Classes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ClientConnect;
using MisaVel;
using Newtonsoft.Json.Linq;
using Label = System.Windows.Controls.Label;
using Grid = System.Windows.Controls.Grid;
using Image = System.Windows.Controls.Image;
using TextBox = System.Windows.Controls.TextBox;
namespace FendaRio
{
    public partial class Page1_Main : Page
    {
        /// <summary>
        /// Walks every window the application has open and compares titles exactly, using
        /// case-sensitive ordinal string equality. Trigger_DisplayCam uses it to bring an existing
        /// "name - IP" video window to the front instead of opening a second one for the same
        /// reader.
        /// </summary>
        public bool IsChildWindowRunning(string title)
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window.Title == title)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Each data set has its own SQL and OLE DB connection, adapter and command builder. Only
        /// the pair that matches DB_Type is used. The connections are reused: a loader overwrites
        /// ConnectionString and opens it again, which the providers only allow while the connection
        /// is closed.
        /// </summary>
        private SqlConnection ConnectionSQL_SW3cardDB = new SqlConnection();
        private SqlDataAdapter AdapterSQL_SW3cardDB = new SqlDataAdapter();
        private SqlCommandBuilder BuilderSQL_SW3cardDB = new SqlCommandBuilder();
        private OleDbConnection OLEConnection_SW3cardDB = new OleDbConnection();
        private OleDbDataAdapter Adapter_SW3cardDB = new OleDbDataAdapter();
        private OleDbCommandBuilder Builder_SW3cardDB = new OleDbCommandBuilder();

        private OleDbConnection OLEConnection_SW3ValidUsers = new OleDbConnection();
        private OleDbDataAdapter Adapter_SW3ValidUsers = new OleDbDataAdapter();
        private OleDbCommandBuilder Builder_SW3ValidUsers = new OleDbCommandBuilder();

        private OleDbConnection OLEConnection_AllDBUsers = new OleDbConnection();
        private OleDbDataAdapter Adapter_AllDBUsers = new OleDbDataAdapter();
        private OleDbCommandBuilder Builder_AllDBUsers = new OleDbCommandBuilder();

        /// <summary>
        /// Active users with a photo, rebuilt by UpdateUsersTable. Users_ToUpload takes its schema
        /// for TBL_LoadUsers from this table.
        /// </summary>
        private DataTable TBL_SW3ValidUsers = new DataTable();
        private SqlConnection ConnectionSQL_tempcardDB = new SqlConnection();
        private SqlDataAdapter AdapterSQL_tempcardDB = new SqlDataAdapter();
        private OleDbConnection OLEConnection_tempcardDB = new OleDbConnection();
        private OleDbDataAdapter Adapter_tempcardDB = new OleDbDataAdapter();
        /// <summary>
        /// Scratch result for single-REFERENCE lookups in CardRef_Data. It is cleared before every
        /// query so that Rows.Count reflects only the current lookup.
        /// </summary>
        private DataTable TBL_tempcardDB = new DataTable();


        private SqlConnection ConnectionSQL_SW3fpDB = new SqlConnection();
        private SqlDataAdapter AdapterSQL_SW3fpDB = new SqlDataAdapter();
        private OleDbConnection OLEConnection_SW3fpDB = new OleDbConnection();
        private OleDbDataAdapter Adapter_SW3fpDB = new OleDbDataAdapter();
        /// <summary>
        /// Reader rows from FP_READER. Many methods treat a row index here as the same index in
        /// DataGrid_Readers and in Class_References.CurReaderRef. That only holds for the first
        /// min(maxBio, row count) rows, because only those are put in the grid.
        /// </summary>
        private DataTable TBL_SW3fpDB = new DataTable();

        /// <summary>
        /// Filled by Get_SerialNo: it is copied into unmanaged memory, passed to
        /// NET_DVR_GetDVRConfig, and read back from the device's reply.
        /// </summary>
        public NetSDK.NET_DVR_DEVICECFG_V40 m_struDeviceCfg;
        private SqlConnection ConnectionSQL_SW3ReaderZone = new SqlConnection();
        private SqlDataAdapter AdapterSQL_SW3ReaderZone = new SqlDataAdapter();
        private OleDbConnection OLEConnection_SW3ReaderZone = new OleDbConnection();
        private OleDbDataAdapter Adapter_SW3ReaderZone = new OleDbDataAdapter();
        /// <summary>
        /// READER_STATUS rows for Class_References.SW3_Reader. The AERA_TO of the first row becomes
        /// Class_References.SW3_AreaTo.
        /// </summary>
        private DataTable TBL_SW3ReaderZone = new DataTable();

        private SqlConnection ConnectionSQL_SW3AreaGR = new SqlConnection();
        private SqlDataAdapter AdapterSQL_SW3AreaGR = new SqlDataAdapter();
        private OleDbConnection OLEConnection_SW3AreaGR = new OleDbConnection();
        private OleDbDataAdapter Adapter_SW3AreaGR = new OleDbDataAdapter();
        /// <summary>
        /// Area-group rows for SW3_AreaTo. Column 1 (AREA_GR) is compared with each user's AREA_GRP
        /// to decide access at the current reader.
        /// </summary>
        private DataTable TBL_SW3AreaGR = new DataTable();

        private SqlConnection ConnectionSQL_SW3MultiGRP = new SqlConnection();
        private SqlDataAdapter AdapterSQL_SW3MultiGRP = new SqlDataAdapter();
        private OleDbConnection OLEConnection_SW3MultiGRP = new OleDbConnection();
        private OleDbDataAdapter Adapter_SW3MultiGRP = new OleDbDataAdapter();
        /// <summary>
        /// The whole MULTI_GROUP table. Get_MultiGRP_Access and LoadMultiGRP_SQL filter it into
        /// TBL_MultiGRPUsers.
        /// </summary>
        private DataTable TBL_SW3MultiGRP = new DataTable();

        private SqlConnection ConnectionSQL_SerialNo = new SqlConnection();
        private SqlDataAdapter AdapterSQL_SerialNo = new SqlDataAdapter();
        private SqlCommandBuilder BuilderSQL_SerialNo = new SqlCommandBuilder();
        private OleDbConnection OLEConnection_SerialNo = new OleDbConnection();
        private OleDbDataAdapter Adapter_SerialNo = new OleDbDataAdapter();
        private OleDbCommandBuilder Builder_SerialNo = new OleDbCommandBuilder();
        /// <summary>
        /// Registered serial and key pairs. Check_SerialNo searches SN_SN for the device serial,
        /// and its SQL path writes new rows back through AdapterSQL_SerialNo.
        /// </summary>
        private DataTable TBL_SerialNo = new DataTable();

        private OleDbConnection OLEConnection_SW3Bio = new OleDbConnection();
        private OleDbConnection OLEConnection_CARD = new OleDbConnection();
        /// <summary>
        /// Users allowed at the current reader. Its schema depends on the last method that rebuilt
        /// it: Users_ToUpload clones the seven columns of TBL_SW3ValidUsers, while
        /// Load_SW3cardDB_Access clones TBL_SW3cardDB, which also has PHOTO and PH_CELL.
        /// </summary>
        private DataTable TBL_LoadUsers = new DataTable();
        private DataTable TBL_AllDBUsers = new DataTable();
        /// <summary>
        /// MULTI_GROUP rows that belong to an area group of the current reader. Only the CARD_REF
        /// column is searched, so duplicate rows do no harm.
        /// </summary>
        DataTable TBL_MultiGRPUsers = new DataTable();
        DataTable TBL_UserFilter = new DataTable();

        /// <summary>
        /// Number shown in the removal messages and sent by Delete_User. Callers must set it before
        /// every delete.
        /// </summary>
        private string NoToDelete;
        private int ReaderNo;
        private DataView view;
        private IntPtr Handle;
        private bool SN_in_list;
        private bool SN_match;
        private int countBio;
        private int maxBio;
        private bool AutoAdd = false;
        /// <summary>
        /// Shared counter. UploadtAlltoFace counts it down as users go out, and
        /// Trigger_CleanFacialReader reuses it as a row index while searching readers.
        /// </summary>
        private int count = 0;
        private string sn_raw;
        private string site_raw;
        private string Add_raw;
        /// <summary>
        /// Start and stop toggle for the bulk upload. The background loop in UploadtAlltoFace
        /// checks it after each user, so clearing it stops the loop once the current user has been
        /// sent.
        /// </summary>
        private bool UploadAll = false;
        /// <summary>
        /// While true, DataGrid_Readers_SelectionChanged ignores selection changes. This lets
        /// ScrollReaders_toDeleteUser step the grid selection without each step starting
        /// Get_Reader_Info.
        /// </summary>
        private bool User_DelFromAll = false;

        /// <summary>
        /// Static events that the hosting window listens to. Page_Loaded raises
        /// Evn_Close_LoadingLabel, and Load_Serial_Access raises Evn_Close_Program when the serial
        /// table cannot be read.
        /// </summary>
        public static event EventHandler Evn_Close_LoadingLabel;
        public static event EventHandler Evn_Close_Program;
        /// <summary>
        /// SDK remote-configuration session handles. A value of -1 means no session is open.
        /// Delete_User stops an open session before starting a new one and puts the handle back to
        /// -1 afterwards.
        /// </summary>
        public int m_lGetCardCfgHandle = -1;
        public int m_lSetCardCfgHandle = -1;
        public int m_lDelCardCfgHandle = -1;
        public int m_lDelAllCfgHandle = -1;
        public int m_lDelFingerPrintCfHandle = -1;
        private int m_UserID = 0;
        private bool userAloud = false;
        bool filterActive = false;
        /// <summary>
        /// Result of the last CheckPing. Callers await CheckPing, read this flag, and reset it to
        /// false once they have acted on it.
        /// </summary>
        bool Ping_Answer = false;
        /// <summary>
        /// All card holders with REFERENCE &gt; 0. The field is static, so every instance and every
        /// subscriber to the update events edits the same table, and its DefaultView is what the
        /// user combo box usually shows.
        /// </summary>
        public static DataTable TBL_SW3cardDB = new DataTable();

        string ApplicationDir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Per-user registry key, opened or created at construction. It stores DisplayUsers and
        /// SearchField, and one value per reader IP that Trigger_DisplayCam reads.
        /// </summary>
        Microsoft.Win32.RegistryKey Reg_Save = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\SC_Modules\SC_HIKFacial");
        /// <summary>
        /// A System.Timers.Timer, so Elapsed runs on a thread-pool thread, not on the UI
        /// dispatcher.
        /// </summary>
        System.Timers.Timer TM_TimeUpdate = new System.Timers.Timer();
        /// <summary>
        /// Subscribes to static events from the listener and the other windows, starts the device
        /// SDK, loads the tables for the chosen database type, and then starts the reader-status
        /// timer. Static events keep a reference to this page, so the handlers stay wired as long
        /// as the publishers live.
        /// </summary>
        public Page1_Main()
        {

            // Must run first: the event handlers and Load methods below access named controls that
            // only exist after the XAML is built.
            InitializeComponent();
            Class_SW3Listner.evn_SendUserToAll += SendUserToAllReaders;
            Class_SW3Listner.evn_DelUserFromAllReaders += Trigger_DeleteUserFromAllreaders;
            Class_SW3Listner.evn_DownloadAllUsersToReader += Trigger_DownloadAllUsers;
            Class_SW3Listner.evn_CleanFacialReader += Trigger_CleanFacialReader;
            Class_SW3Listner.Evn_Cam_Trigger += Trigger_DisplayCam;
            Class_SW3Listner.Evn_Cam_Snapshot += Trigger_CaptureImage;
            Class_SW3Listner.evn_Update_TBL_SW3cardDB += Update_SW3cardDB;
            MainWindow.evn_Update_TBL_SW3cardDB += updateLocalTables;
            Window_User.Evn_UpdateUser += updateLocalTables;
            MainWindow.evn_Update_UserInfo += updateLocalAndLoadedTables;
            MainWindow.Evn_SerialNumbers_Access += Load_Serial_Access;
            MainWindow.Evn_SerialNumbers_SQL += Load_Serial_SQL;
            MainWindow.Evn_BioReaders_Access += Load_SW3FPDB_Access;
            MainWindow.Evn_BioReaders_SQL += Load_SW3FPDB_SQL;
            MainWindow.Evn_SystemData_Access += Load_SW3cardDB_Access;
            MainWindow.Evn_SystemData_SQL += Load_SW3cardDB_SQL;
            MyDialog.Evn_NewSNadded_Access += Load_SW3cardDB_Access;
            MyDialog.Evn_BioReaders_SQL += Load_SW3FPDB_SQL;
            MainWindow.Evn_Activity += Show_ActivityOnly;
            MainWindow.Evn_UpdatePage1_Data += update_Data_Evn;
            Window_VideoOverlay.Evn_DisplayImg += displayImg;
            Window_Video.Evn_CursorNormal += CursorNormal;


            Window_User.Evn_StartSending += SendUserToAllReaders;
            Window_User.Evn_RemoveUser += RemoveUser_FromAllTigger;


            // NET_DVR_Init has to come before any other SDK call. SDK logging then goes to
            // ./SdkLog/, a path resolved against the process working directory.
            CHCNetSDK.NET_DVR_Init();
            CHCNetSDK.NET_DVR_SetLogToFile(3, "./SdkLog/", true);

            this.Cursor = Cursors.Wait;


            // DB_Type is compared exactly, including case. Any other value falls through to the
            // error branch.
            if (Class_References.DB_Type == "Access")
            {

                // Order used for every reload: serial keys first, then readers, then card holders,
                // whose loader also binds the user combo box and its text boxes.
                Load_Serial_Access();
                Load_SW3FPDB_Access();
                Load_SW3cardDB_Access();

                this.Cursor = Cursors.Arrow;
            }
            else if (Class_References.DB_Type == "SQL")
            {
                Load_Serial_SQL();
                Load_SW3FPDB_SQL();
                Load_SW3cardDB_SQL();

                this.Cursor = Cursors.Arrow;

            }
            else
            {
                this.Cursor = Cursors.Arrow;
                MessageBox.Show("Database type not selected", "Database error", MessageBoxButton.OK, MessageBoxImage.Hand);
                // Returning here skips starting the timer, so reader status is never pinged when
                // no database type is set.
                return;
            }


            // 10000 ms, so every reader is pinged every 10 seconds. AutoReset keeps the timer
            // repeating until it is stopped.
            TM_TimeUpdate.Interval = 10000; // enter the time in milliseconds
            TM_TimeUpdate.Elapsed += new ElapsedEventHandler(TM_TimeUpdate_Tick);
            TM_TimeUpdate.AutoReset = true;
            TM_TimeUpdate.Start();



        }



        /// <summary>
        /// Clears the reader selection, restores the display and search settings saved in the
        /// registry, and finally selects reader 0. Setting -1 first makes sure the later 0 is a
        /// real change, so SelectionChanged fires and Get_Reader_Info logs into the first reader.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            DataGrid_Readers.SelectedIndex = -1;
            
            cmb_SW3_UserName.SelectedIndex = 0;
            // Reader count as shown in the grid. This is the capped count, not the number of rows
            // in TBL_SW3fpDB.
            Class_References.TotalReaderInGrid = DataGrid_Readers.Items.Count;

            Evn_Close_LoadingLabel();
            this.Cursor = Cursors.Arrow;

            // Any DisplayUsers value other than "Authorized", including "All", checks the DBAll
            // box.
            if (Class_References.DisplayUsers == "Authorized")
            {
                chk_Authorized.IsChecked = true;
            }
            else
            {
                chk_DBAll.IsChecked = true;
            }

            // There is no case for FIRST_NAMES, so the label keeps its XAML text when that field
            // was saved.
            if (Class_References.SearchField == "REFERENCE")
            { 
                lbl_SearchField.Content = "Search Xref";
            }
            else if (Class_References.SearchField == "NAME")
            {
                lbl_SearchField.Content = "Search Name";
            }
            else if (Class_References.SearchField == "CARD_NUM")
            {
                lbl_SearchField.Content = "Search Card No";
            }

            DataGrid_Readers.SelectedIndex = 0;

        }

        /// <summary>
        /// A new background STA thread is started on every tick, whether or not the previous round
        /// of pings has finished.
        /// </summary>
        private void TM_TimeUpdate_Tick(object sender, EventArgs e)
        {
            Console.WriteLine("xxx - ");
            var IP_Thread = new Thread(StartPingAllReaders);
            IP_Thread.SetApartmentState(ApartmentState.STA);
            IP_Thread.IsBackground = true;
            IP_Thread.Start();
        }

        /// <summary>
        /// Pings each reader in table order and writes "On-Line" or "Off-Line" into the matching
        /// grid item. Each grid item is a one-element List of MyDataObject, as built by the
        /// Load_SW3FPDB methods. The method is async void on a raw thread, so after the first await
        /// it continues on the thread pool and reaches the UI only through Dispatcher.Invoke.
        /// Exceptions are swallowed. When the table holds more readers than the grid shows,
        /// indexing past the grid throws and the outer catch ends the round.
        /// </summary>
        private async void StartPingAllReaders()
        {
            Console.WriteLine("Count - " + TBL_SW3fpDB.Rows.Count.ToString());
            int countrows = 0;

            try
            {

                foreach (DataRow readerrow in TBL_SW3fpDB.Rows)
                {
                    // Reads the row by the running index rather than by readerrow, so countrows
                    // has to be advanced once per iteration (below).
                    string IP = TBL_SW3fpDB.Rows[countrows]["IP_ADDR"].ToString();
                    bool isAvailable = await Class_PingHelper.IsIpAvailableAsync(IP);
                    if (isAvailable)
                    {
                        try
                        {
                            int index = countrows;
                            int rowCount = this.Dispatcher.Invoke(() => DataGrid_Readers.Items.Count);
                            var ListviewRow = this.Dispatcher.Invoke(() => DataGrid_Readers.Items[index]);
                            var list = ListviewRow as List<MyDataObject>;
                            // STATUS is changed on the shared object. The display only changes
                            // after the grid Refresh further down.
                            list[0].STATUS = "On-Line";


                        }
                        catch
                        {
                            try
                            {
                                int index = countrows;
                                int rowCount = this.Dispatcher.Invoke(() => DataGrid_Readers.Items.Count);
                                var ListviewRow = this.Dispatcher.Invoke(() => DataGrid_Readers.Items[index - 1]);
                                var list = ListviewRow as List<MyDataObject>;
                                list[0].STATUS = "Off-Line";
                            }
                            catch
                            {

                            }
                        }
                    }
                    else
                    {
                        int index = countrows;
                        int rowCount = this.Dispatcher.Invoke(() => DataGrid_Readers.Items.Count);
                        var ListviewRow = this.Dispatcher.Invoke(() => DataGrid_Readers.Items[index]);
                        var list = ListviewRow as List<MyDataObject>;
                        list[0].STATUS = "Off-Line";
                    }
                    // Keeps countrows equal to the position of readerrow, so table row i always
                    // maps to grid item i.
                    countrows += 1;

                        try
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                // Refresh makes the grid read every row again so the new STATUS
                                // text appears. It runs at Background priority, behind pending
                                // input and rendering.
                                DataGrid_Readers.Items.Refresh();
                            }, DispatcherPriority.Background);
                        }
                        catch
                    {
                        }
         
                }   
            }
            catch
            {

            }

        }

        /// <summary>
        /// Only the serial-number SQL connection is closed here. Load_Serial_SQL leaves it open
        /// after filling, because it was opened explicitly before Fill.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            ConnectionSQL_SerialNo.Close();
        }

        /// <summary>
        /// Pings Class_References.CurrentIP and stores the answer in Ping_Answer. On failure it
        /// also marks the login invalid and logs "No communication". Callers must set CurrentIP
        /// first and await this method before reading the flag.
        /// </summary>
        private async Task CheckPing()
        {
            bool isAvailable = await Class_PingHelper.IsIpAvailableAsync(Class_References.CurrentIP);
            if (isAvailable)
            {
                Ping_Answer = true;
            }
            else
            {
                Ping_Answer = false;
                Class_References.Act_DT = DateTime.Now.ToString();
                Class_References.Act_Description = "No communication with reader " + txt_ReaderName.Text;
                Class_References.valid_Login = false;
                Show_Activity();
            }
        }

		/// <summary>
		/// Opens MyDialog modally with the key-entry panel showing and the message panel hidden.
		/// </summary>
		private void Test_Dialog()
        {
            MyDialog d1 = new MyDialog();
            d1.stk_Key.Visibility = Visibility.Visible;
            d1.stk_message.Visibility = Visibility.Hidden;
            if (d1.ShowDialog() == true)
            {

            }
        }
        /// <summary>
        /// Gates the add and delete buttons on the device serial. If the serial is in TBL_SerialNo,
        /// its stored key is checked with matchSerialkey. If not, the user is asked for a key in a
        /// modal dialog; a matching key is saved as a new SERIALNUMBER row (through the SQL
        /// adapter, or by a direct Access insert plus a server message), and the serial and reader
        /// tables are reloaded. Every outcome sets valid_Login and logs an activity line.
        /// </summary>
        private void Check_SerialNo()
        {
            SN_in_list = false;
            SN_match = false;
            // There is no break, so if a serial appears more than once, SN_Key ends up holding the
            // key of the last matching row.
            foreach (DataRow row in TBL_SerialNo.Rows)
            {
                if (row["SN_SN"].ToString() == Class_References.SerialNo)
                {
                    Class_References.SN_Key = row["SN_KEY"].ToString();
                    SN_in_list = true;
                }
            }

            if (SN_in_list == true)
            {
                // matchSerialkey reads Class_References.SN_Key and SerialNo, which were just set
                // by the loop above and by Get_SerialNo.
                if (matchSerialkey() == true)
                {
                    btn_UploadAll.Visibility = Visibility.Visible;
                    btn_NewUser.Visibility = Visibility.Visible;
                    btn_DelUser.Visibility = Visibility.Visible;

          

					Class_References.Act_DT = DateTime.Now.ToString();
                    Class_References.Act_Description = "Successfully connected to " + txt_ReaderName.Text;
                    Class_References.valid_Login = true;

                    Show_Activity();
                }
                else
                {
                    Class_References.dialog_Message = "Registered key for serial number is incorrect. Please rectify key in Softwin3";
                    MyDialog d1 = new MyDialog();
                    d1.stk_Key.Visibility = Visibility.Hidden;
                    d1.stk_message.Visibility = Visibility.Visible;
                    // Show is non-modal: the buttons below are hidden at once, without waiting for
                    // the message to be closed.
                    d1.Show();

                    btn_UploadAll.Visibility = Visibility.Hidden;
                    btn_NewUser.Visibility = Visibility.Hidden;
                    btn_DelUser.Visibility = Visibility.Hidden;

                    Class_References.Act_DT = DateTime.Now.ToString();
                    Class_References.Act_Description = "Incorrect key registered for " + txt_ReaderName.Text;
                    Class_References.valid_Login = false;
                    Show_Activity();
                }
            }
            else
            {
                Console.WriteLine("Gaan nou serial add");
                Class_References.dialog_Message = "Enter provided key for serial no: " + Class_References.SerialNo;
                MyDialog d1 = new MyDialog();
                d1.stk_Key.Visibility = Visibility.Visible;
                d1.stk_message.Visibility = Visibility.Hidden;
                // Continues only when the dialog closes with DialogResult true. Any other close
                // leaves the buttons hidden and logs the serial as not registered.
                if (d1.ShowDialog() == true)
                {
                    if (matchSerialkey() == true)
                    {
                        int ref1 = 0;
                        if (TBL_SerialNo.Rows.Count > 0)
                        {
                            // The next REFERENCE is the last row's REFERENCE plus one, in table
                            // order. For example, rows 1, 2, 5 give 6, and an empty table gives 1.
                            ref1 = Convert.ToInt32(TBL_SerialNo.Rows[TBL_SerialNo.Rows.Count - 1]["REFERENCE"]);
                        }
                        // Values are positional, so they rely on SELECT * returning REFERENCE,
                        // SN_KEY, SN_SN, SN_TYPE in that order. The _toServer copies are what
                        // Get_Reader_Info later sends in its T10U message.
                        TBL_SerialNo.Rows.Add(ref1 + 1, Class_References.SN_Key, Class_References.SerialNo, 4);
                        Class_References.SN_Key_toServer = Class_References.SN_Key;
                        Class_References.SerialNo_toServer = Class_References.SerialNo;

                        if (Class_References.DB_Type == "SQL")
                        {
                            // Inserts the added row using the InsertCommand that
                            // BuilderSQL_SerialNo generated in Load_Serial_SQL, so that loader
                            // must have succeeded earlier in the session.
                            AdapterSQL_SerialNo.Update(TBL_SerialNo);


                        }
                        else  // Add SN to Access
                        {
                            // The Access branch does not use the adapter. It inserts directly, and
                            // the reload further down replaces the in-memory row that is still in
                            // the Added state.
                            int Add_Ref = ref1 + 1;
                            Class_References.Add_SNRef = Add_Ref.ToString();

                            Console.WriteLine("Trigger only new serial number added");
                            string ApplicationDir = AppDomain.CurrentDomain.BaseDirectory;

                            string fullSW3Face_Path = ApplicationDir + "\\database\\access.mdb";
                            // Writes to access.mdb under the application directory, not under
                            // DB_Softwin3Path, where Load_Serial_Access reads from.
                            OleDbConnection OLEConnection_SW3Face = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + fullSW3Face_Path + ";" + "Persist Security Info=False");

                            OLEConnection_SW3Face.Open();
                            // OLE DB uses positional ? markers. The parameter names below are
                            // ignored, so the order of the AddWithValue calls must match the
                            // column list.
                            string CommandText = "INSERT INTO SERIALNUMBER (REFERENCE,SN_KEY, SN_SN, SN_TYPE) VALUES(?,?,?,?)";
                            using (OleDbCommand cmd = new OleDbCommand(CommandText, OLEConnection_SW3Face))
                            {
                                cmd.Parameters.AddWithValue("@REFERENCE", Add_Ref.ToString());
                                cmd.Parameters.AddWithValue("@SN_KEY", Class_References.SN_Key ?? "");
                                cmd.Parameters.AddWithValue("@SN_SN", Class_References.SerialNo ?? "");
                                cmd.Parameters.AddWithValue("@SN_TYPE", "4");
                                cmd.ExecuteNonQuery();
                            }
                            OLEConnection_SW3Face.Close();
                            // Sends the new serial and key to the server, using Add_SNRef, which
                            // was set just above.
                            Sendtoserver();
                        }

                        btn_UploadAll.Visibility = Visibility.Visible;
                        btn_NewUser.Visibility = Visibility.Visible;
                        btn_DelUser.Visibility = Visibility.Visible;

                        Class_References.Act_DT = DateTime.Now.ToString();
                        Class_References.Act_Description = "Successfully register and connect " + txt_ReaderName.Text;
                        Class_References.valid_Login = true;

                        Show_Activity();
                        // Reloading gives TBL_SerialNo the stored row and rebuilds the reader grid
                        // after registration.
                        if (Class_References.DB_Type == "Access")
                        {
                            Load_Serial_Access();
                            Load_SW3FPDB_Access();
                        }
                        else
                        {
                            Load_Serial_SQL();
                            Load_SW3FPDB_SQL();
                        }


                    }
                    else
                    {
                        Class_References.dialog_Message = "Provided serial number is incorrect.";
                        d1 = new MyDialog();
                        d1.stk_Key.Visibility = Visibility.Hidden;
                        d1.stk_message.Visibility = Visibility.Visible;
                        d1.Show();

                        btn_UploadAll.Visibility = Visibility.Hidden;
                        btn_NewUser.Visibility = Visibility.Hidden;
                        btn_DelUser.Visibility = Visibility.Hidden;

                        Class_References.Act_DT = DateTime.Now.ToString();
                        Class_References.Act_Description = "Incorrect key provided for " + txt_ReaderName.Text;
                        Class_References.valid_Login = false;
                        Show_Activity();
                    }
                }
                else
                {
                    btn_UploadAll.Visibility = Visibility.Hidden;
                    btn_NewUser.Visibility = Visibility.Hidden;
                    btn_DelUser.Visibility = Visibility.Hidden;

                    Class_References.Act_DT = DateTime.Now.ToString();
                    Class_References.Act_Description = txt_ReaderName.Text + " serial number not registered";
                    Class_References.valid_Login = false;
                    Show_Activity();
                }
            }
        }


        /// <summary>
        /// Sends a pipe-separated "T100" message: local IP, key, serial, maxBio, site and the new
        /// serial REFERENCE, in that order. The returned task is not awaited, so this method
        /// returns before any reply arrives.
        /// </summary>
        public void Sendtoserver()
        {
            ClientConnect.Class_Connect.Client_Send_GetReply("T100|" 
                + Class_References.Users_Update_SendLocalIP + "|" 
                + Class_References.SN_Key + "|" 
                + Class_References.SerialNo + "|" 
                + Class_References.maxBio.ToString() + "|" 
                + Class_References.SiteRef + "|" 
                + Class_References.Add_SNRef);
        }

        /// <summary>
        /// Inserts the current serial and key into SERIALNUMBER in the fixed-path access.mdb. Nulls
        /// are sent as empty strings, and SN_TYPE is always "4", as in Check_SerialNo.
        /// </summary>
        private void Save_FaceSN_C()
        {
            string SW3_PhotoPath = "c:\\softwin3\\database\\access.mdb";
            OleDbConnection OLEConnection_SW3Working = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + SW3_PhotoPath + ";" + "Persist Security Info=False");

            OLEConnection_SW3Working.Open();
            string CommandText = "INSERT INTO SERIALNUMBER (REFERENCE,SN_KEY, SN_SN, SN_TYPE) VALUES(?,?,?,?)";
            using (OleDbCommand cmd = new OleDbCommand(CommandText, OLEConnection_SW3Working))
            {
                cmd.Parameters.AddWithValue("@REFERENCE", Class_References.Add_SNRef ?? "");
                cmd.Parameters.AddWithValue("@SN_KEY", Class_References.SN_Key ?? "");
                cmd.Parameters.AddWithValue("@SN_SN", Class_References.SerialNo ?? "");
                cmd.Parameters.AddWithValue("@SN_TYPE", "4");
                cmd.ExecuteNonQuery();
            }
            OLEConnection_SW3Working.Close();
        }

        /// <summary>
        /// Stores maxBio as Base64 of its UTF-8 decimal text in FACE.KEY_COUNT of the row whose REF
        /// is '1'. For example, maxBio 4 gives "4", byte 0x34, and stores "NA==".
        /// </summary>
        private void Save_FaceReaderCount()
        {
            DataTable TBL_FaceC = new DataTable();
            string SW3_PhotoPath = "c:\\Softwin3\\database\\Report.mdb";
            OleDbConnection OLEConnection_SW3Working = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + SW3_PhotoPath + ";" + "Persist Security Info=False");

            OLEConnection_SW3Working.Open();
            string readercount = Class_References.maxBio.ToString();
            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(readercount);
            string base64 = Convert.ToBase64String(plainTextBytes);

            string query = "UPDATE FACE SET [KEY_COUNT] = ? WHERE REF = '1'";
            using (System.Data.OleDb.OleDbCommand cmd = new System.Data.OleDb.OleDbCommand(query, OLEConnection_SW3Working))
            {
                cmd.Parameters.AddWithValue("@KEY_COUNT", base64);
                cmd.ExecuteNonQuery();
            }




            OLEConnection_SW3Working.Close();
        }

        /// <summary>
        /// Copies each card holder's CARD_NUM into New_No of CardRef_Data in Ref_Data.mdb in the
        /// application directory. It inserts a row when the REFERENCE is missing and updates it
        /// otherwise. This costs one SELECT and one write per card holder over a single open
        /// connection.
        /// </summary>
        public void Load_tempCardDB_Access()
        {
			string ApplicationDir = AppDomain.CurrentDomain.BaseDirectory;
			OLEConnection_tempcardDB.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + ApplicationDir + "Ref_Data.mdb;Persist Security Info=False";
			OLEConnection_tempcardDB.Open();
			TBL_tempcardDB.Clear();

            foreach (DataRow dr in TBL_SW3cardDB.Rows)
			{

				TBL_tempcardDB.Clear();
				// A new adapter per row, because the REFERENCE parameter changes every time. The
				// adapter is kept only so its UpdateCommand slot can hold the update below.
				Adapter_tempcardDB = new OleDbDataAdapter("SELECT * FROM CardRef_Data WHERE REFERENCE = ?", OLEConnection_tempcardDB);
                Adapter_tempcardDB.SelectCommand.Parameters.AddWithValue("@REFERENCE", dr["REFERENCE"]);
                Adapter_tempcardDB.Fill(TBL_tempcardDB);
				// No row for this REFERENCE yet, so insert one. Only REFERENCE and New_No are set,
				// and Old_No is left to Update_tempCardDB_Access.
				if (TBL_tempcardDB.Rows.Count < 1)
				{
                    using (OleDbCommand cmd = new OleDbCommand("INSERT INTO CardRef_Data ([REFERENCE],[New_No]) VALUES (?,?)", OLEConnection_tempcardDB))
                    {
                        cmd.Parameters.AddWithValue("@REFERENCE", dr["REFERENCE"]);
                        cmd.Parameters.AddWithValue("@New_No", dr["CARD_NUM"]);
                        cmd.ExecuteNonQuery();
                    }
               
				}
				else // REFERENCE = Employ ID
				{

                    string query = "UPDATE [CardRef_Data] SET [New_No] = ? WHERE REFERENCE = ?";
					OleDbCommand cmd = new OleDbCommand(query, OLEConnection_tempcardDB);
					cmd.Parameters.AddWithValue("@New_No", dr["CARD_NUM"]);
					cmd.Parameters.AddWithValue("@REFERENCE", dr["REFERENCE"]);
					// The command is executed directly. Assigning it to the adapter does not make
					// the adapter apply it to TBL_tempcardDB.
					Adapter_tempcardDB.UpdateCommand = cmd;
					Adapter_tempcardDB.UpdateCommand.ExecuteNonQuery();

				}
			}
			OLEConnection_tempcardDB.Close();
		}

		/// <summary>
		/// Writes the card number in txt_CardNo into Old_No for the employee in txt_EmployID. If
		/// that REFERENCE has no row, the UPDATE changes nothing and no row is created.
		/// </summary>
		public void Update_tempCardDB_Access()
		{
			string ApplicationDir = AppDomain.CurrentDomain.BaseDirectory;
			OLEConnection_tempcardDB.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + ApplicationDir + "Ref_Data.mdb;Persist Security Info=False";
			OLEConnection_tempcardDB.Open();
			TBL_tempcardDB.Clear();
			   
			TBL_tempcardDB.Clear();
			Adapter_tempcardDB = new OleDbDataAdapter("SELECT * FROM CardRef_Data WHERE REFERENCE = ?", OLEConnection_tempcardDB);
			Adapter_tempcardDB.SelectCommand.Parameters.AddWithValue("@REFERENCE", txt_EmployID.Text);
			Adapter_tempcardDB.Fill(TBL_tempcardDB);
		

			string query = "UPDATE [CardRef_Data] SET [Old_No] = ? WHERE REFERENCE = ?";
			OleDbCommand cmd = new OleDbCommand(query, OLEConnection_tempcardDB);
			// Positional again: Old_No must be added before REFERENCE to match the ? order in the
			// query.
			cmd.Parameters.AddWithValue("Old_No", txt_CardNo.Text);
			cmd.Parameters.AddWithValue("REFERENCE", txt_EmployID.Text);
			Adapter_tempcardDB.UpdateCommand = cmd;
			Adapter_tempcardDB.UpdateCommand.ExecuteNonQuery();
			

			OLEConnection_tempcardDB.Close();
		}

        /// <summary>
        /// Binds the combo box and text boxes to the card-holder table already in memory, without
        /// querying the database. It also restores the split layout that Show_ActivityOnly
        /// collapses.
        /// </summary>
        private void Load_AllDBUsers_Access()
        {
            stack_activity.Height = 130;
            lv_list_data.Height = 113;
            dock_Data.Visibility = Visibility.Visible;
            try
            {
                Console.WriteLine("Wat is tblSW3cardDB count = " + TBL_SW3cardDB.Rows.Count.ToString());
                cmb_SW3_UserName.ItemsSource = null;
                view = TBL_SW3cardDB.DefaultView;
                // DefaultView is shared, so this sort and any RowFilter set by filter_users apply
                // to every binding that uses TBL_SW3cardDB.DefaultView.
                view.Sort = "REFERENCE ASC";
                cmb_SW3_UserName.ItemsSource = TBL_SW3cardDB.DefaultView;
                cmb_SW3_UserName.DisplayMemberPath = TBL_SW3cardDB.Columns["NAME"].ToString();
                cmb_SW3_UserName.SelectedValuePath = TBL_SW3cardDB.Columns["NAME"].ToString();
                // -1 starts with no user selected, so the bound text boxes are empty until someone
                // picks a user.
                cmb_SW3_UserName.SelectedIndex = -1;

                // Each text box follows a column of the selected DataRowView. TextBox.Text binds
                // two-way by default, so edits typed into these boxes are written back into the
                // selected row when focus leaves.
                Binding myBinding = new Binding("SelectedItem.NAME");
                myBinding.Source = cmb_SW3_UserName;
                txt_Name.SetBinding(TextBox.TextProperty, myBinding);

                Binding myBinding1 = new Binding("SelectedItem.FIRST_NAMES");
                myBinding1.Source = cmb_SW3_UserName;
                txt_FirstName.SetBinding(TextBox.TextProperty, myBinding1);

                Binding myBinding2 = new Binding("SelectedItem.REFERENCE");
                myBinding2.Source = cmb_SW3_UserName;
                txt_EmployID.SetBinding(TextBox.TextProperty, myBinding2);

                Binding myBinding3 = new Binding("SelectedItem.CARD_NUM");
                myBinding3.Source = cmb_SW3_UserName;
                txt_CardNo.SetBinding(TextBox.TextProperty, myBinding3);

                Binding myBinding4 = new Binding("SelectedItem.CM_PHOTO");
                myBinding4.Source = cmb_SW3_UserName;
                txt_PhotoPath.SetBinding(TextBox.TextProperty, myBinding4);

                Binding myBinding5 = new Binding("SelectedItem.AREA_GRP");
                myBinding5.Source = cmb_SW3_UserName;
                txt_Valid.SetBinding(TextBox.TextProperty, myBinding5);
            }
            catch
            {
                MessageBox.Show("Error connecting to database\nMake sure Softwin3 path is correct.",
                                   "Database Error",
                                   MessageBoxButton.OK,
                                   MessageBoxImage.Hand);
            }
            DataGrid_Readers.SelectedIndex = -1;
            this.Cursor = Cursors.Arrow;
        }

		/// <summary>
		/// SQL counterpart of Load_SW3cardDB_Access. It selects fewer columns (no TIME_GRP, PHOTO
		/// or PH_CELL), does not clone TBL_LoadUsers, and has no try/catch, so a connection failure
		/// is thrown to the caller.
		/// </summary>
		private void Load_SW3cardDB_SQL()
        {
            stack_activity.Height = 130;
            lv_list_data.Height = 113;
            dock_Data.Visibility = Visibility.Visible;
            // Connect Timeout=10 limits each connection attempt to 10 seconds. The same connection
            // string is built again in every SQL loader.
            string sConnectionString = "Server=" + Class_References.DB_SQLInstanceName + ";Database=DB_SOLNOVAN_DATA;Uid=SOLNOVAN;Pwd=<password>" + ";Connect Timeout=10" + ";User Instance=false" + ";";
            ConnectionSQL_SW3cardDB.ConnectionString = sConnectionString;
            ConnectionSQL_SW3cardDB.Open();
            TBL_SW3cardDB.Clear();
            AdapterSQL_SW3cardDB = new SqlDataAdapter("SELECT DISTINCT REFERENCE, NAME, FIRST_NAMES, CARD_NUM, STATUS, AREA_GRP, CM_PHOTO FROM CARD_DATA WHERE REFERENCE > 0", ConnectionSQL_SW3cardDB);
            BuilderSQL_SW3cardDB = new SqlCommandBuilder(AdapterSQL_SW3cardDB);
            AdapterSQL_SW3cardDB.Fill(TBL_SW3cardDB);


            view = TBL_SW3cardDB.DefaultView;
            view.Sort = "REFERENCE ASC";
            cmb_SW3_UserName.ItemsSource = TBL_SW3cardDB.DefaultView;
            cmb_SW3_UserName.DisplayMemberPath = TBL_SW3cardDB.Columns["NAME"].ToString();
            cmb_SW3_UserName.SelectedValuePath = TBL_SW3cardDB.Columns["NAME"].ToString();
            cmb_SW3_UserName.SelectedIndex = -1;

            Binding myBinding = new Binding("SelectedItem.NAME");
            myBinding.Source = cmb_SW3_UserName;
            txt_Name.SetBinding(TextBox.TextProperty, myBinding);

            Binding myBinding1 = new Binding("SelectedItem.FIRST_NAMES");
            myBinding1.Source = cmb_SW3_UserName;
            txt_FirstName.SetBinding(TextBox.TextProperty, myBinding1);

            Binding myBinding2 = new Binding("SelectedItem.REFERENCE");
            myBinding2.Source = cmb_SW3_UserName;
            txt_EmployID.SetBinding(TextBox.TextProperty, myBinding2);

            Binding myBinding3 = new Binding("SelectedItem.CARD_NUM");
            myBinding3.Source = cmb_SW3_UserName;
            txt_CardNo.SetBinding(TextBox.TextProperty, myBinding3);

            Binding myBinding4 = new Binding("SelectedItem.CM_PHOTO");
            myBinding4.Source = cmb_SW3_UserName;
            txt_PhotoPath.SetBinding(TextBox.TextProperty, myBinding4);

            Binding myBinding5 = new Binding("SelectedItem.AREA_GRP");
            myBinding5.Source = cmb_SW3_UserName;
            txt_Valid.SetBinding(TextBox.TextProperty, myBinding5);
            ConnectionSQL_SW3cardDB.Close();
        }
        /// <summary>
        /// Handles a user-changed event from the listener. Through the dispatcher it starts two
        /// background threads: one sends the change to the server and one updates the local row.
        /// The two threads run independently and in no fixed order.
        /// </summary>
        public void Update_SW3cardDB()
        {
            this.Dispatcher.Invoke(() =>
            {
                var IP_Thread = new Thread(TriggerSendtoServer);
                IP_Thread.IsBackground = true;
                IP_Thread.Start();
            }, System.Windows.Threading.DispatcherPriority.Background);

            this.Dispatcher.Invoke(() =>
            {
                var IP_Thread = new Thread(updateLocalTables);
                IP_Thread.IsBackground = true;
                IP_Thread.Start();
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Copies the Class_References.Update_* values into the TBL_SW3cardDB row whose REFERENCE
        /// equals User_Xref. Only the first match is changed, and nothing happens when there is no
        /// match. AREA_GRP and STATUS go through Convert.ToUInt32, which throws on empty or
        /// non-numeric text.
        /// </summary>
        private void updateLocalTables()
        {
            Console.WriteLine("Update local RAM now");
            // The filter quotes the value, and DataTable.Select converts the literal to the column
            // type. So for User_Xref "42" the filter REFERENCE = '42' matches the integer 42.
            DataRow[] row = TBL_SW3cardDB.Select("REFERENCE = '" + Class_References.User_Xref + "'");
            if (row.Length != 0)
            {
                int index = TBL_SW3cardDB.Rows.IndexOf(row[0]);
                Console.WriteLine(string.Format("Index of the row: {0}", index));
                TBL_SW3cardDB.Rows[index]["NAME"] = Class_References.Update_Name;
                TBL_SW3cardDB.Rows[index]["FIRST_NAMES"] = Class_References.Update_FirstName;
                TBL_SW3cardDB.Rows[index]["CARD_NUM"] = Class_References.Update_CardNum;
                TBL_SW3cardDB.Rows[index]["CM_PHOTO"] = Class_References.Update_PhotoPath;
                TBL_SW3cardDB.Rows[index]["AREA_GRP"] = Convert.ToUInt32(Class_References.Update_AG);
                TBL_SW3cardDB.Rows[index]["STATUS"] = Convert.ToUInt32(Class_References.Update_stat);
                TBL_SW3cardDB.Rows[index]["PH_CELL"] = Class_References.Update_Spare;
            }

            Console.WriteLine("Klaar Update local RAM");
        }

        /// <summary>
        /// Same update as updateLocalTables, plus PHOTO, and then the same change in TBL_LoadUsers,
        /// so the authorized list shows the edit without being rebuilt.
        /// </summary>
        private void updateLocalAndLoadedTables()
        {
            DataRow[] row = TBL_SW3cardDB.Select("REFERENCE = '" + Class_References.User_Xref + "'");
            if (row.Length != 0)
            {
                int index = TBL_SW3cardDB.Rows.IndexOf(row[0]);
                Console.WriteLine(string.Format("Index of the row: {0}", index));
                TBL_SW3cardDB.Rows[index]["NAME"] = Class_References.Update_Name;
                TBL_SW3cardDB.Rows[index]["FIRST_NAMES"] = Class_References.Update_FirstName;
                TBL_SW3cardDB.Rows[index]["CARD_NUM"] = Class_References.Update_CardNum;
                TBL_SW3cardDB.Rows[index]["CM_PHOTO"] = Class_References.Update_PhotoPath;
                TBL_SW3cardDB.Rows[index]["AREA_GRP"] = Convert.ToUInt32(Class_References.Update_AG);
                TBL_SW3cardDB.Rows[index]["STATUS"] = Convert.ToUInt32(Class_References.Update_stat);
                TBL_SW3cardDB.Rows[index]["PHOTO"] = Convert.ToUInt32(Class_References.Update_PhotoQuality);
                TBL_SW3cardDB.Rows[index]["PH_CELL"] = Class_References.Update_Spare;
            }

            DataRow[] row1 = TBL_LoadUsers.Select("REFERENCE = '" + Class_References.User_Xref + "'");
            if (row1.Length != 0)
            {
                int index = TBL_LoadUsers.Rows.IndexOf(row1[0]);
                Console.WriteLine(string.Format("Index of the row: {0}", index));
                foreach (DataColumn column in TBL_LoadUsers.Columns)
                {
                    Console.WriteLine(column.ColumnName);
                }
              

                TBL_LoadUsers.Rows[index]["NAME"] = Class_References.Update_Name;
                TBL_LoadUsers.Rows[index]["FIRST_NAMES"] = Class_References.Update_FirstName;
                TBL_LoadUsers.Rows[index]["CARD_NUM"] = Class_References.Update_CardNum;
                TBL_LoadUsers.Rows[index]["CM_PHOTO"] = Class_References.Update_PhotoPath;
				// Raw strings here: DataRow converts them to the column type, or throws if they
				// cannot be converted.
				TBL_LoadUsers.Rows[index]["AREA_GRP"] = Class_References.Update_AG;
				TBL_LoadUsers.Rows[index]["STATUS"] = Class_References.Update_stat;
                // TBL_LoadUsers has PHOTO and PH_CELL only when it was cloned from TBL_SW3cardDB.
                // After Users_ToUpload it has the seven ValidUsers columns, so both are skipped.
                if (TBL_LoadUsers.Columns.Contains("PHOTO"))
                {
                    TBL_LoadUsers.Rows[index]["PHOTO"] = Convert.ToUInt32(Class_References.Update_PhotoQuality);
                    TBL_LoadUsers.Rows[index]["PH_CELL"] = Class_References.Update_Spare;
                }
			}
        }

        /// <summary>
        /// Sends a pipe-separated "T11U" message: local IP, reference, name, first names, card
        /// number, photo path, area group and status, taken from the Update_* fields.
        /// </summary>
        private void TriggerSendtoServer()
        {
            ClientConnect.Class_Connect.Client_Send_GetReply("T11U|" + Class_References.Users_Update_SendLocalIP + "|" + Class_References.User_Xref + "|" + Class_References.Update_Name + "|" + Class_References.Update_FirstName + "|" + Class_References.Update_CardNum + "|" + Class_References.Update_PhotoPath + "|" + Class_References.Update_AG + "|" + Class_References.Update_stat);
        }

        /// <summary>
        /// Fills TBL_SerialNo from SQL Server and builds the command builder that Check_SerialNo
        /// needs to insert rows. Any failure returns silently with the table empty, and then
        /// Check_SerialNo treats every serial as unregistered.
        /// </summary>
        private void Load_Serial_SQL()
        {
            try
            {
                // Setting ConnectionString on an open SqlConnection throws, so a connection left
                // open by an earlier call is closed first.
                if (ConnectionSQL_SerialNo.State.ToString() == "Open")
                {
                    ConnectionSQL_SerialNo.Close();
                }

                string sConnectionString = "Server=" + Class_References.DB_SQLInstanceName + ";Database=DB_SOLNOVAN_DATA;Uid=SOLNOVAN;Pwd=<password>" + ";Connect Timeout=10" + ";User Instance=false" + ";";
                ConnectionSQL_SerialNo.ConnectionString = sConnectionString;
                ConnectionSQL_SerialNo.Open();
                TBL_SerialNo.Clear();
                AdapterSQL_SerialNo = new SqlDataAdapter("SELECT * FROM SERIALNUMBER", ConnectionSQL_SerialNo);
                BuilderSQL_SerialNo = new SqlCommandBuilder(AdapterSQL_SerialNo);
                AdapterSQL_SerialNo.Fill(TBL_SerialNo);
            }
            catch
            {
                return;
            }
        }
        /// <summary>
        /// Fills TBL_SW3fpDB with readers of TYPE 30 that have an IP and lists them in the grid.
        /// Errors are only written to the console, which leaves the grid as far as it had been
        /// built.
        /// </summary>
        private void Load_SW3FPDB_SQL()
        {
            try
            {
                // ------- Softwin3 Database 
                string sConnectionString = "Server=" + Class_References.DB_SQLInstanceName + ";Database=DB_SOLNOVAN_DATA;Uid=SOLNOVAN;Pwd=<password>" + ";Connect Timeout=10" + ";User Instance=false" + ";";
                ConnectionSQL_SW3fpDB.ConnectionString = sConnectionString;
                ConnectionSQL_SW3fpDB.Open();
                TBL_SW3fpDB.Clear();
                AdapterSQL_SW3fpDB = new SqlDataAdapter("SELECT * FROM FP_READER WHERE IP_ADDR IS NOT NULL AND TYPE = 30", ConnectionSQL_SW3fpDB);
                AdapterSQL_SW3fpDB.Fill(TBL_SW3fpDB);

                Binding myBinding = new Binding("SelectedItem.REFERENCE");
                myBinding.Source = TBL_SW3fpDB;
                txt_ReaderName.SetBinding(TextBox.TextProperty, myBinding);

                DataGrid_Readers.Items.Clear();
                Console.WriteLine("Wat is Max Bio - " + Class_References.maxBio.ToString());
                countBio = TBL_SW3fpDB.Rows.Count;
                int countmax = 0;
                // The grid shows min(maxBio, reader rows). For example, maxBio 4 with 6 readers
                // shows 4, and maxBio 10 with 6 readers shows 6. Extra rows stay in TBL_SW3fpDB
                // and are still visited by loops over the table.
                if (Class_References.maxBio < countBio)
                {
                    countmax = Class_References.maxBio;
                }
                else
                {
                    countmax = countBio;
                }
                // ----------------------------------------------

                for (int i = 0; i < countmax; i++)
                {
                    DataRow dr = TBL_SW3fpDB.Rows[i];

                    int Ref = Convert.ToInt32(dr["REFERENCE"]);
                    string Name = dr["NAME"].ToString();
                    string IP = dr["IP_ADDR"].ToString();
                    // This loader puts "OK" in the Connection property and leaves STATUS unset.
                    // The Access loader uses STATUS.
                    string jsonSub = "OK";

                    // Each grid item is a one-element list. StartPingAllReaders casts items back
                    // to this shape.
                    var dataFinal = new List<MyDataObject>();
                    dataFinal.Clear();
                    dataFinal.Add(new MyDataObject
                    {
                        REFERENCE = Ref,
                        NAME = Name,
                        IP_ADDR = IP,
                        Connection = jsonSub
                    });
                    DataGrid_Readers.Items.Add(dataFinal);
                }
                ConnectionSQL_SW3fpDB.Close();
            }
            catch
            {

                Console.WriteLine("Error loading bio reader table");
            }
        }



        /// <summary>
        /// Loads the area groups for SW3_AreaTo from area.mdb and then chains to
        /// Get_MultiGRP_Access. SW3_AreaTo must already be set by Get_ReaderToArea_Access. The
        /// value is built into the SQL as an integer.
        /// </summary>
        public void Get_AreaGR_Access()
        {
            string fullSW3Data_path = Class_References.DB_Softwin3Path + "\\database\\area.mdb";
            OLEConnection_SW3AreaGR.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + fullSW3Data_path + ";" + "Persist Security Info=False";
            OLEConnection_SW3AreaGR.Open();
            TBL_SW3AreaGR.Clear();
            Adapter_SW3AreaGR = new OleDbDataAdapter("SELECT DISTINCT REFERENCE, AREA_GR, AREA_ZN FROM AREA_ZONE_GROUP WHERE AREA_ZN = " + Class_References.SW3_AreaTo.ToString(), OLEConnection_SW3AreaGR);
            Adapter_SW3AreaGR.Fill(TBL_SW3AreaGR);
			OLEConnection_SW3AreaGR.Close();
			Get_MultiGRP_Access();
		}

        /// <summary>
        /// Loads MULTI_GROUP and keeps the rows whose column 1 equals column 1 (AREA_GR) of some
        /// row in TBL_SW3AreaGR. Because it reads TBL_SW3AreaGR, it must run after that table has
        /// been filled.
        /// </summary>
        public void Get_MultiGRP_Access()
        {
            string fullSW3Data_path = Class_References.DB_Softwin3Path + "\\database\\area.mdb";
            OLEConnection_SW3MultiGRP.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + fullSW3Data_path + ";" + "Persist Security Info=False";
            OLEConnection_SW3MultiGRP.Open();
            TBL_SW3MultiGRP.Clear();
            Adapter_SW3MultiGRP = new OleDbDataAdapter("SELECT * FROM MULTI_GROUP", OLEConnection_SW3MultiGRP);
            Adapter_SW3MultiGRP.Fill(TBL_SW3MultiGRP);
            OLEConnection_SW3MultiGRP.Close();
            // Clone copies only the schema. Clear then makes sure the table starts empty.
            TBL_MultiGRPUsers = TBL_SW3MultiGRP.Clone();
            TBL_MultiGRPUsers.Clear();

            foreach (DataRow dr in TBL_SW3AreaGR.Rows)
            {
                foreach (DataRow dr_MG in TBL_SW3MultiGRP.Rows)
                {
                    // The columns are matched by position, not by name. A DBNull in either column
                    // makes Convert.ToInt32 throw, which ends the method.
                    if (Convert.ToInt32(dr_MG[1]) == Convert.ToInt32(dr[1]))
                    {
                        TBL_MultiGRPUsers.Rows.Add(dr_MG.ItemArray);
                    }
                }
            }
        }

        /// <summary>
        /// SQL counterpart of Get_AreaGR_Access, with the same SW3_AreaTo precondition. It chains
        /// to LoadMultiGRP_SQL.
        /// </summary>
        private void load_AreaGR_SQL()
        {
            string sConnectionString = "Server=" + Class_References.DB_SQLInstanceName + ";Database=DB_SOLNOVAN_DATA;Uid=SOLNOVAN;Pwd=<password>" + ";Connect Timeout=10" + ";User Instance=false" + ";";
            ConnectionSQL_SW3AreaGR.ConnectionString = sConnectionString;
            ConnectionSQL_SW3AreaGR.Open();
            TBL_SW3AreaGR.Clear();
            AdapterSQL_SW3AreaGR = new SqlDataAdapter("SELECT DISTINCT REFERENCE, AREA_GR, AREA_ZN FROM AREA_ZONE_GROUP WHERE AREA_ZN = " + Class_References.SW3_AreaTo.ToString(), ConnectionSQL_SW3AreaGR);
            AdapterSQL_SW3AreaGR.Fill(TBL_SW3AreaGR);
            ConnectionSQL_SW3AreaGR.Close();
            LoadMultiGRP_SQL();
        }

        /// <summary>
        /// SQL counterpart of Get_MultiGRP_Access, using the same positional column-1 match against
        /// TBL_SW3AreaGR.
        /// </summary>
        private void LoadMultiGRP_SQL()
        {
            string sConnectionString = "Server=" + Class_References.DB_SQLInstanceName + ";Database=DB_SOLNOVAN_DATA;Uid=SOLNOVAN;Pwd=<password>" + ";Connect Timeout=10" + ";User Instance=false" + ";";
            ConnectionSQL_SW3MultiGRP.ConnectionString = sConnectionString;
            ConnectionSQL_SW3MultiGRP.Open();
            TBL_SW3MultiGRP.Clear();
            AdapterSQL_SW3MultiGRP = new SqlDataAdapter("SELECT * FROM MULTI_GROUP", ConnectionSQL_SW3MultiGRP);
            AdapterSQL_SW3MultiGRP.Fill(TBL_SW3MultiGRP);
            ConnectionSQL_SW3MultiGRP.Close();
            TBL_MultiGRPUsers = TBL_SW3MultiGRP.Clone();
            TBL_MultiGRPUsers.Clear();

            foreach (DataRow dr in TBL_SW3AreaGR.Rows)
            {
                foreach (DataRow dr_MG in TBL_SW3MultiGRP.Rows)
                {
                    if (Convert.ToInt32(dr_MG[1]) == Convert.ToInt32(dr[1]))
                    {
                        TBL_MultiGRPUsers.Rows.Add(dr_MG.ItemArray);
                    }
                }
            }
        }

		private void btn_Connect_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btn_Get_Click(object sender, RoutedEventArgs e)
        {
        }



        private void btn_Browse_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btn_Capture_Click(object sender, RoutedEventArgs e)
        {
        }


        private void btn_Set_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Sends the selected user to the current reader. send_UsertoReader is not awaited.
        /// Clearing txt_search afterwards raises TextChanged, which runs filter_users and rebinds
        /// the combo box.
        /// </summary>
        private void btn_NewUser_Click(object sender, RoutedEventArgs e)
        {
            NoToDelete = txt_EmployID.Text;

            send_UsertoReader();
            txt_search.Text = "";
        }


        /// <summary>
        /// Sets the Class_References.load_* fields for one user, removes any existing record for
        /// that user from the reader, and calls Class_AddFaceData.Add_Update_User, which takes no
        /// arguments. In single mode the fields come from the text boxes. In all-readers mode they
        /// come from the AllReaders_* fields, and the user is marked allowed only when its
        /// REFERENCE is in TBL_LoadUsers. The method never awaits, so it runs to the end
        /// synchronously.
        /// </summary>
        public async Task send_UsertoReader()
        {
            userAloud = false;

            this.Dispatcher.Invoke(() =>
            {
                if (Class_References.SendUsertoAll == false)
                {             
                    Class_References.load_cardNumber = txt_CardNo.Text;
                    // Convert.ToInt32 throws on an empty or non-numeric employee ID.
                    Class_References.load_cardID = Convert.ToInt32(txt_EmployID.Text);
                    Class_References.load_cardname = txt_Name.Text;
                    Class_References.load_Photo = txt_PhotoPath.Text;
                    Class_References.load_rights = "1";   
                    userAloud = true;
                }
                else if (Class_References.SendUsertoAll == true)
                {
                    Class_References.load_cardNumber = Class_References.AllReaders_load_cardNumber;
                    Class_References.load_cardID = Convert.ToInt32(Class_References.AllReaders_load_cardID);
                    Class_References.load_cardname = Class_References.AllReaders_load_cardname;
                    Class_References.load_Photo = Class_References.AllReaders_load_Photo;
                    Class_References.load_rights = "1";

					Console.WriteLine(TBL_LoadUsers.Rows.Count.ToString());

					foreach (DataRow dr in TBL_LoadUsers.Rows)
					{
						// Column 0 is REFERENCE in both schemas TBL_LoadUsers can have.
						if (Convert.ToInt32(dr[0]) == Class_References.load_cardID)
						{
							userAloud = true;
							break;
						}
					}
				}

                // Deletes first so that the add below replaces an existing record instead of
                // adding a second one.
                DelSingelUser();

				if (userAloud == false)
				{
					Class_References.Act_DT = DateTime.Now.ToString();
					Class_References.Act_Description = " User not authorized for access at " + txt_ReaderName.Text;
					NoToDelete = Class_References.load_cardNumber;
				}
			}, System.Windows.Threading.DispatcherPriority.Background);

			this.Dispatcher.Invoke(() =>
            {
                this.Cursor = Cursors.Wait;

                // "Online" is written only by the login routines. The return below leaves only
                // this lambda, so GetDeviceUsersCount and Show_Activity after it still run.
                if (txt_status.Text == "Online")
                {
                    Class_AddFaceData.Add_Update_User();
                    // Counts every upload sent to Add_Update_User.
                    Class_References.ImageSendCount++;
                }
                else
                {
                    Class_References.Act_DT = DateTime.Now.ToString();
                    Class_References.Act_Description = "User Up-load Error. No network connection with " + txt_ReaderName.Text;
                    Show_Activity();
                    this.Cursor = Cursors.Arrow;
                    return;
                }

                this.Cursor = Cursors.Arrow;
                Class_References.Act_DT = DateTime.Now.ToString();
                Class_References.Act_Description = "Successfully sent Facial Record " + Class_References.load_cardNumber + " to " + txt_ReaderName.Text;
                Class_SW3Listner.SendSuccessAdd_SW3ExtLink();
            }, System.Windows.Threading.DispatcherPriority.Background);     


            GetDeviceUsersCount();
            Show_Activity();
        }

        /// <summary>
        /// Copies the selected user into the AllReaders_* fields and sends it to every reader. It
        /// refuses when no user is selected. A non-numeric employee ID throws in Convert.ToInt32.
        /// </summary>
        private void btn_SendUserAllReaders_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txt_EmployID.Text))
            {
                MessageBox.Show("User not selected.\nPlease select user to upload",
                     "Upload Error",
                     MessageBoxButton.OK,
                     MessageBoxImage.Information);
                return;
            }
            Class_References.SendUsertoAll = true;
            Class_References.AllReaders_load_cardNumber = txt_CardNo.Text;
            Class_References.AllReaders_load_cardID = Convert.ToInt32(txt_EmployID.Text);
            Class_References.AllReaders_load_cardname = txt_Name.Text;
            Class_References.AllReaders_load_Photo = txt_PhotoPath.Text;
            SendUserToAllReaders();
            txt_search.Text = "";
        }

        /// <summary>
        /// For each reader row i, it sets CurReaderRef to i and CurrentIP, awaits Get_Reader_Info
        /// (which logs in and rebuilds TBL_LoadUsers for that reader), and then sends the user.
        /// SendUsertoAll stays true for the whole loop, so send_UsertoReader reads the AllReaders_*
        /// fields. Both flags are cleared at the end.
        /// </summary>
        public async void SendUserToAllReaders()
        {
            this.Dispatcher.Invoke(() =>
            {
                // Clearing the selection raises SelectionChanged, which sets CurReaderRef to 0
                // without logging in. The loop then sets its own index.
                DataGrid_Readers.SelectedIndex = -1;
            }, System.Windows.Threading.DispatcherPriority.Background);
            NoToDelete = Class_References.AllReaders_load_cardID.ToString();


            int countrows = 0;
            Class_References.SendUsertoAll = true;
            int countFReaders = TBL_SW3fpDB.Rows.Count;
            foreach (DataRow readerrow in TBL_SW3fpDB.Rows)
            {
                Class_References.CurReaderRef = countrows;
                Class_References.CurrentIP = TBL_SW3fpDB.Rows[countrows]["IP_ADDR"].ToString();
              // Works only while sw3DownloadAll is false. In that case Get_Reader_Info treats
              // CurReaderRef as a row index, which is what countrows is.
              await Get_Reader_Info();


                await send_UsertoReader();
  
                countrows++;
            }

            Console.WriteLine("Get Reder count - " + countrows.ToString());
            User_DelFromAll = false;
            Class_References.SendUsertoAll = false;
        }

        /// <summary>
        /// Maps the grid selection to CurReaderRef. -1 becomes 0 without logging in, and any other
        /// index starts Get_Reader_Info, which is not awaited.
        /// </summary>
        public void DataGrid_Readers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (User_DelFromAll == false)
            {

                Class_References.CurReaderRef = DataGrid_Readers.SelectedIndex;
                if (Class_References.CurReaderRef == -1)
                {
                    Class_References.CurReaderRef = 0;
                }
                else
                    Get_Reader_Info();
            }
        }


        /// <summary>
        /// Pings the current reader first. When it answers, Upload_AllValidusers either starts or
        /// stops the bulk upload.
        /// </summary>
        private async void btn_UploadAll_Click(object sender, RoutedEventArgs e)
        {
            await CheckPing();
            
            if(Ping_Answer==false)
            {
                this.Cursor = Cursors.Arrow;
            }
        
            else
            {
                Ping_Answer = false;
                Upload_AllValidusers();
            }
        }

        /// <summary>
        /// Listener-triggered download of every authorized user to one reader. Get_Reader_Info is
        /// not awaited, but its part before the ping, which resolves the reader and loads the area
        /// tables, runs inline on the dispatcher. Users_ToUpload right after it therefore uses the
        /// fresh tables. Every upload then runs on the UI thread, so the page does not respond
        /// until the loop ends.
        /// </summary>
        public void Trigger_DownloadAllUsers()
        {
            Console.WriteLine("Current reader Ref: " + Class_References.CurReaderRef.ToString());
            // ReaderNo is set from CurReaderRef before the lookup. Get_Reader_Info then overwrites
            // it with the resolved reader's REFERENCE.
            Class_References.ReaderNo = Class_References.CurReaderRef;

            this.Dispatcher.Invoke(() =>
            {
                Get_Reader_Info();

                Users_ToUpload();
                lbl_total.Content = TBL_LoadUsers.Rows.Count.ToString();
            }, System.Windows.Threading.DispatcherPriority.Background);

            this.Dispatcher.Invoke(() =>
            {
                this.Cursor = Cursors.Wait;
                foreach (DataRow dr in TBL_LoadUsers.Rows)
                {
                    Class_References.load_cardNumber = dr["CARD_NUM"].ToString();
                    Class_References.load_cardID = Convert.ToInt32(dr["REFERENCE"]);
                    Class_References.load_cardname = dr["NAME"].ToString();
                    Class_References.load_Photo = dr["CM_PHOTO"].ToString();
                    Class_References.load_rights = "1";
                   
                    Console.WriteLine("Addxxxx : " + Class_References.load_cardNumber);
                    Class_AddFaceData.Add_Update_User();
                }
                lbl_total.Content = TBL_LoadUsers.Rows.Count.ToString();
            }, System.Windows.Threading.DispatcherPriority.Background);

            this.Dispatcher.Invoke(() =>
            {
                this.Cursor = Cursors.Arrow;
                btn_UploadAll.Content = "Add All";
                UploadAll = false;

                Class_References.Act_DT = DateTime.Now.ToString();
                Class_References.Act_Description = " Successfully sent Facial Record " + lbl_total.Content + " to " + txt_ReaderName.Text;
                Class_References.Users_NoAlowedforReader = lbl_total.Content.ToString();
                Class_SW3Listner.SendSuccessAll_SW3ExtLink();
                GetDeviceUsersCount();
                Show_Activity();
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Rebuilds the authorized list and then works as a toggle. The first press starts
        /// UploadtAlltoFace on a background thread and relabels the button "Stop". The next press
        /// only clears UploadAll, and the running thread stops after its current user.
        /// </summary>
        public void Upload_AllValidusers()
        {
            Console.WriteLine("ReaderNO_X:" + Class_References.ReaderNo.ToString());
            Users_ToUpload();

            lbl_total.Content = TBL_LoadUsers.Rows.Count.ToString();

            var IP_Thread = new Thread(UploadtAlltoFace);
            IP_Thread.IsBackground = true;
            if (UploadAll == false)
            {
                btn_UploadAll.Content = "Stop";
                UploadAll = true;
                IP_Thread.Start();

            }
            else
            {
                btn_UploadAll.Content = "Add All";
                UploadAll = false;
            }
        }

        /// <summary>
        /// Runs on a background thread. For each user in TBL_LoadUsers it sets the load_* fields
        /// and runs Add_Update_User on the dispatcher, counting down a label. For example, 3 users
        /// show 3, then 2, 1 and 0 as each is sent. When UploadAll is cleared it shows 0 and
        /// returns without the final summary and server notice.
        /// </summary>
        private void UploadtAlltoFace()
        {
            Console.WriteLine("Hoeveel rows" + TBL_LoadUsers.Rows.Count.ToString() + "           Wat is Upload - " + UploadAll.ToString());
            count = TBL_LoadUsers.Rows.Count;

            this.Dispatcher.Invoke(() =>
            {
                lbl_counter.Content = count.ToString();
            }, System.Windows.Threading.DispatcherPriority.Background);
            foreach (DataRow dr in TBL_LoadUsers.Rows)
            {
                Class_References.load_cardNumber = dr["CARD_NUM"].ToString();
                Class_References.load_cardID = Convert.ToInt32(dr["REFERENCE"]);
                Class_References.load_cardname = dr["NAME"].ToString();
                Class_References.load_Photo = dr["CM_PHOTO"].ToString();
                Class_References.load_rights = "1";

                // Invoke is synchronous, so each upload finishes before the next user's load_*
                // fields are written.
                this.Dispatcher.Invoke(() =>
                {
                    count--;
                    lbl_counter.Content = count.ToString();
                    Class_AddFaceData.Add_Update_User();
                }, System.Windows.Threading.DispatcherPriority.Background);
                
                if (UploadAll == false)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        lbl_counter.Content = "0";
                    }, System.Windows.Threading.DispatcherPriority.Background);
                    return;
                }
            }

            this.Dispatcher.Invoke(() =>
            {
                btn_UploadAll.Content = "Add All";
                UploadAll = false;

                Class_References.Act_DT = DateTime.Now.ToString();
                Class_References.Act_Description = " Successfully sent Facial Record " + lbl_total.Content + " to " + txt_ReaderName.Text;
                Class_References.Users_NoAlowedforReader = lbl_total.Content.ToString();
                Class_SW3Listner.SendSuccessAll_SW3ExtLink();
                GetDeviceUsersCount();
                Show_Activity();
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Entry point for the listener's delete-from-all event. Setting the flag first keeps the
        /// selection changes below from triggering reader logins.
        /// </summary>
        public void Trigger_DeleteUserFromAllreaders()
        {
            User_DelFromAll = true;
            ScrollReaders_toDeleteUser();
        }
        /// <summary>
        /// On the dispatcher, selects each reader row in turn and starts DeleteUserFromLoginReader
        /// for it. That method is async void, so each call returns at its ping await and the loop
        /// goes on to the next reader. The row values it needs are read before that await. The
        /// flags are cleared as soon as the loop has started every reader.
        /// </summary>
        private void ScrollReaders_toDeleteUser()
        {
            if (User_DelFromAll == true)
            {

                int countrows = 0;

                this.Dispatcher.Invoke(() =>
                {
                    DataGrid_Readers.SelectedIndex = -1;
                    foreach (DataRow readerrow in TBL_SW3fpDB.Rows)
                    {
                        DataGrid_Readers.SelectedIndex = countrows;
                        Class_References.CurReaderRef = countrows;

                        DeleteUserFromLoginReader();
                        countrows++;
                    }

                }, System.Windows.Threading.DispatcherPriority.Background);
            }
            User_DelFromAll = false;
            Class_References.SendUsertoAll = false;
        }

        /// <summary>
        /// Loads the reader at CurReaderRef into the shared fields, pings it, logs in, and then
        /// deletes the card number in AllReaders_load_cardNumber through Delete_User. An
        /// unreachable reader is skipped without a log entry.
        /// </summary>
        private async void DeleteUserFromLoginReader()
        {
            int curRef = Class_References.CurReaderRef;
            if (curRef < 0) return;
            txt_ReaderName.Text = TBL_SW3fpDB.Rows[curRef]["NAME"].ToString();
            Class_References.ReaderNo = Convert.ToInt32(TBL_SW3fpDB.Rows[curRef]["REFERENCE"]);
            Class_References.CurrentIP = TBL_SW3fpDB.Rows[curRef]["IP_ADDR"].ToString();
            Class_References.SW3_Reader = Convert.ToInt32(TBL_SW3fpDB.Rows[curRef]["READER"]);

            this.Cursor = Cursors.Wait;
            bool isAvailable = await Class_PingHelper.IsIpAvailableAsync(Class_References.CurrentIP);
            if (isAvailable)
            {
                Login_Info();
            }
            else
            {
                this.Cursor = Cursors.Arrow;
                return;
            }

            this.Cursor = Cursors.Arrow;

            NoToDelete = Class_References.AllReaders_load_cardNumber;
            Delete_User();
        }

        /// <summary>
        /// Deletes the selected employee from every reader. User_Xref carries the ID into
        /// RemoveUser_FromAllTigger.
        /// </summary>
        private void btn_DelUser_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            Class_References.User_Xref = txt_EmployID.Text;
            RemoveUser_FromAllTigger();
        }

        /// <summary>
        /// Sets load_cardID from User_Xref; empty or non-numeric text throws. For every reader row
        /// it then sets CurReaderRef and CurrentIP, logs in, and calls DelSingelUser. Login_Info
        /// chooses its login path from Class_References.Reader_Type, which this loop does not
        /// change.
        /// </summary>
        private void RemoveUser_FromAllTigger()
        {

            Class_References.load_cardID = Convert.ToInt32(Class_References.User_Xref);
            int countrows = 0;
            foreach (DataRow dr in TBL_SW3fpDB.Rows)
            {
                Class_References.CurReaderRef = countrows;
                Class_References.CurrentIP = TBL_SW3fpDB.Rows[countrows]["IP_ADDR"].ToString();
                Login_Info();
                DelSingelUser();
                countrows++;
            }
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Removes the card in NoToDelete from the logged-in reader through an SDK remote-config
        /// session (NET_DVR_DEL_CARD). The condition, send and status structures are copied into
        /// unmanaged memory. The method polls the session until the device reports finish, failure,
        /// an exception or an unknown state, and then stops the session.
        /// </summary>
        private void Delete_User()
        {
            if (m_lDelCardCfgHandle != -1)
            {
                if (NetSDK.NET_DVR_StopRemoteConfig(m_lDelCardCfgHandle))
                {
                    m_lDelCardCfgHandle = -1;
                }
            }
            string CardNo = NoToDelete;

            if (Class_References.Use34BitCards)
            {
                // With 34-bit cards the number is left-padded with zeros to 9 digits. For example,
                // "12345" becomes "000012345". Numbers with 9 or more digits are unchanged.
                CardNo = AddToStartOfString(NoToDelete);

            }




            var struCond = new NetSDK.NET_DVR_CARD_COND();
            struCond.Init();
            // The SDK expects dwSize to hold the marshalled size of each structure, so it is set
            // before the structure is copied out.
            struCond.dwSize = (uint)Marshal.SizeOf(struCond);
            // One card per request, matching the single card number placed in the send data below.
            struCond.dwCardNum = 1;
            IntPtr ptrCond = Marshal.AllocHGlobal((Int32)struCond.dwSize);
            Marshal.StructureToPtr(struCond, ptrCond, false);

            NetSDK.NET_DVR_CARD_SEND_DATA struSendData;
            struSendData = new NetSDK.NET_DVR_CARD_SEND_DATA();
            struSendData.Init();
            struSendData.dwSize = (uint)Marshal.SizeOf(struSendData);
            byte[] byCardNo = new byte[32];
            // The 32-byte array is replaced by the UTF-8 bytes of the number, so the copy below
            // writes exactly as many bytes as the number has.
            byCardNo = Encoding.UTF8.GetBytes(CardNo);
            for (int i = 0; i < byCardNo.Length; i++)
            {
                struSendData.byCardNo[i] = byCardNo[i];
            }
            IntPtr ptrSend = Marshal.AllocHGlobal((Int32)struSendData.dwSize);
            Marshal.StructureToPtr(struSendData, ptrSend, false);

            NetSDK.NET_DVR_CARD_STATUS struStatusData;
            struStatusData = new NetSDK.NET_DVR_CARD_STATUS();
            struStatusData.Init();
            struStatusData.dwSize = (uint)Marshal.SizeOf(struStatusData);
            IntPtr ptrStatus = Marshal.AllocHGlobal((Int32)struStatusData.dwSize);
            Marshal.StructureToPtr(struStatusData, ptrStatus, false);

            // Handle is passed as the SDK's user-data pointer. A negative return means the session
            // did not open, which is logged with the SDK's last error code.
            m_lDelCardCfgHandle = NetSDK.NET_DVR_StartRemoteConfig(Class_References.m_UserID, (uint)NetSDK.NET_SDK_REMOTE_CONFIG.NET_DVR_DEL_CARD, ptrCond, (int)struCond.dwSize, null, Handle);
            if (m_lDelCardCfgHandle < 0)
            {
                Class_References.Act_DT = DateTime.Now.ToString();
                Class_References.Act_Description = "Error" + NetSDK.NET_DVR_GetLastError().ToString() + " removing Facial Record " + NoToDelete + " from " + txt_ReaderName.Text + " Please try again";
                Show_Activity();
                Marshal.FreeHGlobal(ptrCond);
                return;
            }

            int dwState = (int)NetSDK.NET_SDK_CONFIG_STATUS.NET_SDK_CONFIG_STATUS_SUCCESS;
            uint dwReturned = 0;

            while (true)
            {
                dwState = NetSDK.NET_DVR_SendWithRecvRemoteConfig(m_lDelCardCfgHandle, ptrSend, struSendData.dwSize, ptrStatus, struStatusData.dwSize, ref dwReturned);
                if (dwState == (int)NetSDK.NET_SDK_CONFIG_STATUS.NET_SDK_CONFIG_STATUS_NEED_WAIT)
                {
                    // Waits 10 ms and polls again while the device is still working.
                    Thread.Sleep(10);
                    continue;
                }
                else if (dwState == (int)NetSDK.NET_SDK_CONFIG_STATUS.NET_SDK_CONFIG_STATUS_FAILED)
                {
                    MessageBox.Show("NET_DVR_DEL_CARD fail error: " + NetSDK.NET_DVR_GetLastError());
                    break;
                }
                else if (dwState == (int)NetSDK.NET_SDK_CONFIG_STATUS.NET_SDK_CONFIG_STATUS_SUCCESS)
                {
                    // SUCCESS on its own does not end the loop. Only FINISH is logged as removed
                    // and ends it.
                    continue;
                }
                else if (dwState == (int)NetSDK.NET_SDK_CONFIG_STATUS.NET_SDK_CONFIG_STATUS_FINISH)
                {
                    Class_References.Act_DT = DateTime.Now.ToString();
                    Class_References.Act_Description = "Successfully removed Facial Record " + NoToDelete + " from " + txt_ReaderName.Text;
                    Class_SW3Listner.SendSuccessRemove_SW3ExtLink();
                    Show_Activity();
                    break;
                }
                else if (dwState == (int)NetSDK.NET_SDK_CONFIG_STATUS.NET_SDK_CONFIG_STATUS_EXCEPTION)
                {
                    Class_References.Act_DT = DateTime.Now.ToString();
                    Class_References.Act_Description = "Error removing Facial Record " + NoToDelete + " from " + txt_ReaderName.Text + " Please try again";
                    Show_Activity();
                    break;
                }
                else
                {
                    MessageBox.Show("unknown status error: " + NetSDK.NET_DVR_GetLastError());
                    break;
                }

            }
            // Always runs after the loop, so the session is closed on every exit path of the loop
            // and the handle goes back to -1.
            NetSDK.NET_DVR_StopRemoteConfig(m_lDelCardCfgHandle);

            m_lDelCardCfgHandle = -1;
            Marshal.FreeHGlobal(ptrSend);
            Marshal.FreeHGlobal(ptrStatus);
        }

        /// <summary>
        /// Asks Class_HIKFace.DelSingelUser to remove the current user and logs the result.
        /// Dispatcher.Invoke is synchronous, so Act_DT and Act_Description are set before
        /// Show_Activity reads them. On success it also notifies the listener and refreshes the
        /// device user count.
        /// </summary>
        public void DelSingelUser()
        {
            if (!Class_HIKFace.DelSingelUser())
            {
                this.Dispatcher.Invoke(() =>
                {
                    Class_References.Act_DT = DateTime.Now.ToString();
                    Class_References.Act_Description = "Error removing " + NoToDelete + " from " + txt_ReaderName.Text + " Please try again";
                }, System.Windows.Threading.DispatcherPriority.Background);
                Show_Activity();
                return;
            }
            this.Dispatcher.Invoke(() =>
            {
                Class_References.Act_DT = DateTime.Now.ToString();
                Class_References.Act_Description = "Successfully removed " + NoToDelete + " from " + txt_ReaderName.Text;
                Class_References.Users_NoAlowedforReader = lbl_total.Content.ToString();
            }, System.Windows.Threading.DispatcherPriority.Background);

            Class_SW3Listner.RemoveSuccessAll_SW3ExtLink();
            Show_Activity();
            GetDeviceUsersCount();
        }

        /// <summary>
        /// Shows the selected user's photo, or Blank.png, and decides whether that user may be sent
        /// to the current reader. The user qualifies by a CARD_REF entry in TBL_MultiGRPUsers or
        /// when the AREA_GRP in txt_Valid equals an area group of the reader. Otherwise the send
        /// button is disabled and shows "X".
        /// </summary>
        private void cmb_SW3_UserName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool isvalid = false;
            if (string.IsNullOrEmpty(txt_Valid.Text))
            {
            }
            else
            {
                // Convert.ToInt32 throws on non-numeric text. An empty txt_Valid leaves
                // User_AreaGRP at the previous user's value.
                Class_References.User_AreaGRP = Convert.ToInt32(txt_Valid.Text);
            }

            try
            {
                if (File.Exists(txt_PhotoPath.Text) == true)
                {
                    BitmapImage p = new BitmapImage();
                    p.BeginInit();
                    // OnLoad reads the whole file during EndInit, so the file is not kept locked.
                    // IgnoreImageCache together with the bypass policy means a file replaced at
                    // the same path is read again.
                    p.CacheOption = BitmapCacheOption.None;
                    p.UriCachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache);
                    p.CacheOption = BitmapCacheOption.OnLoad;
                    p.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    p.UriSource = new Uri(txt_PhotoPath.Text);
                    p.EndInit();
                    pictureBoxFace.Source = p;
                }
                else
                {
                    // Writes into the bound text box, so the two-way binding may try to store this
                    // text in the selected row's CM_PHOTO.
                    txt_PhotoPath.Text = "No valid photo attached";
                    BitmapImage charaImg = new BitmapImage();
                    charaImg.BeginInit();
                    charaImg.CacheOption = BitmapCacheOption.None;
                    charaImg.UriCachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache);
                    charaImg.CacheOption = BitmapCacheOption.OnLoad;
                    charaImg.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    charaImg.UriSource = new Uri(AppDomain.CurrentDomain.BaseDirectory + "Blank.png");
                    charaImg.EndInit();
                    pictureBoxFace.Source = charaImg;
                }
            }
            catch
            {
            }


            if (string.IsNullOrEmpty(txt_Valid.Text))
            {
            }
            else
            {
                // Updated only when txt_Valid has text. Otherwise the membership check below uses
                // whatever load_cardID was before.
                Class_References.load_cardID = Convert.ToInt32(txt_EmployID.Text);
            }

            // disable buttons on screen if blocked
            var exists = TBL_MultiGRPUsers.Select().ToList().Exists(row => Convert.ToInt32(row["CARD_REF"]) == Class_References.load_cardID);
            if (exists == true)
            {
                isvalid = true;
            }

            foreach (DataRow dr in TBL_SW3AreaGR.Rows)
            {
       
                // Column 1 of TBL_SW3AreaGR is AREA_GR, so this compares the reader's area groups
                // with the user's area group.
                if (Convert.ToInt32(dr[1]) == Class_References.User_AreaGRP)
                {
                    isvalid = true;
                    break;
                }

            }
            
            if (isvalid == true)
            {
                lbl_Authorized.Content = "Access Authorized";
                btn_NewUser.IsEnabled = true;
                btn_NewUser.Content = "Send To Device";
            }
            else
            {
                lbl_Authorized.Content = "Access not Alowed";
                btn_NewUser.IsEnabled = false;
                btn_NewUser.Content = "X";
            }
        }

        /// <summary>
        /// Clears every user from the reader whose REFERENCE equals CurReaderRef. Here CurReaderRef
        /// holds a reader REFERENCE, not a row index. For example, with REFERENCEs 5, 7, 9 and
        /// CurReaderRef 7, the row index is 1. The method returns quietly when nothing matches.
        /// </summary>
        private void Trigger_CleanFacialReader()
        {
            int curRef = -1;
            count = 0;
            foreach (DataRow dr in TBL_SW3fpDB.Rows)
            {
                if (dr["REFERENCE"].ToString() == Class_References.CurReaderRef.ToString())
                {
                    curRef = count;
                    break;
                }
                count++;
            }
            if (curRef < 0)
            {
                return;
            }

            // The async lambda becomes an async void Action, so Invoke returns at the first await.
            // SendUsertoAll is therefore cleared before the ping, login and clear have finished.
            this.Dispatcher.Invoke(async () =>
            {
                Class_References.ReaderNo = Convert.ToInt32(TBL_SW3fpDB.Rows[curRef]["REFERENCE"]);
                Class_References.CurrentIP = TBL_SW3fpDB.Rows[curRef]["IP_ADDR"].ToString();
                Class_References.SW3_Reader = Convert.ToInt32(TBL_SW3fpDB.Rows[curRef]["READER"]);
                Class_References.CurrentReaderName = Convert.ToString(TBL_SW3fpDB.Rows[curRef]["NAME"]);

                this.Cursor = Cursors.Wait;
                await CheckPing();

                if (Ping_Answer == true)
                {
                    Login_Info();
                }
                else
                {
                    this.Cursor = Cursors.Arrow;
                    return;
                }
                Ping_Answer = false;
                this.Cursor = Cursors.Arrow;
                ClearAllUsers();
            }, System.Windows.Threading.DispatcherPriority.Background);
            Class_References.SendUsertoAll = false;
        }

        /// <summary>
        /// Sends a face-parameter control with mode 1 to the logged-in reader, carrying the card
        /// number from txt_CardNo, card reader "1" and byClearAllCard set to 1. Because iType is
        /// fixed at 1, the else branch always runs. Success is logged with lbl_total and reported
        /// to the listener.
        /// </summary>
        private void DeleteAllFaces()
        {
            if (m_lDelFingerPrintCfHandle != -1)
            {
                CHCNetSDK.NET_DVR_StopRemoteConfig(m_lDelFingerPrintCfHandle);
            }
            int iType = 1;
            if (iType == 0)
            {
            }
            else
            {
                var struCtrl = new NetSDK.NET_DVR_FACE_PARAM_CTRL_ByReader();
                struCtrl.Init();
                struCtrl.dwSize = Marshal.SizeOf(struCtrl);
                struCtrl.byMode = (byte)iType;

                Console.WriteLine(txt_CardNo.Text);
                byte[] byData = Encoding.UTF8.GetBytes(txt_CardNo.Text);
                for (int i = 0; i < byData.Length; i++)
                {
                    // Copies the UTF-8 bytes of the card number into the fixed byCardNo buffer,
                    // one byte per character for ASCII digits.
                    struCtrl.struProcessMode.byCardNo[i] = byData[i];
                }
                string strCardReaderNo = "1";
                int.TryParse(strCardReaderNo, out struCtrl.struProcessMode.dwCardReaderNo);
                struCtrl.struProcessMode.byClearAllCard = 1;


                IntPtr ptrCtrl = Marshal.AllocHGlobal(struCtrl.dwSize);
                Marshal.StructureToPtr(struCtrl, ptrCtrl, false);


                if (NetSDK.NET_DVR_RemoteControl(Class_References.m_UserID, (uint)NetSDK.NET_SDK_REMOTE_CONFIG.NET_DVR_FACE_PARAM_CTRL_ByReader, ptrCtrl, (uint)struCtrl.dwSize))
                {
                    Class_References.Act_DT = DateTime.Now.ToString();
                    Class_References.Act_Description = lbl_total.Content + " Facial Records updated or added to " + txt_ReaderName.Text;
                    Class_References.Users_NoAlowedforReader = lbl_total.Content.ToString();
                    Class_SW3Listner.RemoveSuccessAll_SW3ExtLink();
                }

                Marshal.FreeHGlobal(ptrCtrl);
            }
        }





        /// <summary>
        /// Clears all users from the reader selected in the grid. Unlike Trigger_CleanFacialReader,
        /// it treats CurReaderRef as a row index. It pings and logs in before ClearAllUsers, and
        /// does nothing if the reader does not answer.
        /// </summary>
        public void btn_ClearAll_Click(object sender, RoutedEventArgs e)
        {

            int curRef = Class_References.CurReaderRef;
            // Invoke returns at the first await inside the async lambda, so this handler finishes
            // before the clear does.
            this.Dispatcher.Invoke(async () =>
            {
                Console.WriteLine("Current Reader Name: " + Class_References.CurrentReaderName);

                Class_References.ReaderNo = Convert.ToInt32(TBL_SW3fpDB.Rows[curRef]["REFERENCE"]);
                Class_References.CurrentIP = TBL_SW3fpDB.Rows[curRef]["IP_ADDR"].ToString();
                Class_References.SW3_Reader = Convert.ToInt32(TBL_SW3fpDB.Rows[curRef]["READER"]);

                this.Cursor = Cursors.Wait;
                await CheckPing();

                if (Ping_Answer == true)
                {
                    Login_Info();
                }
                else
                {
                    this.Cursor = Cursors.Arrow;
                    return;
                }
                Ping_Answer = false;
                this.Cursor = Cursors.Arrow;

                ClearAllUsers();

            }, System.Windows.Threading.DispatcherPriority.Background);
            Class_References.SendUsertoAll = false;
        }

        /// <summary>
        /// Deletes every user on the logged-in reader by sending an ISAPI PUT with an empty
        /// UserInfoDelCond through NET_DVR_STDXMLConfig. The device reply is read only on success.
        /// The result is logged, and the device user count is refreshed afterwards.
        /// </summary>
        public void ClearAllUsers()
        {
            string request = "PUT /ISAPI/AccessControl/UserInfo/Delete?format=json";
            string bufInput = "{\"UserInfoDelCond\":{}}";

            NetSDK.NET_DVR_XML_CONFIG_INPUT struInputParam = new NetSDK.NET_DVR_XML_CONFIG_INPUT();
            struInputParam.dwSize = (uint)Marshal.SizeOf(struInputParam);
            struInputParam.lpRequestUrl = Marshal.StringToHGlobalAnsi(request); ;
            struInputParam.dwRequestUrlLen = (uint)request.Length;
            struInputParam.lpInBuffer = Marshal.StringToHGlobalAnsi(bufInput); ;
            struInputParam.dwInBufferSize = (uint)bufInput.Length;
            NetSDK.NET_DVR_XML_CONFIG_OUTPUT struOutputParam = new NetSDK.NET_DVR_XML_CONFIG_OUTPUT();
            struOutputParam.dwSize = (uint)Marshal.SizeOf(struInputParam);
            // Output buffer of 3145728 bytes (3 × 1024 × 1024) and status buffer of 16384 bytes,
            // the same sizes GetDeviceUsersCount uses.
            struOutputParam.lpOutBuffer = Marshal.AllocHGlobal(3145728);
            struOutputParam.dwOutBufferSize = 3145728;
            struOutputParam.lpStatusBuffer = Marshal.AllocHGlobal(16384);
            struOutputParam.dwStatusSize = 16384;

            bool cleared = NetSDK.NET_DVR_STDXMLConfig(Class_References.m_UserID, ref struInputParam, ref struOutputParam);
            if (!cleared)
            {
                Console.WriteLine(NetSDK.NET_DVR_GetLastError());
            }

            string strResult = cleared ? Marshal.PtrToStringAnsi(struOutputParam.lpOutBuffer) : "";
            Marshal.FreeHGlobal(struInputParam.lpRequestUrl);
            Marshal.FreeHGlobal(struOutputParam.lpOutBuffer);
            Marshal.FreeHGlobal(struOutputParam.lpStatusBuffer);

            if (!cleared)
            {
                Class_References.Act_DT = DateTime.Now.ToString();
                Class_References.Act_Description = "Error clearing users from " + Class_References.CurrentReaderName + " Please try again";
                Show_Activity();
                return;
            }

            Class_References.Act_DT = DateTime.Now.ToString();
            Class_References.Act_Description = "Successfully cleared users from " + Class_References.CurrentReaderName;
            Class_References.Users_NoAlowedforReader = lbl_total.Content.ToString();
            Class_SW3Listner.RemoveSuccessAll_SW3ExtLink();
            Show_Activity();
            GetDeviceUsersCount();
        }

        /// <summary>
        /// Moves the user combo box one entry back and stops at the first entry.
        /// </summary>
        private void btn_Left_Click(object sender, RoutedEventArgs e)
        {
            if (cmb_SW3_UserName.SelectedIndex > 0)
            {
                cmb_SW3_UserName.SelectedIndex = cmb_SW3_UserName.SelectedIndex - 1;
            }
        }

        /// <summary>
        /// Moves one entry forward. There is no upper-bound check, so the index can go past the
        /// last entry.
        /// </summary>
        private void btn_Right_Click(object sender, RoutedEventArgs e)
        {
            cmb_SW3_UserName.SelectedIndex = cmb_SW3_UserName.SelectedIndex + 1;

        }

        /// <summary>
        /// Makes one reader current. It resolves the row, copies its fields into Class_References,
        /// loads the reader's area and area groups, pings it, logs in, refreshes the device user
        /// count and rebuilds the authorized users. The fields set here are what every later device
        /// call uses. When New_SN_added is set, it also reloads the Access tables and sends a T10U
        /// message.
        /// </summary>
        public async Task Get_Reader_Info()
        {
           int curRef = 0;
            int countrows = 0;
            // With sw3DownloadAll set, CurReaderRef is treated as a REFERENCE and searched for.
            // For example, REFERENCEs 5, 7, 9 and CurReaderRef 9 give row 2. When nothing matches,
            // curRef stays 0, the first reader. Without the flag, CurReaderRef is already a row
            // index.
            if (Class_References.sw3DownloadAll)
            {
                foreach (DataRow dr in TBL_SW3fpDB.Rows)
                {
                    Console.WriteLine("Soek nou Reader Ref:" + Class_References.CurReaderRef.ToString() + "   Kry ref: " + dr["REFERENCE"].ToString());
                    if (Class_References.CurReaderRef.ToString() == dr["REFERENCE"].ToString())
                    {
                        curRef = countrows;
                        break;
                    }
                    countrows++;
                }
            }
            else
            {
                curRef = Class_References.CurReaderRef;
            }

            // The flag applies to one call only and is reset whichever branch ran.
            Class_References.sw3DownloadAll = false;
            // Only the row-index branch can give a negative value (CurReaderRef -1), which stops
            // the method before any row is read.
            if (curRef < 0)
            {
                return;
            }

            this.Dispatcher.Invoke(() =>
            {
                txt_ReaderName.Text = TBL_SW3fpDB.Rows[curRef]["NAME"].ToString();
                Class_References.CurrentReaderName = TBL_SW3fpDB.Rows[curRef]["NAME"].ToString();
                Class_References.ReaderNo = Convert.ToInt32(TBL_SW3fpDB.Rows[curRef]["REFERENCE"]);
                Class_References.CurrentIP = TBL_SW3fpDB.Rows[curRef]["IP_ADDR"].ToString();
                Class_References.SW3_Reader = Convert.ToInt32(TBL_SW3fpDB.Rows[curRef]["READER"]);
                Class_References.Reader_Type = Convert.ToInt32(TBL_SW3fpDB.Rows[curRef]["TYPE"]);
            }, System.Windows.Threading.DispatcherPriority.Background);
            // Must run before the login. It fills SW3_AreaTo, TBL_SW3AreaGR and TBL_MultiGRPUsers,
            // which Users_ToUpload below depends on.
            if (Class_References.DB_Type == "Access")
            {
                Get_ReaderToArea_Access();
            }
            else if (Class_References.DB_Type == "SQL")
            {
                load_ReaderToArea_SQL();
            }



            this.Dispatcher.Invoke(() =>
            {
                this.Cursor = Cursors.Wait;
            }, System.Windows.Threading.DispatcherPriority.Background);

            bool isAvailable = await Class_PingHelper.IsIpAvailableAsync(Class_References.CurrentIP);
            if (isAvailable)
            {
                // Login_Info chooses the login path from the Reader_Type set above.
                Login_Info();
            }
            else
            {
                this.Cursor = Cursors.Arrow;
                Class_References.Act_DT = DateTime.Now.ToString();
                Class_References.Act_Description = "No communication with reader " + txt_ReaderName.Text;
                Class_References.valid_Login = false;
                Show_Activity();
                return;
            }
            GetDeviceUsersCount();


            this.Dispatcher.Invoke(() =>
            {
                this.Cursor = Cursors.Arrow;
            }, System.Windows.Threading.DispatcherPriority.Background);

            // Rebuilds TBL_LoadUsers for this reader. If DisplayUsers is "Authorized", it also
            // rebinds the combo box to the new list.
            Users_ToUpload();

            if (Class_References.New_SN_added == true)
            {
                Class_References.New_SN_added = false;
                Load_Serial_Access();
                Load_SW3FPDB_Access();
                Load_SW3cardDB_Access();
                // Sends the key and serial stored by Check_SerialNo as "T10U", with local IP,
                // maxBio and site, and waits for the reply.
                await ClientConnect.Class_Connect.Client_Send_GetReply(
                    "T10U|" 
                    + Class_References.Users_Update_SendLocalIP + "|" 
                    + Class_References.SN_Key_toServer + "|" 
                    + Class_References.SerialNo_toServer + "|" 
                    + Class_References.maxBio.ToString() + "|" 
                    + Class_References.SiteRef);

            }

        }

        /// <summary>
        /// Reads READER_STATUS from access.mdb under the application directory (not
        /// DB_Softwin3Path) for reader SW3_Reader, stores the first row's AERA_TO in SW3_AreaTo,
        /// and chains to Get_AreaGR_Access. With no matching row, Rows[0] throws before the
        /// connection is closed.
        /// </summary>
        public void Get_ReaderToArea_Access()
        {
            string ApplicationDir = AppDomain.CurrentDomain.BaseDirectory;
            string fullSW3ReaderZone_path = ApplicationDir + "\\database\\access.mdb";
            OLEConnection_SW3ReaderZone.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + fullSW3ReaderZone_path + ";" + "Persist Security Info=False";
            OLEConnection_SW3ReaderZone.Open();
            TBL_SW3ReaderZone.Clear();
            Adapter_SW3ReaderZone = new OleDbDataAdapter("SELECT DISTINCT REFERENCE, AERA_TO FROM READER_STATUS WHERE " + Class_References.SW3_Reader.ToString() + " = REFERENCE", OLEConnection_SW3ReaderZone);
            Adapter_SW3ReaderZone.Fill(TBL_SW3ReaderZone);

            Class_References.SW3_AreaTo = Convert.ToInt32(TBL_SW3ReaderZone.Rows[0]["AERA_TO"]);
 

            OLEConnection_SW3ReaderZone.Close();

            Get_AreaGR_Access();
        }

        /// <summary>
        /// SQL counterpart of Get_ReaderToArea_Access. It sets SW3_AreaTo from the first row and
        /// chains to load_AreaGR_SQL. A reader with no row throws at Rows[0].
        /// </summary>
        private void load_ReaderToArea_SQL()
        {
            string sConnectionString = "Server=" + Class_References.DB_SQLInstanceName + ";Database=DB_SOLNOVAN_DATA;Uid=SOLNOVAN;Pwd=<password>" + ";Connect Timeout=10" + ";User Instance=false" + ";";
            ConnectionSQL_SW3ReaderZone.ConnectionString = sConnectionString;
            ConnectionSQL_SW3ReaderZone.Open();
            TBL_SW3ReaderZone.Clear();
            AdapterSQL_SW3ReaderZone = new SqlDataAdapter("SELECT DISTINCT REFERENCE, AERA_TO FROM READER_STATUS WHERE " + Class_References.SW3_Reader.ToString() + " = REFERENCE", ConnectionSQL_SW3ReaderZone);
            AdapterSQL_SW3ReaderZone.Fill(TBL_SW3ReaderZone);

            Class_References.SW3_AreaTo = Convert.ToInt32(TBL_SW3ReaderZone.Rows[0]["AERA_TO"]);

            ConnectionSQL_SW3ReaderZone.Close();

            load_AreaGR_SQL();
        }

		/// <summary>
		/// Chooses the login by reader TYPE: 30 uses Login_InfoHIK and 31 uses Login_InfoHID. Any
		/// other type does nothing, so txt_status keeps its previous value.
		/// </summary>
		private void Login_Info()
		{
            if (Class_References.Reader_Type == 30)
            {
                Login_InfoHIK();
            }
            
            if (Class_References.Reader_Type == 31)
            {
                Login_InfoHID();
            }
		}


		/// <summary>
		/// Logs into CurrentIP with user "admin", DevicePW and hik_port through NET_DVR_Login_V40.
		/// An existing session is logged out first, so only one session is held at a time. On
		/// success it marks the reader Online, reads and checks the device serial, and sets the
		/// reader time. On failure it reports bad credentials, a lockout or no connection.
		/// </summary>
		private void Login_InfoHIK()
		{
			Console.WriteLine("Log in nou");
            CHCNetSDK.NET_DVR_Init();

			Console.WriteLine("user id" + Class_References.m_UserID.ToString());

			// A negative m_UserID means no session is open. Otherwise the old session is logged
			// out and the ID is reset before the new login.
			if (Class_References.m_UserID < 0)
			{

			}
			else
			{
				CHCNetSDK.NET_DVR_Logout_V30(Class_References.m_UserID);
				Class_References.m_UserID = -1;
			}


			CHCNetSDK.NET_DVR_USER_LOGIN_INFO struLoginInfo = new CHCNetSDK.NET_DVR_USER_LOGIN_INFO();
			CHCNetSDK.NET_DVR_DEVICEINFO_V40 struDeviceInfoV40 = new CHCNetSDK.NET_DVR_DEVICEINFO_V40();
			struDeviceInfoV40.struDeviceV30.sSerialNumber = new byte[CHCNetSDK.SERIALNO_LEN];

			Class_References.hik_login_name = "admin";
			Class_References.hik_password = Class_References.DevicePW;
			string str_ip = Class_References.CurrentIP;
			string str_name = Class_References.hik_login_name;
			string str_pass = Class_References.hik_password;
			string str_port = Class_References.hik_port;



			struLoginInfo.sDeviceAddress = str_ip;
			struLoginInfo.sUserName = str_name;
			struLoginInfo.sPassword = str_pass;
			// If hik_port does not parse as a 16-bit number, TryParse leaves wPort at 0.
			UInt16.TryParse(str_port, out struLoginInfo.wPort);

			Class_References.m_UserID = CHCNetSDK.NET_DVR_Login_V40(ref struLoginInfo, ref struDeviceInfoV40);

			this.Dispatcher.Invoke(() =>
			{
				if (Class_References.m_UserID > -1)
				{
					txt_status.Text = "Online";
					// Get_SerialNo fills Class_References.SerialNo, which is then shown and
					// checked by Check_SerialNo, in that order.
					Get_SerialNo();

					Console.WriteLine("After get serial no");
					txt_SerialNo.Text = Class_References.SerialNo;


					Check_SerialNo();
					Console.WriteLine("After check serial no");
					Class_Time.SetTime();

				}
				else
				{
					// Fail, error code can be obtained by NET_DVR_GetLastError.
					UInt32 i = CHCNetSDK.NET_DVR_GetLastError();
					if (i == 1) //User name or passowrd error!
					{
						txt_status.Text = "user name or password error!";
						txt_SerialNo.Text = "";
						if (1 == struDeviceInfoV40.bySupportLock)
						{
							String str = String.Format("Left {0} try opportunity", struDeviceInfoV40.byRetryLoginTime);

							txt_SerialNo.Text = "";
							MessageBox.Show(str);
						}
					}
					else if (i == 153) //locked
					{
						if (1 == struDeviceInfoV40.bySupportLock)
						{
							String str = String.Format("user is locked, the remaining lock time is {0}", struDeviceInfoV40.dwSurplusLockTime);
							txt_SerialNo.Text = "";
							MessageBox.Show(str);
						}

					}
					else
					{
						txt_status.Text = "No Connection";
						txt_SerialNo.Text = "";

						Class_References.Act_DT = DateTime.Now.ToString();
						Class_References.Act_Description = "No network connection with " + txt_ReaderName.Text + " available";
						Class_References.valid_Login = false;

						Show_Activity();

					}
				}
			}, System.Windows.Threading.DispatcherPriority.Background);
			Console.WriteLine("Log in Done");
		}

        /// <summary>
        /// Login path for TYPE 31 readers. It awaits Class_HIDFace.LoginAsync and GetReaderInfo,
        /// then shows and checks Class_References.SerialNo as it stands after those calls.
        /// txt_status is set to "Online" without checking the login result.
        /// </summary>
        private async void Login_InfoHID()
        {
            await FendaRio.Classes.Class_HIDFace.LoginAsync();
            txt_status.Text = "Online";
            await FendaRio.Classes.Class_HIDFace.GetReaderInfo();

            Console.WriteLine("After get serial no");
            txt_SerialNo.Text = Class_References.SerialNo;


            Check_SerialNo();
        }

        /// <summary>
        /// Asks the logged-in reader for its card count through ISAPI "CardInfo/Count" and shows
        /// the number in lbl_UserCount and DeviceUserCount. A failed call shows 0.
        /// </summary>
        public void GetDeviceUsersCount()
        {
            CHCNetSDK2.NET_DVR_XML_CONFIG_OUTPUT struOutputParam;

            string request = "GET /ISAPI/AccessControl/CardInfo/Count?format=json";

            CHCNetSDK2.NET_DVR_XML_CONFIG_INPUT struInputParam = new CHCNetSDK2.NET_DVR_XML_CONFIG_INPUT();
            struInputParam.dwSize = (uint)Marshal.SizeOf(struInputParam);
            struInputParam.lpRequestUrl = Marshal.StringToHGlobalAnsi(request);
            struInputParam.dwRequestUrlLen = (uint)request.Length;
            struOutputParam = new CHCNetSDK2.NET_DVR_XML_CONFIG_OUTPUT();
            struOutputParam.dwSize = (uint)Marshal.SizeOf(struInputParam);
            struOutputParam.lpOutBuffer = Marshal.AllocHGlobal(3145728);
            struOutputParam.dwOutBufferSize = 3145728;
            struOutputParam.lpStatusBuffer = Marshal.AllocHGlobal(16384);
            struOutputParam.dwStatusSize = 16384;
            if (!CHCNetSDK2.NET_DVR_STDXMLConfig(Class_References.m_UserID, ref struInputParam, ref struOutputParam))
            {
                Console.WriteLine("No Connection " + CHCNetSDK2.NET_DVR_GetLastError().ToString());
                lbl_UserCount.Content = "0";
                Class_References.DeviceUserCount = 0;
            }
            else
            {
                this.Dispatcher.Invoke(() =>
                {
                    string strResult = Marshal.PtrToStringAnsi(struOutputParam.lpOutBuffer);
                    // Takes the text from the last ':' up to the next '}'. For a reply ending in
                    // ":25}}", tail is ":25}}" and its '}' is at 3, so Substring gives ":25". The
                    // regexes then remove non-printable bytes and the colon, leaving "25".
                    int colonPos = strResult.LastIndexOf(":");
                    string tail = strResult.Substring(colonPos);
                    string countText = strResult.Substring(colonPos, tail.IndexOf("}"));
                    countText = Regex.Replace(countText, @"[^\x20-\x7F]", "");
                    countText = Regex.Replace(countText, @":", "");

                    lbl_UserCount.Content = countText;
                    Class_References.DeviceUserCount = Convert.ToInt32(countText);
                }, System.Windows.Threading.DispatcherPriority.Background);
            }

            Marshal.FreeHGlobal(struInputParam.lpRequestUrl);
            Marshal.FreeHGlobal(struOutputParam.lpOutBuffer);
            Marshal.FreeHGlobal(struOutputParam.lpStatusBuffer);
        }

        /// <summary>
        /// Rebuilds TBL_LoadUsers as the valid users allowed at the current reader. A user is
        /// allowed when its AREA_GRP equals an area group of the reader or when its REFERENCE is a
        /// CARD_REF in TBL_MultiGRPUsers. Each user is added at most once. If TBL_SW3AreaGR is
        /// empty, the inner loop never runs and no user is added, even one that is in a
        /// multi-group.
        /// </summary>
        public void Users_ToUpload()
        {
            UpdateUsersTable();

            TBL_LoadUsers.Clear();
            // TBL_LoadUsers becomes a new empty table with the ValidUsers schema, which drops the
            // PHOTO and PH_CELL columns the card-holder clone had.
            TBL_LoadUsers = TBL_SW3ValidUsers.Clone();

            foreach (DataRow dr in TBL_SW3ValidUsers.Rows)
            {
                // Overwritten on every user, so after the loop load_cardID holds the last valid
                // user's REFERENCE.
                Class_References.load_cardID = Convert.ToInt32(dr["REFERENCE"]);

                try
                {

                    foreach (DataRow dr1 in TBL_SW3AreaGR.Rows)
                    {
                        if (Convert.ToInt32(dr1[1]) == Convert.ToInt32(dr["AREA_GRP"]))
                        {
                            TBL_LoadUsers.Rows.Add(dr.ItemArray);
                            break;
                        }
                        // Does not depend on dr1. When the first area row does not match, this
                        // check decides for the user. If it fails, the later area rows are still
                        // compared.
                        var exists = TBL_MultiGRPUsers.Select().ToList().Exists(row => Convert.ToInt32(row["CARD_REF"]) == Class_References.load_cardID);
                        if (exists == true)
                        {
                            TBL_LoadUsers.Rows.Add(dr.ItemArray);
                            break;
                        }
                    }
                }
                catch
                {
                    // A DBNull or non-numeric AREA_GRP or REFERENCE shows this message for that
                    // user, and the loop goes on with the next one.
                    MessageBox.Show("Area Group error for record " + Class_References.load_cardID.ToString(),
                      "User Error",
                      MessageBoxButton.OK,
                      MessageBoxImage.Hand);
                }
            }
            this.Dispatcher.Invoke(() =>
            {
                lbl_total.Content = TBL_LoadUsers.Rows.Count.ToString();
            }, System.Windows.Threading.DispatcherPriority.Background);

            if (Class_References.DisplayUsers == "Authorized")
            {
                Display_Authorized();
            }
        }

        /// <summary>
        /// Fills TBL_SW3ValidUsers with users that have STATUS 1, REFERENCE &gt; 0 and a non-null
        /// CM_PHOTO. SQL users come straight from CARD_DATA. Access users are filtered from the
        /// in-memory TBL_SW3cardDB into a new table keyed on REFERENCE.
        /// </summary>
        private void UpdateUsersTable()
        {
            if (Class_References.DB_Type == "SQL")
            {
                string sConnectionString = "Server=" + Class_References.DB_SQLInstanceName + ";Database=DB_SOLNOVAN_DATA;Uid=SOLNOVAN;Pwd=<password>" + ";Connect Timeout=10" + ";User Instance=false" + ";";
                ConnectionSQL_SW3cardDB.ConnectionString = sConnectionString;
                ConnectionSQL_SW3cardDB.Open();
                TBL_SW3ValidUsers.Clear();
                AdapterSQL_SW3cardDB = new SqlDataAdapter("SELECT DISTINCT REFERENCE, NAME, FIRST_NAMES, CARD_NUM, STATUS, AREA_GRP, CM_PHOTO FROM CARD_DATA WHERE REFERENCE > 0 AND STATUS = 1 AND CM_PHOTO IS NOT NULL", ConnectionSQL_SW3cardDB);
                BuilderSQL_SW3cardDB = new SqlCommandBuilder(AdapterSQL_SW3cardDB);
                AdapterSQL_SW3cardDB.Fill(TBL_SW3ValidUsers);
                ConnectionSQL_SW3cardDB.Close();
            }
            else
            {
                try
                {
                    // Replaces the table object, so anything still holding the old reference keeps
                    // the old rows.
                    TBL_SW3ValidUsers = new DataTable();
                    TBL_SW3ValidUsers.Columns.Add("REFERENCE", typeof(int));
                    TBL_SW3ValidUsers.Columns.Add("NAME", typeof(string));
                    TBL_SW3ValidUsers.Columns.Add("FIRST_NAMES", typeof(string));
                    TBL_SW3ValidUsers.Columns.Add("CARD_NUM", typeof(string));
                    TBL_SW3ValidUsers.Columns.Add("STATUS", typeof(int));
                    TBL_SW3ValidUsers.Columns.Add("AREA_GRP", typeof(int));
                    TBL_SW3ValidUsers.Columns.Add("CM_PHOTO", typeof(string));

				    // With REFERENCE as primary key, a duplicate REFERENCE throws
				    // ConstraintException. The catch below then stops the copy and keeps only the
				    // rows added before it.
				    TBL_SW3ValidUsers.PrimaryKey = new DataColumn[] { TBL_SW3ValidUsers.Columns["REFERENCE"] };

					foreach (DataColumn dr in TBL_SW3ValidUsers.Columns)
					{
						Console.WriteLine(dr.ColumnName.ToString());
					}

					// Field<int> throws InvalidCastException on DBNull or when a column is not
					// Int32. The catch below logs it and leaves the table partly filled.
					var filteredResult = TBL_SW3cardDB.AsEnumerable()
						.Where(row => row.Field<int>("STATUS") == 1) 
						.Where(row => row.Field<int>("REFERENCE") > 0) 
						.Where(row => row.Field<string>("CM_PHOTO") != null)
						.Select(row => new 
						{ 
							Reference = row.Field<int>("REFERENCE"),
							Name=row.Field<string>("NAME"),
							FirstNames=row.Field<string>("FIRST_NAMES"),
							CardNum=row.Field<string>("CARD_NUM"),
							Status = row.Field<int>("STATUS"),
							AreaGrp=row.Field<int>("AREA_GRP"),
							CmPhoto=row.Field<string>("CM_PHOTO")
						})
						;


                    foreach(var obj in filteredResult)
					{
                        TBL_SW3ValidUsers.Rows.Add(new object[] { obj.Reference, obj.Name, obj.FirstNames, obj.CardNum, obj.Status, obj.AreaGrp, obj.CmPhoto});
					
					}
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

				}
            Console.WriteLine(TBL_SW3ValidUsers.Rows.Count.ToString());
        }

        /// <summary>
        /// Fills TBL_SerialNo from SERIALNUMBER in DB_Softwin3Path\database\access.mdb on the
        /// dispatcher, and builds the command builder for that adapter. A failure shows a message
        /// and raises Evn_Close_Program for the host to end the program.
        /// </summary>
        private void Load_Serial_Access()
        {
            this.Dispatcher.Invoke(() =>
            {
                try
                {

                    // Changing ConnectionString requires a closed connection, so a connection left
                    // open is closed first.
                    if (OLEConnection_SerialNo.State.ToString() == "Open") { OLEConnection_SerialNo.Close(); }


                    string fullSW3Serial_path = Class_References.DB_Softwin3Path + "\\database\\access.mdb";
                    OLEConnection_SerialNo.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + fullSW3Serial_path + ";" + "Persist Security Info=False";


                    OLEConnection_SerialNo.Open();
                    TBL_SerialNo.Clear();
                    Adapter_SerialNo = new OleDbDataAdapter("SELECT * FROM SERIALNUMBER", OLEConnection_SerialNo);
                    Builder_SerialNo = new OleDbCommandBuilder(Adapter_SerialNo);
                    Adapter_SerialNo.Fill(TBL_SerialNo);
                    OLEConnection_SerialNo.Close();
                }
                catch
                {
                    OLEConnection_SerialNo.Close();


                    System.Windows.MessageBox.Show("Incorrect Softwin3 Software version\r\nor Serial number table not found\r\nProgram will terminate!", 
                        "Error",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Hand);
                    Evn_Close_Program();
                }
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Fills TBL_SW3fpDB from FP_READER in DB_Softwin3Path\database\access.mdb. It rebuilds the
        /// reader grid, capped at maxBio, and adds a "name|IP" entry per listed reader to cam_list.
        /// Every listed reader starts as "Off-Line" until the next timer round pings it. A missing
        /// file shows a message and leaves the grid as it was.
        /// </summary>
        private void Load_SW3FPDB_Access()
        {
            try
            {
                // ------- Softwin3 Database 
                if (File.Exists(Class_References.DB_Softwin3Path + "\\database\\access.mdb") == true)
                {
                    string fullSW3FP_path = Class_References.DB_Softwin3Path + "\\database\\access.mdb";
                    OLEConnection_SW3fpDB.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + fullSW3FP_path + ";" + "Persist Security Info=False";
                    OLEConnection_SW3fpDB.Open();
                    TBL_SW3fpDB.Clear();
                    Console.WriteLine("Wat is Max Bio .... - " + Class_References.maxBio.ToString());
                    Adapter_SW3fpDB = new OleDbDataAdapter("SELECT * FROM FP_READER WHERE IP_ADDR IS NOT NULL AND TYPE = 30 OR TYPE = 31", OLEConnection_SW3fpDB);
                    Adapter_SW3fpDB.Fill(TBL_SW3fpDB);
                    OLEConnection_SW3fpDB.Close();

                    DataGrid_Readers.Items.Clear();
                    Binding myBinding2 = new Binding("SelectedItem.REFERENCE");
                    myBinding2.Source = TBL_SW3fpDB;
                    txt_ReaderName.SetBinding(TextBox.TextProperty, myBinding2);
                    // #### Reader count ###############################################
                    countBio = TBL_SW3fpDB.Rows.Count;
                    int countmax = 0;
                    // Same cap as the SQL loader. For example, maxBio 2 with 5 readers lists 2 and
                    // maxBio 8 with 5 readers lists 5.
                    if (Class_References.maxBio < countBio)
                    {
                        countmax = Class_References.maxBio;
                    }
                    else
                    {
                        countmax = countBio;
                    }
                    // ---------------------------------------------

                    Class_References.cam_list.Clear();

                    for (int i = 0; i < countmax; i++)
                    {
                        DataRow dr = TBL_SW3fpDB.Rows[i];

                        int Ref = Convert.ToInt32(dr["REFERENCE"]);
                        string Name = dr["NAME"].ToString();
                        string IP = dr["IP_ADDR"].ToString();
                        string jsonSub = "Off-Line";
                        Class_References.cam_list.Add(Name + "|" + IP);
                        var dataFinal = new List<MyDataObject>();
                        dataFinal.Clear();
                        dataFinal.Add(new MyDataObject
                        {
                            REFERENCE = Ref,
                            NAME = Name,
                            IP_ADDR = IP,
                            STATUS = jsonSub
                        });
                        Class_References.IP_List.Add(IP);
                        DataGrid_Readers.Items.Add(dataFinal);
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Softwin3 folder not accessable\nPlease make sure Softwin3 folder exists",
                    "Folder Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                    return;

                }


            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Softwin3 database Error\n" + e,
                                   "Error",
                                   MessageBoxButton.OK,
                                   MessageBoxImage.Hand);
            }
        }
        // Access/SQL
        private void Load_SW3cardDB_Access()
        {
            stack_activity.Height = 130;
            lv_list_data.Height = 113;
            dock_Data.Visibility = Visibility.Visible;
            try
            {
                string fullSW3boaCard_path = Class_References.DB_Softwin3Path + "\\database\\card.mdb";
                OLEConnection_SW3cardDB.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + fullSW3boaCard_path + ";" + "Persist Security Info=False";
                OLEConnection_SW3cardDB.Open();
                TBL_SW3cardDB.Clear();
                // TBL_AllDBUsers is only emptied here. The SELECT fills TBL_SW3cardDB alone.
                TBL_AllDBUsers.Clear();
                Adapter_SW3cardDB = new OleDbDataAdapter("SELECT DISTINCT REFERENCE, NAME, FIRST_NAMES, CARD_NUM, STATUS, AREA_GRP, TIME_GRP, CM_PHOTO, PHOTO, PH_CELL FROM CARD_DATA WHERE REFERENCE > 0", OLEConnection_SW3cardDB);
                Builder_SW3cardDB = new OleDbCommandBuilder(Adapter_SW3cardDB);
                Adapter_SW3cardDB.Fill(TBL_SW3cardDB);
                // Cloning gives TBL_LoadUsers the full card schema, including PHOTO and PH_CELL,
                // until Users_ToUpload replaces it.
                TBL_LoadUsers = TBL_SW3cardDB.Clone();
                Console.WriteLine(TBL_LoadUsers.Rows.Count.ToString());

                view = TBL_SW3cardDB.DefaultView;
                view.Sort = "REFERENCE ASC";
                cmb_SW3_UserName.ItemsSource = TBL_SW3cardDB.DefaultView;
                cmb_SW3_UserName.DisplayMemberPath = TBL_SW3cardDB.Columns["NAME"].ToString();
                cmb_SW3_UserName.SelectedValuePath = TBL_SW3cardDB.Columns["NAME"].ToString();
                cmb_SW3_UserName.SelectedIndex = -1;

                Binding myBinding = new Binding("SelectedItem.NAME");
                myBinding.Source = cmb_SW3_UserName;
                txt_Name.SetBinding(TextBox.TextProperty, myBinding);

                Binding myBinding1 = new Binding("SelectedItem.FIRST_NAMES");
                myBinding1.Source = cmb_SW3_UserName;
                txt_FirstName.SetBinding(TextBox.TextProperty, myBinding1);

                Binding myBinding2 = new Binding("SelectedItem.REFERENCE");
                myBinding2.Source = cmb_SW3_UserName;
                txt_EmployID.SetBinding(TextBox.TextProperty, myBinding2);

                Binding myBinding3 = new Binding("SelectedItem.CARD_NUM");
                myBinding3.Source = cmb_SW3_UserName;
                txt_CardNo.SetBinding(TextBox.TextProperty, myBinding3);

                Binding myBinding4 = new Binding("SelectedItem.CM_PHOTO");
                myBinding4.Source = cmb_SW3_UserName;
                txt_PhotoPath.SetBinding(TextBox.TextProperty, myBinding4);

                Binding myBinding5 = new Binding("SelectedItem.AREA_GRP");
                myBinding5.Source = cmb_SW3_UserName;
                txt_Valid.SetBinding(TextBox.TextProperty, myBinding5);
                OLEConnection_SW3cardDB.Close();
            }
            catch
            {
                MessageBox.Show("Error connecting to database\nMake sure Softwin3 path is correct.",
                                   "Database Error",
                                   MessageBoxButton.OK,
                                   MessageBoxImage.Hand);
            }
            this.Cursor = Cursors.Arrow;

        }

        /// <summary>
        /// Right-clicking the reader that is already current runs Get_Reader_Info again, which logs
        /// in and refreshes the counts and the authorized list. A right-click on any other row does
        /// nothing.
        /// </summary>
        private async void DataGrid_Readers_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (DataGrid_Readers.SelectedIndex == Class_References.CurReaderRef)
            {

                await Get_Reader_Info();



            }
            }



        /// <summary>
        /// Reloads serial keys, readers and card holders from the Access sources, in the same order
        /// as the constructor.
        /// </summary>
        private void update_Data_Evn()
        {
            Load_Serial_Access();
            Load_SW3FPDB_Access();
            Load_SW3cardDB_Access();
        }

        /// <summary>
        /// Reads the device configuration from the logged-in reader and keeps the last 9 printable
        /// characters of its serial in Class_References.SerialNo. For example, cleaned text
        /// "ABC1234567890" (13 characters) starts at index 4 and gives "234567890". A failed call
        /// leaves SerialNo as it was.
        /// </summary>
        private void Get_SerialNo()
        {
            UInt32 dwReturned = 0;

            //---------------Get serial no----------------------

            int dwSize = 0;
            dwSize = Marshal.SizeOf(m_struDeviceCfg);
            IntPtr ptrDeviceCfg = Marshal.AllocHGlobal(dwSize);
            Marshal.StructureToPtr(m_struDeviceCfg, ptrDeviceCfg, false);

            bool bRet = NetSDK.NET_DVR_GetDVRConfig(Class_References.m_UserID, NetSDK.NET_DVR_GET_DEVICECFG_V40, -1, ptrDeviceCfg, (uint)dwSize, ref dwReturned);
            if (!bRet)
            {
            }
            else
            {
                m_struDeviceCfg = (NetSDK.NET_DVR_DEVICECFG_V40)Marshal.PtrToStructure(ptrDeviceCfg, typeof(NetSDK.NET_DVR_DEVICECFG_V40));
                string devSerialNo = System.Text.Encoding.UTF8.GetString(m_struDeviceCfg.sSerialNumber);

                // Keeps only characters 0x20–0x7F, which removes the NUL padding of the fixed-size
                // byte array. Fewer than 9 characters left gives a negative start and Substring
                // throws.
                string serial_clean = Regex.Replace(devSerialNo, @"[^\x20-\x7F]", "");
                int serialLen = serial_clean.Length - 9;
                Class_References.SerialNo = serial_clean.Substring(serialLen, 9);

 

  
            }
            Marshal.FreeHGlobal(ptrDeviceCfg);
        }

        /// <summary>
        /// Returns the last five characters, for example "234567890" gives "67890". A string
        /// shorter than five characters makes Substring throw.
        /// </summary>
        public static string HIKvisionSerial(string str)
        {
            var serialString = str.Substring(str.Length - 5, 5);


            return serialString;
        }

        /// <summary>
        /// Turns each pair of hex digits into one character, for example "4142" gives "AB". With an
        /// odd length or a bad pair the exception is swallowed and the characters decoded so far
        /// are returned. Null or empty input returns null.
        /// </summary>
        public static string HEX2ASCII(string hex)
        {
            string res = string.Empty;

            if (!string.IsNullOrEmpty(hex))
            {
                try
                {
                    for (int i = 0; i < hex.Length; i += 2)
                    {
                        string hexChar = hex.Substring(i, 2);
                        int decValue = Convert.ToInt32(hexChar, 16);
                        char charValue = (char)decValue;
                        res += charValue.ToString();
                    }
                }
                catch (Exception e)
                {
                }

                return res;
            }
            else
                return null;
        }
        /// <summary>
        /// Checks Class_References.SN_Key against SerialNo. The key goes from hex to ASCII Base64
        /// text, then to bytes; each byte is XORed with 0xE2, and the result is read as UTF-8. The
        /// key matches when that text equals the last five characters of the serial. Any exception
        /// leaves the text empty, which counts as no match.
        /// </summary>
        public static bool matchSerialkey()
        {
            bool result;

            string sn = "";
            string sn_key = "";
            try
            {
                byte[] data = System.Convert.FromBase64String(HEX2ASCII(Class_References.SN_Key));
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] ^= 0xE2;
                }

                sn = System.Text.Encoding.UTF8.GetString(data);
                sn_key = HIKvisionSerial(Class_References.SerialNo);
            }
            catch
            {
            }

            if (string.IsNullOrEmpty(sn) || (sn != sn_key))
            {
                result = false;
            }
            else
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Appends the current Act_DT and Act_Description to the activity list on the dispatcher
        /// and scrolls toward the end. Callers must set both fields before each call.
        /// </summary>
        public void Show_Activity()
        {
            this.Dispatcher.Invoke(() =>
            {
                lv_list_data.Items.Add(new ActivityFilter { DT = Class_References.Act_DT, Description = Class_References.Act_Description});
                lv_list_data.SelectedIndex = lv_list_data.Items.Count;
                lv_list_data.ScrollIntoView(lv_list_data.SelectedItem);
 
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        private void lv_list_data_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            cm = new ContextMenu();

        }

        private void OnOpened(object sender, RoutedEventArgs e)
        {
        }

        private void OnClosed(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Empties the activity list. The Act_* fields are not touched.
        /// </summary>
        private void mnu_clear_Click(object sender, RoutedEventArgs e)
        {
            lv_list_data.Items.Clear();
        }

        /// <summary>
        /// Binds the combo box to TBL_LoadUsers sorted by REFERENCE and selects the first user.
        /// With no authorized users it leaves the combo box empty and unbound. Above 1000 entries
        /// the combo box is disabled, so the search box is the way to narrow the list.
        /// </summary>
        private void Display_Authorized()
        {
            cmb_SW3_UserName.ItemsSource = null;

            if (TBL_LoadUsers.Rows.Count > 0)
            {
                view = TBL_LoadUsers.DefaultView;
                view.Sort = "REFERENCE ASC";
                cmb_SW3_UserName.ItemsSource = TBL_LoadUsers.DefaultView;
                cmb_SW3_UserName.DisplayMemberPath = TBL_LoadUsers.Columns["NAME"].ToString();
                cmb_SW3_UserName.SelectedValuePath = TBL_LoadUsers.Columns["NAME"].ToString();
                cmb_SW3_UserName.SelectedIndex = 0;

                Binding myBinding = new Binding("SelectedItem.NAME");
                myBinding.Source = cmb_SW3_UserName;
                txt_Name.SetBinding(TextBox.TextProperty, myBinding);

                Binding myBinding1 = new Binding("SelectedItem.FIRST_NAMES");
                myBinding1.Source = cmb_SW3_UserName;
                txt_FirstName.SetBinding(TextBox.TextProperty, myBinding1);

                Binding myBinding2 = new Binding("SelectedItem.REFERENCE");
                myBinding2.Source = cmb_SW3_UserName;
                txt_EmployID.SetBinding(TextBox.TextProperty, myBinding2);

                Binding myBinding3 = new Binding("SelectedItem.CARD_NUM");
                myBinding3.Source = cmb_SW3_UserName;
                txt_CardNo.SetBinding(TextBox.TextProperty, myBinding3);

                Binding myBinding4 = new Binding("SelectedItem.CM_PHOTO");
                myBinding4.Source = cmb_SW3_UserName;
                txt_PhotoPath.SetBinding(TextBox.TextProperty, myBinding4);

                Binding myBinding5 = new Binding("SelectedItem.AREA_GRP");
                myBinding5.Source = cmb_SW3_UserName;
                txt_Valid.SetBinding(TextBox.TextProperty, myBinding5);

                lbl_total1.Content = cmb_SW3_UserName.Items.Count.ToString();
                if (cmb_SW3_UserName.Items.Count > 1000)
                {
                    cmb_SW3_UserName.IsEnabled = false;
                }
                else
                {
                    cmb_SW3_UserName.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Binds the combo box to every card holder and applies the same 1000-entry limit. It uses
        /// the shared DefaultView, so any RowFilter left by filter_users still applies.
        /// </summary>
        private void Display_All()
        {
            cmb_SW3_UserName.ItemsSource = null;
            view = TBL_SW3cardDB.DefaultView;
            view.Sort = "REFERENCE ASC";
            cmb_SW3_UserName.ItemsSource = TBL_SW3cardDB.DefaultView;
            cmb_SW3_UserName.DisplayMemberPath = TBL_SW3cardDB.Columns["NAME"].ToString();
            cmb_SW3_UserName.SelectedValuePath = TBL_SW3cardDB.Columns["NAME"].ToString();
            cmb_SW3_UserName.SelectedIndex = 0;

            Binding myBinding = new Binding("SelectedItem.NAME");
            myBinding.Source = cmb_SW3_UserName;
            txt_Name.SetBinding(TextBox.TextProperty, myBinding);

            Binding myBinding1 = new Binding("SelectedItem.FIRST_NAMES");
            myBinding1.Source = cmb_SW3_UserName;
            txt_FirstName.SetBinding(TextBox.TextProperty, myBinding1);

            Binding myBinding2 = new Binding("SelectedItem.REFERENCE");
            myBinding2.Source = cmb_SW3_UserName;
            txt_EmployID.SetBinding(TextBox.TextProperty, myBinding2);

            Binding myBinding3 = new Binding("SelectedItem.CARD_NUM");
            myBinding3.Source = cmb_SW3_UserName;
            txt_CardNo.SetBinding(TextBox.TextProperty, myBinding3);

            Binding myBinding4 = new Binding("SelectedItem.CM_PHOTO");
            myBinding4.Source = cmb_SW3_UserName;
            txt_PhotoPath.SetBinding(TextBox.TextProperty, myBinding4);

            Binding myBinding5 = new Binding("SelectedItem.AREA_GRP");
            myBinding5.Source = cmb_SW3_UserName;
            txt_Valid.SetBinding(TextBox.TextProperty, myBinding5);
            lbl_total1.Content = cmb_SW3_UserName.Items.Count.ToString();

            if (cmb_SW3_UserName.Items.Count > 1000)
            {
                cmb_SW3_UserName.IsEnabled = false;
            }
            else
            {
                cmb_SW3_UserName.IsEnabled = true;
            }

        }

        /// <summary>
        /// Saves "All" in the registry and shows every card holder. filter_users treats "All" the
        /// same as "DBAll".
        /// </summary>
        private void chk_All_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            if ((bool)chk_All.IsChecked)
            {
                Reg_Save.SetValue("DisplayUsers", "All");
                Class_References.DisplayUsers = "All";

                chk_Authorized.IsChecked = false;
                chk_DBAll.IsChecked = false;
                Display_All();
                filter_users();

                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Switches to authorized users only. A reader must be selected first; otherwise the choice
        /// reverts to DBAll. Get_Reader_Info is not awaited before the list is shown and filtered.
        /// </summary>
        private void chk_Authorized_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;

            if ((bool)chk_Authorized.IsChecked)
            {
                if (DataGrid_Readers.SelectedIndex == -1)
                {
                    MessageBox.Show("Please select reader to continue",
                         "Select Reader",
                         MessageBoxButton.OK,
                         MessageBoxImage.Information);
                    chk_DBAll.IsChecked = true;
                    chk_Authorized.IsChecked = false;
                    this.Cursor = Cursors.Arrow;
                    return;
                }
                Get_Reader_Info();
                Reg_Save.SetValue("DisplayUsers", "Authorized");
                Class_References.DisplayUsers = "Authorized";
                chk_All.IsChecked = false;
                chk_DBAll.IsChecked = false;
                Display_Authorized();
                filter_users();
                this.Cursor = Cursors.Arrow;
            }

        }

        /// <summary>
        /// Saves "DBAll" and refilters over all card holders. Unlike the other two boxes, it does
        /// not rebind first.
        /// </summary>
        private void chk_DBAll_Click(object sender, RoutedEventArgs e)
        {
            if ((bool)chk_DBAll.IsChecked)
            {
                chk_All.IsChecked = false;
                chk_Authorized.IsChecked = false;
                Reg_Save.SetValue("DisplayUsers", "DBAll");
                Class_References.DisplayUsers = "DBAll";
                filter_users();
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Refilters on every keystroke. Dispatcher.Invoke passes exceptions from filter_users back
        /// to this caller, where they are swallowed, for example non-numeric text in a numeric
        /// search.
        /// </summary>
        private void txt_search_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    filter_users();
                }, System.Windows.Threading.DispatcherPriority.Background);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Rebinds the combo box to a filtered view of the table chosen by DisplayUsers. In
        /// "Authorized" mode with no users it only shows 0. The RowFilter stays on the shared
        /// DefaultView after this method returns.
        /// </summary>
        private void filter_users()
        {
            cmb_SW3_UserName.ItemsSource = null;

            DataView filteredView;
            DataTable GridData;
            if (Class_References.DisplayUsers == "DBAll")
            {
                filteredView = TBL_SW3cardDB.DefaultView;
                GridData = TBL_SW3cardDB;
            }
            else if (Class_References.DisplayUsers == "All")
            {
                filteredView = TBL_SW3cardDB.DefaultView;
                GridData = TBL_SW3cardDB;
            }
            else
            {
                if (TBL_LoadUsers.Rows.Count > 0)
                {
                    filteredView = TBL_LoadUsers.DefaultView;
                    GridData = TBL_LoadUsers;
                }
                else
                {
                    lbl_total1.Content = "0";
                    return;
                }
            }
            Console.WriteLine("Filter data count = " + GridData.Rows.Count.ToString());
            filteredView.Sort = "REFERENCE ASC";
            if (Class_References.SearchField == "REFERENCE" || Class_References.SearchField == "CARD_NUM")
            {
                // An empty search on a numeric field filters NAME LIKE '%%', which matches every
                // row whose NAME is not null.
                if (string.IsNullOrEmpty(txt_search.Text))
                {
                    filteredView.RowFilter = "[NAME] LIKE '%" + txt_search.Text + "%'";
                }
                else
                {
                    // The search text is turned into a number and then into a quoted literal. For
                    // example, "0042" gives CARD_NUM = '42', so a text card number stored with
                    // leading zeros does not match. Non-numeric text throws a FormatException.
                    int x = Convert.ToInt32(txt_search.Text);
                    filteredView.RowFilter = Class_References.SearchField + " = '" + x.ToString() + "'";
                }

            }
            else
            {
                if (!string.IsNullOrEmpty(txt_search.Text))
                {
                    // Text fields use a contains match on the field named in SearchField.
                    filteredView.RowFilter = "[" + Class_References.SearchField + "] LIKE '%" + txt_search.Text + "%'";
                }
                else
                {
                    filteredView.RowFilter = string.Empty;
                }
            }

            cmb_SW3_UserName.ItemsSource = filteredView;
            cmb_SW3_UserName.DisplayMemberPath = GridData.Columns["NAME"].ToString();
            cmb_SW3_UserName.SelectedValuePath = GridData.Columns["NAME"].ToString();
            cmb_SW3_UserName.SelectedIndex = 0;

            Binding myBinding = new Binding("SelectedItem.NAME");
            myBinding.Source = cmb_SW3_UserName;
            txt_Name.SetBinding(TextBox.TextProperty, myBinding);

            Binding myBinding1 = new Binding("SelectedItem.FIRST_NAMES");
            myBinding1.Source = cmb_SW3_UserName;
            txt_FirstName.SetBinding(TextBox.TextProperty, myBinding1);

            Binding myBinding2 = new Binding("SelectedItem.REFERENCE");
            myBinding2.Source = cmb_SW3_UserName;
            txt_EmployID.SetBinding(TextBox.TextProperty, myBinding2);

            Binding myBinding3 = new Binding("SelectedItem.CARD_NUM");
            myBinding3.Source = cmb_SW3_UserName;
            txt_CardNo.SetBinding(TextBox.TextProperty, myBinding3);

            Binding myBinding4 = new Binding("SelectedItem.CM_PHOTO");
            myBinding4.Source = cmb_SW3_UserName;
            txt_PhotoPath.SetBinding(TextBox.TextProperty, myBinding4);

            Binding myBinding5 = new Binding("SelectedItem.AREA_GRP");
            myBinding5.Source = cmb_SW3_UserName;
            txt_Valid.SetBinding(TextBox.TextProperty, myBinding5);
            lbl_total1.Content = cmb_SW3_UserName.Items.Count.ToString();

            // Same 1000-entry limit as the Display methods: larger result sets disable the combo
            // box until the search narrows them.
            if (cmb_SW3_UserName.Items.Count > 1000)
            {
                cmb_SW3_UserName.IsEnabled = false;
            }
            else
            {
                cmb_SW3_UserName.IsEnabled = true;
            }

        }

        /// <summary>
        /// Double-clicking a field makes it the search field, saves the choice in the registry, and
        /// updates the label. NAME is labelled "Search Surname" here and FIRST_NAMES "Search Name".
        /// </summary>
        private void txt_EmployID_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            lbl_SearchField.Content = "Search Xref";
            Reg_Save.SetValue("SearchField", "REFERENCE");
            Class_References.SearchField = "REFERENCE";
        }

        private void txt_Name_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            lbl_SearchField.Content = "Search Surname";
            Reg_Save.SetValue("SearchField", "NAME");
            Class_References.SearchField = "NAME";
        }

        private void txt_CardNo_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            lbl_SearchField.Content = "Search Card No";
            Reg_Save.SetValue("SearchField", "CARD_NUM");
            Class_References.SearchField = "CARD_NUM";
        }

        private void txt_FirstName_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            lbl_SearchField.Content = "Search Name";
            Reg_Save.SetValue("SearchField", "FIRST_NAMES");
            Class_References.SearchField = "FIRST_NAMES";
        }

        /// <summary>
        /// Sends the fixed message "T3xx|xxxxxx|" to the server.
        /// </summary>
        private void btn_test_Click(object sender, RoutedEventArgs e)
        {
            ClientConnect.Class_Connect.Client_Send_GetReply("T3xx|xxxxxx|");
        }

        /// <summary>
        /// Passes the selected employee ID to the listener through User_Xref, for
        /// UpdateRam_SW3ExtLink.
        /// </summary>
        private void btn_Update_Click(object sender, RoutedEventArgs e)
        {
            Class_References.User_Xref = txt_EmployID.Text;
            Class_SW3Listner.UpdateRam_SW3ExtLink();
        }

        private void txt_EmployID_TextChanged(object sender, TextChangedEventArgs e)
        {

        }



        /// <summary>
        /// Hides the user panel and grows the activity list to nearly the full page. The
        /// card-holder loaders put back the 130 and 113 heights.
        /// </summary>
        private void Show_ActivityOnly()
        {
            dock_Data.Visibility = Visibility.Collapsed;
            stack_activity.Height = 544;
            lv_list_data.Height = 528;
        }

        /// <summary>
        /// SQL counterpart of btn_Update_Click, using UpdateRam_SW3ExtLink_SQL.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Class_References.User_Xref = txt_EmployID.Text;
            Class_SW3Listner.UpdateRam_SW3ExtLink_SQL();
        }

        /// <summary>
        /// Left-pads with zeros to digitCount characters (default 9). Longer strings are returned
        /// unchanged, and null throws.
        /// </summary>
        public static string AddToStartOfString(string s, int digitCount = 9)
        {
            return s.PadLeft(digitCount, '0');
        }

        /// <summary>
        /// Opens a live video window only while the reader status reads "Online". Errors while
        /// creating the window are swallowed.
        /// </summary>
        private void mnuVideo_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            if (txt_status.Text == "Online")
            {
                try
                {
                    Window_Video Win_Con = new Window_Video();
                    Win_Con.Show();
                }
                catch
                {

                }
            }
            else
            {
                this.Cursor = Cursors.Arrow;
              MessageBox.Show("Device is Off-Line\nConnect device and try again",
                      "Device Error",
                      MessageBoxButton.OK,
                      MessageBoxImage.Information);
            }

        }

        /// <summary>
        /// Opens the device-user window for the logged-in reader, only while its status reads
        /// "Online".
        /// </summary>
        private void mnuGetUsers_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            if (txt_status.Text == "Online")
            {
                this.Cursor = Cursors.Arrow;
                Console.WriteLine(Class_References.CurrentIP);
                Window_GetDeviceUsers Win_User = new Window_GetDeviceUsers();
                Win_User.Show();
            }
            else
            {
                this.Cursor = Cursors.Arrow;
                MessageBox.Show("Device is Off-Line\nConnect device and try again",
                        "Device Error",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
            }

        }

        /// <summary>
        /// Sets the time on the current reader through Class_Time.SetTime.
        /// </summary>
        private void mnuConfig_Click(object sender, RoutedEventArgs e)
        {
            Class_Time.SetTime();
        }

        /// <summary>
        /// Puts the arrow cursor back when the video window raises Evn_CursorNormal.
        /// </summary>
        private void CursorNormal()
        {
            {
                this.Cursor = Cursors.Arrow;
            }
        }



        /// <summary>
        /// Shows the snapshot in TempImg.jpg from the application directory and shows the Save
        /// button. OnLoad together with IgnoreImageCache makes sure a newer capture written to the
        /// same file is shown.
        /// </summary>
        private void displayImg()
        {
            btn_SaveImg.Visibility = Visibility.Visible;
            BitmapImage p = new BitmapImage();
            p.BeginInit();
            p.CacheOption = BitmapCacheOption.None;
            p.UriCachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache);
            p.CacheOption = BitmapCacheOption.OnLoad;
            p.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            p.UriSource = new Uri(ApplicationDir + "\\TempImg.jpg");
            p.EndInit();
            pictureBoxFace.Source = p;
        }

        /// <summary>
        /// Copies the snapshot to the photo folder as "&lt;employee ID&gt;.jpg", overwriting any
        /// earlier file. It sends the user with the new photo to the server as "T111" and stores
        /// the path in Card.mdb. The employee ID is padded to five digits, so "42" becomes "00042".
        /// PHOTO and PH_CELL are sent empty when the table lacks those columns, and a REFERENCE not
        /// in TBL_SW3cardDB throws at [0].
        /// </summary>
        private void btn_SaveImg_Click(object sender, RoutedEventArgs e)
        {
            string image_path = ApplicationDir + "\\TempImg.jpg";
            string sw3_image_path = "c:\\Softwin3\\Photo\\" + txt_EmployID.Text + ".jpg";
            File.Copy(image_path, sw3_image_path, true);

            string id_txt = LeadingZero(txt_EmployID.Text);
            DataRow user = TBL_SW3cardDB.Select("REFERENCE = '" + txt_EmployID.Text + "'")[0];
            ClientConnect.Class_Connect.Client_Send_GetReply("T111|" + Class_References.Users_Update_SendLocalIP + "|" + id_txt + "|" + txt_EmployID.Text + "|" + txt_Name.Text + "|"
                + txt_FirstName.Text + "|" + user["AREA_GRP"] + "|" + user["STATUS"] + "|" + txt_CardNo.Text + "|" + (TBL_SW3cardDB.Columns.Contains("PHOTO") ? user["PHOTO"] : "") + "|" + (TBL_SW3cardDB.Columns.Contains("PH_CELL") ? user["PH_CELL"] : "") + "|");
            Save_PhotoInDB();
            btn_SaveImg.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Stores C:\Softwin3\photo\&lt;ID&gt;.jpg as CM_PHOTO for the selected employee in
        /// Card.mdb under the application directory. A connection left open is closed first so the
        /// connection string can be changed.
        /// </summary>
        public void Save_PhotoInDB()
        {
            if (OLEConnection_CARD.State == System.Data.ConnectionState.Open) { OLEConnection_CARD.Close(); }

            string ApplicationDir = AppDomain.CurrentDomain.BaseDirectory;
            string fullSW3_path = ApplicationDir + "\\database\\Card.mdb";
            OLEConnection_CARD.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + fullSW3_path + ";" + "Persist Security Info=False";

            OLEConnection_CARD.Open();

            string fileName = "C:\\Softwin3\\photo\\" + txt_EmployID.Text + ".jpg"; ;

            string commandText = "UPDATE CARD_DATA SET CM_PHOTO = ? WHERE REFERENCE = ?";
            using (OleDbCommand cmd = new OleDbCommand(commandText, OLEConnection_CARD))
            {
                cmd.Parameters.AddWithValue("@CM_PHOTO", fileName);
                cmd.Parameters.AddWithValue("@REFERENCE", txt_EmployID.Text);
                cmd.ExecuteNonQuery();
            }

            OLEConnection_CARD.Close();
        }

        /// <summary>
        /// Left-pads with zeros to digitCount characters (default 5). For example, "7" becomes
        /// "00007".
        /// </summary>
        public static string LeadingZero(string s, int digitCount = 5)
        {
            return s.PadLeft(digitCount, '0');
        }

        /// <summary>
        /// For the reader whose REFERENCE equals BioReaderNo_Trigger, it takes the registry value
        /// named by that reader's IP as the trigger (an empty string when none exists), notifies
        /// the listener, and makes that reader current. It then brings up the "name - IP" video
        /// window, creating it if none is open.
        /// </summary>
        public void Trigger_DisplayCam()
        {
            foreach (DataRow dr in TBL_SW3fpDB.Rows)
            {
                if (dr["REFERENCE"].ToString() == Class_References.BioReaderNo_Trigger.ToString())
                {
                    Class_References.BioIPNo_Trigger = dr["IP_ADDR"].ToString();
                    Class_References.SW3Trig_Trigger = Convert.ToString(Reg_Save.GetValue(Class_References.BioIPNo_Trigger));
                    Class_SW3Listner.Send_Cam_Trig_to_SW3();
                    Class_References.CurrentIP = dr["IP_ADDR"].ToString();
                    Class_References.CurrentReaderName = dr["NAME"].ToString();
                }
            }

            this.Dispatcher.Invoke(() =>
            {
                string childWindow_Name= Class_References.CurrentReaderName+ " - " + Class_References.CurrentIP;

                // Appending empty strings leaves the title unchanged, so this is an exact
                // comparison against "name - IP".
                if (IsChildWindowRunning(childWindow_Name + "" + ""))
                {
                    foreach (Window window in Application.Current.Windows)
                    {
                        if (window.Title == childWindow_Name + "" + "")
                        {
                            window.Activate();
                            break;
                        }
                    }

                }
                else
                {
                  Console.WriteLine("nou by run window");
                    Window_Video Win_Con = new Window_Video();
                    Win_Con.Show();
                    Win_Con.Activate();
                }
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Takes a JPEG capture through Class_CaptureImage when the listener raises
        /// Evn_Cam_Snapshot.
        /// </summary>
        public void Trigger_CaptureImage()
        {
            Class_CaptureImage.JPEG_Capture();
        }

		private void mnuSW3Update_Click(object sender, RoutedEventArgs e)
		{
		}

        private void txt_Name_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

		/// <summary>
		/// Puts the selected user's photo on the clipboard as a file, so it can be pasted as a file
		/// rather than as text.
		/// </summary>
		private void mnu_CopyTemplet_Click(object sender, RoutedEventArgs e)
		{
			CopyFileToClipboard(txt_PhotoPath.Text);
		}

		private void CopyFileToClipboard(string filePath)
		{
			try
			{
				// Create a StringCollection and add the file path to it
				System.Collections.Specialized.StringCollection fileCollection = new System.Collections.Specialized.StringCollection();
				fileCollection.Add(filePath);

				// Copy the file paths to the clipboard
				System.Windows.Clipboard.SetFileDropList(fileCollection);
			}
			catch (Exception ex)
			{
				MessageBox.Show("An error occurred: " + ex.Message,"Error",MessageBoxButton.OK,MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Sets the time on all readers through Class_Time.SetAllTime on the dispatcher. Any
		/// exception is swallowed.
		/// </summary>
		private void updateTime()
		{
			try
			{
				this.Dispatcher.Invoke(() =>
				{
					Class_Time.SetAllTime();

				}, System.Windows.Threading.DispatcherPriority.Background);
			}
			catch
			{

			}
		}
	}
}
