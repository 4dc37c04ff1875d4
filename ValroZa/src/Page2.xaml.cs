/*
 * Lets the user pick one reader from READER_STATUS and then runs the whole configuration. The
 * reader list comes from SQL Server or the .mdb file, as DB_Type selects. Selecting an item ticks
 * only that item. On OK, Load_Selected_Reader stores its reference in
 * Class_References.Virtual_Reader_Ref, renames that reader row and sets bool_continue.
 * Install_Busy then switches to the progress panel and starts Install_All on a background thread.
 * Install_All calls the database, link and event steps through shared static state, and hands its
 * result back to the UI thread through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using MessageBox = System.Windows.MessageBox;

namespace ValroZa
{
    /// <summary>
    /// Interaction logic for Page2.xaml
    /// </summary>
    public partial class Page2 : System.Windows.Controls.Page
    {
        /// <summary>
        /// Holds the install thread that Install_Busy creates and starts.
        /// </summary>
        public static Thread t_StartInstall;
        public static event EventHandler Evn_Trigger_Close;
        public static event EventHandler Evn_Trigger_BackToP1;
        /// <summary>
        /// Raised as the install starts, before the worker thread is created.
        /// </summary>
        public static event EventHandler Evn_Trigger_IconInstall;

        System.Data.OleDb.OleDbConnection OLEConnection_AccessDB = new OleDbConnection();
        DataTable TBL_SQLAccessDB = new DataTable();
        OleDbDataAdapter Adapter_AccessDB = new OleDbDataAdapter();
        OleDbCommandBuilder Builder_AccessDB = new OleDbCommandBuilder();

        SqlConnection Connection_SQLDB = new SqlConnection();
        SqlDataAdapter Adapter_SQLDB = new SqlDataAdapter();
        SqlCommandBuilder Builder_SQLDB = new SqlCommandBuilder();

        /// <summary>
        /// Set true by Load_Selected_Reader once a reader is chosen. Nothing in this class sets it
        /// back to false.
        /// </summary>
        private bool bool_continue = false;

        /// <summary>
        /// The list panel is shown and the completion panel collapsed, so the page always opens on
        /// the reader choice.
        /// </summary>
        public Page2()
        {
            InitializeComponent();
            stk_List.Visibility = System.Windows.Visibility.Visible;
            stk_complete.Visibility = System.Windows.Visibility.Collapsed;
            if (Class_References.DB_Type == "SQL")
            {
                Load_SQLDB();
            }
            else
            {
                Load_AccessDB();
            }

            Load_Reader_Names();
        }

        private void Load_AccessDB()
        {
            String str_c_Database = @"c:\softwin3\database\Access.mdb";
            OLEConnection_AccessDB = new OleDbConnection(@"Provider=Microsoft.Jet.OLEDB.4.0;" +
            @"Data Source=" + str_c_Database + ";Persist Security Info=False");
            // This loader has no try, so a failed open or fill throws straight out of the
            // constructor.
            OLEConnection_AccessDB.Open();

                TBL_SQLAccessDB.Clear();
                
                Adapter_AccessDB = new OleDbDataAdapter("SELECT DISTINCT REFERENCE, NAME FROM READER_STATUS WHERE REFERENCE > 0",
             OLEConnection_AccessDB);

                Builder_AccessDB = new OleDbCommandBuilder(Adapter_AccessDB);

                Adapter_AccessDB.Fill(TBL_SQLAccessDB);
            OLEConnection_AccessDB.Close();
        }

        private void Load_SQLDB()
        {
            String strSQL = "Server=" + Class_References.DB_SQLInstanceName + ";Database=DB_SOLNOVAN_DATA;" +
                "Uid=<sql_user>;Pwd=<sql_password>;Connect Timeout=10;User Instance=false;";
                Connection_SQLDB.ConnectionString = strSQL;
                Connection_SQLDB.Open();

            TBL_SQLAccessDB.Clear();
        
                Adapter_SQLDB = new SqlDataAdapter("SELECT DISTINCT REFERENCE, NAME FROM READER_STATUS WHERE REFERENCE > 0", Connection_SQLDB);
                Builder_SQLDB = new SqlCommandBuilder(Adapter_SQLDB);
                // Column 0 is REFERENCE and column 1 is NAME, matching the indexes that
                // Load_Reader_Names reads.
                Adapter_SQLDB.Fill(TBL_SQLAccessDB);
                Connection_SQLDB.Close();
        }

        /// <summary>
        /// Builds items the same way as the computer list: each row becomes a one-element list
        /// whose [0] entry carries the tick, the reference and the name.
        /// </summary>
        public void Load_Reader_Names()
    {
        foreach (DataRow dr in TBL_SQLAccessDB.Rows)
        {
            List<Class_AppOption> lst_var = new List<Class_AppOption>();
            lst_var.Clear();
            String str_Name = dr[1].ToString();
            String str_contend = dr[0].ToString();

            lst_var.Add(new Class_AppOption()
            {
                Yes_Bool = false,
                Reference = str_contend,
                str_name = str_Name
            });

            LVapps.Items.Add(lst_var);
        }
    }

    /// <summary>
    /// The wait cursor set here is put back to the arrow by Install_All when it ends, whether it
    /// succeeds or fails.
    /// </summary>
    private void btn_Ok_Click(object sender, RoutedEventArgs e)
    {
        Load_Selected_Reader();
        if (bool_continue)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            Install_Busy();
        }
    }


    private void btn_Close_Click(object sender, RoutedEventArgs e)
    {
        Evn_Trigger_Close.Invoke(this, EventArgs.Empty);
    }

    private void btn_No_Click(object sender, RoutedEventArgs e)
    {
        Evn_Trigger_BackToP1.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Every item is scanned and the last ticked one wins. The selection handler keeps at most one
    /// ticked, so that is the chosen reader. Because the query only returns REFERENCE &gt; 0, a
    /// result of 0 means no reader was ticked. For example, with references "3" and "7" and the
    /// second one ticked, the result is 7.
    /// </summary>
    public void Load_Selected_Reader()
    {
        Class_References.Virtual_Reader_Ref = 0;
        foreach (var item in LVapps.Items)
        {
            List<Class_AppOption> FileSettings = item as List<Class_AppOption>;
            if (FileSettings[0].Yes_Bool)
            {
                // Convert.ToInt32 throws FormatException if the reference text is not a whole
                // number.
                Class_References.Virtual_Reader_Ref = Convert.ToInt32(FileSettings[0].Reference);
                }
        }

        Console.WriteLine("Reader Reference-" + Class_References.Virtual_Reader_Ref.ToString());

        if (Class_References.Virtual_Reader_Ref == 0)
        {
            MessageBox.Show("Select a reader that will act as a\nvirtule trigger for Hikvision events\nThis reader must not be an active reader\nin the system but must be in the range of\nalowed readers for the system.",
                "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        else {

                // The rename goes to the database of DB_Type. Failures are only written to the
                // console, and the install still goes ahead.
                try
                {
                    // The reference is an int, so only digits go into the WHERE clause.
                    string cmdStr = "UPDATE READER_STATUS SET [NAME] = 'Hikvision Trigger' WHERE REFERENCE = " + Class_References.Virtual_Reader_Ref.ToString();

                    if (Class_References.DB_Type == "SQL")
                    {
                        using (SqlConnection sqlcn = new SqlConnection("Server=" + Class_References.DB_SQLInstanceName + ";Database=DB_SOLNOVAN_DATA;" +
                            "Uid=" + Class_References.SQL_Login + ";Pwd=" + Class_References.SQL_PW + ";Connect Timeout=10;User Instance=false;"))
                        using (SqlCommand sqlcommand = new SqlCommand(cmdStr, sqlcn))
                        {
                            sqlcn.Open();
                            sqlcommand.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        String str_c_Database = @"C:\Softwin3\database\access.mdb";
                        String strConnString = @"Provider=Microsoft.Jet.OLEDB.4.0;" +
                        @"Data Source=" + str_c_Database + ";Persist Security Info=False";
                        OleDbConnection cn = new OleDbConnection(strConnString);
                        cn.Open();

                        using (OleDbCommand command = new OleDbCommand(cmdStr, cn))
                        {
                            command.ExecuteNonQuery();
                        }

                        cn.Close();
                    }
                }
                catch (Exception Ex)
                {
                    Console.WriteLine(Ex.ToString());
            }

            // Set even when the rename above failed, so the install proceeds either way.
            bool_continue = true;
        }
    }

    /// <summary>
    /// This gives single choice: the selected index gets Yes_Bool true and every other item false.
    /// With three items and index 1 selected, the ticks become false, true, false. An index of -1
    /// clears every tick.
    /// </summary>
    private void LVapps_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        Console.WriteLine(LVapps.SelectedIndex.ToString());
        int indexNumber = LVapps.SelectedIndex;
        int int_total = LVapps.Items.Count;

        for (int z = 0; z < int_total; z++)
        {
            var item = LVapps.Items[z];
            List<Class_AppOption> FileSettings = item as List<Class_AppOption>;
            if (z == indexNumber)
            {
                FileSettings[0].Yes_Bool = true;
            }
            else
            {
                FileSettings[0].Yes_Bool = false;
            }
            LVapps.Items.Refresh();
        }

        LVapps.Items.Refresh();
    }

    /// <summary>
    /// Runs on the worker thread started by Install_Busy. The table, template and config steps run
    /// first, then the link type install, then the per-computer work. The SQL and file branches
    /// call Create_table_Config at different points in their sequences.
    /// </summary>
    public void Install_All()
    {
    try
    {
                if (Class_References.DB_Type == "SQL")
                {
                    Class_DataUpdate.Load_SW3_Report_SQL();
                    Class_DataUpdate.Load_SW3_Database_All();
                    Class_DataUpdate.Insert_Templet_SQL();
                    Class_DataUpdate.Create_table_Config();
                    Class_DataUpdate.Create_TBL_SQL();
                }
                else
                {
                    Class_DataUpdate.Load_SW3_Report_Access();
                    Class_DataUpdate.Load_SW3_Database_All();
                    Class_DataUpdate.Insert_Templet_ACCESS();
                    Class_DataUpdate.Create_TBL_Access();
                    Class_DataUpdate.Create_table_Config();
                }
    

                if (Class_References.DB_Type == "SQL")
                {
                    Class_ExtLinkUpdate.Install_ExtTypeSQL();
                }
                else
                {
                    Class_ExtLinkUpdate.Install_ExtTypeAccess();
                }

            // Two separate passes: every computer gets its links before any computer gets its
            // events. Each call reads the current computer from Class_References.PC_Reference and
            // PC_Name, so those are set first on every turn.
            foreach (Tuple<string, string> tupel in Class_References.PC_List)
            {
                Class_References.PC_Reference = tupel.Item1;
                Class_References.PC_Name = tupel.Item2;

                Class_ExtLinkUpdate.Install_ExtLink();
                Class_ExtLinkUpdate.Install_ExtLink_Message();
            }

            foreach (Tuple<string, string> tupel in Class_References.PC_List)
            {
                Class_References.PC_Reference = tupel.Item1;
                Class_References.PC_Name = tupel.Item2;

                Class_EventsUpdate.Setup_Event();
                Class_EventsUpdate.Setup_Event_Trigger();
                Class_EventsUpdate.Final_Event();
                Class_EventsUpdate.Setup_Event_Event();
                Class_EventsUpdate.Set_VirtualReader_reg();
            }

            // This runs only if every step above finished without throwing; an exception is shown
            // by the catch below instead.
            this.Dispatcher.Invoke(() =>
            {
                // Show Task Completed message
                String m_str = "Configuration completed successfully.\nImportant Note:\nRe-Start Softwin3 Server and Client\n" +
                        "for changes to take effect";
                // The controls belong to the UI thread, so they are changed inside
                // Dispatcher.Invoke, and the worker waits until this has run.
                lbl_finale.Content = m_str;
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                pic.Source = new BitmapImage(new Uri("pack://application:,,,/ValroZa;component/Resources/Check-02.png"));
                PBar.IsIndeterminate = false;
            }, System.Windows.Threading.DispatcherPriority.Background);
    }
    catch (Exception ex)
    {
        // An exception would otherwise end the whole program from this background thread.
        this.Dispatcher.Invoke(() =>
        {
            this.Cursor = System.Windows.Input.Cursors.Arrow;
            PBar.IsIndeterminate = false;
            // The message box is shown from the UI thread, and the page stays on the progress
            // panel with the buttons still hidden.
            MessageBox.Show("Configuration failed.\n" + ex.Message, "Install Error", MessageBoxButton.OK, MessageBoxImage.Error);
        });
    }
    }

    /// <summary>
    /// All UI changes are made on the UI thread before the worker starts. The hidden OK and No
    /// buttons cannot start a second install. As a background thread, the worker does not keep the
    /// process alive once the foreground threads end.
    /// </summary>
    private void Install_Busy()
    {
            String m_str = "Program busy with configuration.\nPlease wait.";
            txt_DisplayInfo.Text = "Softwin3 and Hikvision";
            txt_DisplayInfo.HorizontalContentAlignment = HorizontalAlignment.Center;
            lbl_finale.Content = m_str;
            btn_No.Visibility = System.Windows.Visibility.Hidden;
            btn_Ok.Visibility = System.Windows.Visibility.Hidden;
            stk_List.Visibility = System.Windows.Visibility.Collapsed;
            stk_complete.Visibility = System.Windows.Visibility.Visible;

            Evn_Trigger_IconInstall.Invoke(this, EventArgs.Empty);

            PBar.IsIndeterminate = true;
            pic.Source = new BitmapImage(new Uri("pack://application:,,,/ValroZa;component/Resources/Data-Add.png"));
            t_StartInstall = new Thread(Install_All);
            t_StartInstall.IsBackground = true;
            t_StartInstall.Start();
        }
    }
}
