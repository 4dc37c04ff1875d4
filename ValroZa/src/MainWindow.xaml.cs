/*
 * Runs a setup wizard that swaps page objects into PageFrame when those pages raise events, and
 * prepares a face module's report, card and message data in either a SQL Server or an Access
 * database. The report routines build a connection from txt_TypeInfo, which holds a server
 * instance name for SQL or a folder path for Access. They fill shared DataTables through adapters,
 * add missing lookup rows, relabel two status rows and write the changes back with Update. After a
 * successful write they record the choice in a per-user registry key and switch the window to a
 * completion state. Any exception instead shows an error state with the input and Ok button
 * visible, so the user can correct the value and retry. Other routines overwrite message texts,
 * stamp a marker into every card row, create two helper tables and place a desktop shortcut.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Windows.Threading;
using IWshRuntimeLibrary;
using File = System.IO.File;
using System.Data.SqlTypes;
using Microsoft.Win32;

namespace ValroZa
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    
    public partial class MainWindow : Window
    {
        //Declare Acess Connection and Adapter
        OleDbConnection ConnectionAccess_SW3_Report = new OleDbConnection();
        /// <summary>
        /// Each report adapter fills the DataTable of the matching name, and the command builder
        /// attached to it supplies the INSERT and UPDATE commands that a later Update call runs.
        /// </summary>
        OleDbDataAdapter AdapterAccess_SW3_Report_Type = new OleDbDataAdapter();
        OleDbDataAdapter AdapterAccess_SW3_Report_Status = new OleDbDataAdapter();
        OleDbDataAdapter AdapterAccess_SW3_Report_SNtype = new OleDbDataAdapter();
        OleDbCommandBuilder BuilderAccess_SW3_Report_Type = new OleDbCommandBuilder();
        OleDbCommandBuilder BuilderAccess_SW3_Report_Status = new OleDbCommandBuilder();
        OleDbCommandBuilder BuilderAccess_SW3_Report_SNtype = new OleDbCommandBuilder();

        /// <summary>
        /// Used only by Load_SW3_Database_All, for its three message-text updates.
        /// </summary>
        OleDbConnection ConnectionAccess_SW3Database = new OleDbConnection();

        //Declare SQL Connection and Adapter
        SqlDataAdapter AdapterSQL_SW3_Report_Status = new SqlDataAdapter();
        SqlDataAdapter AdapterSQL_SW3_Report_SNtype = new SqlDataAdapter();
        SqlCommandBuilder BuilderSQL_SW3_Report_SNtype = new SqlCommandBuilder();
        SqlCommandBuilder BuilderSQL_SW3_Report_Status = new SqlCommandBuilder();

        //Declare datasets
        SqlConnection ConnectionSQL_SW3_Report = new SqlConnection();
        /// <summary>
        /// These back the SQL path of the FP_TYPE load and hold TBL_SW3_Report_Type's write-back
        /// commands.
        /// </summary>
        SqlDataAdapter AdapterSQL_SW3_Report = new SqlDataAdapter();
        SqlCommandBuilder BuilderSQL_SW3_Report = new SqlCommandBuilder();

        /// <summary>
        /// The report tables are shared by the SQL and Access paths. Fill adds to whatever rows a
        /// table already holds, so rows loaded by an earlier attempt stay in it and are also seen
        /// by the reference scans.
        /// </summary>
        DataTable TBL_SW3_Report_Type = new DataTable();
        DataTable TBL_SW3_Report_status = new DataTable();
        DataTable TBL_SW3_Report_SNtype = new DataTable();

        DataTable TBL_SW3_Database_Message_310 = new DataTable();
        DataTable TBL_SW3_Database_Message_297 = new DataTable();



        OleDbDataAdapter AdapterAccess_SW3BioTemplet = new OleDbDataAdapter();
        OleDbCommandBuilder BuilderAccess_SW3BioTemplet = new OleDbCommandBuilder();
        DataTable TBLAccess_SW3BioTemplet = new DataTable();
        /// <summary>
        /// This connection is static, so every window instance shares one object.
        /// Insert_Templet_ACCESS assigns its ConnectionString on each call, and ADO.NET allows that
        /// only while the connection is closed.
        /// </summary>
        static OleDbConnection OLEConnectionAccess_SW3BioTemplet = new OleDbConnection();

        SqlDataAdapter AdapterSQL_SW3BioTemplet = new SqlDataAdapter();
        SqlCommandBuilder BuilderSQL_SW3BioTemplet = new SqlCommandBuilder();
        DataTable TBLSQL_SW3BioTemplet = new DataTable();
        /// <summary>
        /// This is static for the same reason, and Insert_Templet_SQL reassigns its connection
        /// string on each call.
        /// </summary>
        static SqlConnection SQLConnection_SW3BioTemplet = new SqlConnection();

        /// <summary>
        /// Both flags are reset to false before each scan, so a value from an earlier attempt never
        /// carries over.
        /// </summary>
        bool Ref30_Exists;
        bool Make_Exists;

        private string DisplayAccess = "Installation must only be done on computer running the Solnovan Server program.  \r\nSelect Install to continue";
        private string DisplaySQL = "Enter SQL Instance Name to install HIKvision protocol for Softwin3.\r\nSelect Install to continue";
        /// <summary>
        /// Install_REGinfo compares this to "SQL" exactly. Any other value, including the "Access"
        /// default, takes the folder-path branch.
        /// </summary>
        private string DB_Type = "Access";

        /// <summary>
        /// Holds the last status message written to txt_DisplayInfo.
        /// </summary>
        private string txtToDisplay;

        /// <summary>
        /// CreateSubKey opens the key with write access, creating it if needed, when the window is
        /// constructed.
        /// </summary>
        RegistryKey Reg_Save = Registry.CurrentUser.CreateSubKey("Software\\SC_Modules\\SC_HIKFacial");
        /// <summary>
        /// OpenSubKey returns a read-only key, or null if the key is absent. Field initializers run
        /// in textual order, so Reg_Save has already created the key by the time this runs.
        /// </summary>
        RegistryKey Reg_Get = Registry.CurrentUser.OpenSubKey("Software\\SC_Modules\\SC_HIKFacial");

        /// <summary>
        /// Wires the navigation events of each page to this window's handlers, so the window alone
        /// decides which page PageFrame shows.
        /// </summary>
        public MainWindow()
        {
            // Must run first, because it creates the named XAML elements such as PageFrame that
            // the code below uses.
            this.InitializeComponent();

            //Starts first page
            Page_ConfigType.Evn_Trigger_Page0 += new EventHandler(load_Page0);
            // Every page that offers a close routes it to Close_Program, which closes this window.
            Page_ConfigType.Evn_Trigger_Close += new EventHandler(Close_Program);
            // The first page can jump straight to Page3, as Page0 can below.
            Page_ConfigType.Evn_Trigger_Page3 += new EventHandler(load_Page3);

            //call page0 events
            Page0.Evn_Create_Shortcut += new EventHandler(CreateShortcut);

            // Page0 moves forward to Page1, closes the window or skips to Page3.
            Page0.Evn_Trigger_Page1 += new EventHandler(load_Page1);
            Page0.Evn_Trigger_Close += new EventHandler(Close_Program);
            Page0.Evn_Trigger_Page3 += new EventHandler(load_Page3);

            //page1 events call
            Page1.Evn_Trigger_BackToP0 += new EventHandler(Backto_Page0);
            // Page1 can go back to a fresh Page0 or forward to Page2.
            Page1.Evn_Trigger_Page2 += new EventHandler(load_Page2);
            Page1.Evn_Trigger_Close += new EventHandler(Close_Program);

            //page2 events call
            Page2.Evn_Trigger_BackToP1 += new EventHandler(Backto_Page1);
            // Page2 can close the window or go back to Page1.
            Page2.Evn_Trigger_Close += new EventHandler(Close_Program);
            // Page2 reuses the same shortcut routine that Page0 triggers.
            Page2.Evn_Trigger_IconInstall += new EventHandler(CreateShortcut);


            // Page3 wires only a close event.
            Page3.Evn_Trigger_Close += new EventHandler(Close_Program);

            // Page_ConfigType is the first page shown; every later page change comes through the
            // handlers wired above.
            PageFrame.Content = new Page_ConfigType();

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

       // SOLNOVAN REPORT TABLES ADD
        private void Load_SW3_Report_SQL()
        {
            // The wait cursor is set before any database work, and both the success block and the
            // catch reset it to Arrow.
            Cursor = Cursors.Wait;

            // Any exception from opening, filling, updating, the registry write or the success UI
            // lands in the catch. The catch shows the error state even if the database and
            // registry writes already went through.
            try
            {
            

                // txt_TypeInfo is used as the server name, with a fixed database and the login
                // from Class_References. The 10-second timeout makes a wrong instance name fail
                // after about ten seconds instead of the 15-second default.
                String ConS_SQL_Report = "Server=" + txt_TypeInfo.Text + ";Database=DB_SOLNOVAN_DATA;Uid=" + Class_References.SQL_Login + ";Pwd=" + Class_References.SQL_PW + ";Connect Timeout=10;User Instance=false;";
                // The field connection is reused across attempts, and assigning its
                // ConnectionString requires it to be closed.
                ConnectionSQL_SW3_Report.ConnectionString = ConS_SQL_Report;
                ConnectionSQL_SW3_Report.Open();

                // The adapter and builder are rebuilt on each call, so the builder is tied to this
                // adapter's SELECT when Update runs.
                AdapterSQL_SW3_Report = new SqlDataAdapter("SELECT * FROM FP_TYPE", ConnectionSQL_SW3_Report);
                BuilderSQL_SW3_Report = new SqlCommandBuilder(AdapterSQL_SW3_Report);
                AdapterSQL_SW3_Report.Fill(TBL_SW3_Report_Type);

                // Only REFERENCE values strictly between 46 and 49 are loaded. For integer
                // references that means 47 and 48, the two rows relabelled below, while 46 and 49
                // are excluded.
                AdapterSQL_SW3_Report_Status = new SqlDataAdapter("SELECT DISTINCT REFERENCE, DESCRIPTION, DESCR_ENG FROM STATUS WHERE REFERENCE > 46 and REFERENCE < 49", ConnectionSQL_SW3_Report);
                BuilderSQL_SW3_Report_Status = new SqlCommandBuilder(AdapterSQL_SW3_Report_Status);
                AdapterSQL_SW3_Report_Status.Fill(TBL_SW3_Report_status);

                //This table may not exist, but required if it does
                try
                {
                    // If SN_TYPE is missing, Fill throws here and the catch ignores it, leaving
                    // TBL_SW3_Report_SNtype without the table's rows.
                    AdapterSQL_SW3_Report_SNtype = new SqlDataAdapter("SELECT * FROM SN_TYPE", ConnectionSQL_SW3_Report);
                    BuilderSQL_SW3_Report_SNtype = new SqlCommandBuilder(AdapterSQL_SW3_Report_SNtype);
                    AdapterSQL_SW3_Report_SNtype.Fill(TBL_SW3_Report_SNtype);
                }
                catch
                {
                }
                

                // Convert.ToInt32 throws InvalidCastException on a DBNull REFERENCE. That sends
                // the whole install to the error state.
                Ref30_Exists = false;
                foreach (DataRow Row in TBL_SW3_Report_Type.Rows)
                {
                    if (Convert.ToInt32(Row["REFERENCE"]) == 30)
                    {
                        Ref30_Exists = true;
                    }
                }

                if (Ref30_Exists == false)
                {
                    // Values go in by column position, so FP_TYPE must have at least four columns
                    // with a numeric-compatible first one. More values than columns makes Rows.Add
                    // throw.
                    TBL_SW3_Report_Type.Rows.Add(new object[] { 30, "HIKvision", "HIKvision", "HIKvision" });
                    // Filled rows are Unchanged, so Update sends only an INSERT for the added row.
                    AdapterSQL_SW3_Report.Update(TBL_SW3_Report_Type);
                }

                Make_Exists = false;
                // When the SN_TYPE fill failed, the table has no columns. Rows.Add with two values
                // then throws, and this catch skips the step quietly.
                try
                {
                    foreach (DataRow Row in TBL_SW3_Report_SNtype.Rows)
                    {
                        if (Convert.ToInt32(Row["REFERENCE"]) == 4)
                        {
                            Make_Exists = true;
                        }
                    }

                    if (Make_Exists == false)
                    {
                        TBL_SW3_Report_SNtype.Rows.Add(new object[] { 4, "HIKvision" });
                        AdapterSQL_SW3_Report_SNtype.Update(TBL_SW3_Report_SNtype);
                    }
                }
                catch
                {
                }

                // Row[1] and Row[2] are DESCRIPTION and DESCR_ENG, by the column order of the
                // SELECT above. Editing them marks the rows Modified, so Update writes them back.
                foreach (DataRow Row in TBL_SW3_Report_status.Rows)
                {
                    if (Convert.ToInt32(Row["REFERENCE"]) == 47)
                    {
                        Row[1] = "Face Add - Hikvision";
                        Row[2] = "Face Add - Hikvision";

                    }
                    if (Convert.ToInt32(Row["REFERENCE"]) == 48)
                    {
                        Row[1] = "Face Remove - Hikvision";
                        Row[2] = "Face Remove - Hikvision";
                    }

                }

                // This needs an UPDATE command from the builder, and the builder needs key
                // information in the selected columns. If it cannot generate one, this throws and
                // the error state is shown.
                AdapterSQL_SW3_Report_Status.Update(TBL_SW3_Report_status);

                // Reached only on success. An exception above leaves the connection as it was when
                // the failure happened.
                ConnectionSQL_SW3_Report.Close();

                // Runs after every database write has succeeded, so the registry records a target
                // only once the report data is in place.
                Install_REGinfo();
                // Blocks the UI thread for three seconds with the wait cursor showing, and the
                // window does not repaint during that time.
                Thread.Sleep(3000);
                txtToDisplay = "Instalation completed successfully.\r\nSelect Exit to continue.";
                txt_DisplayInfo.Text = txtToDisplay;
                // Success state: only the Exit button stays, while Ok and the input box are hidden
                // so the install cannot be repeated from this screen.
                btn_No.Visibility = Visibility.Visible;
                btn_Ok.Visibility = Visibility.Collapsed;
                txt_TypeInfo.Visibility = Visibility.Hidden;
                // The pack URI loads an image compiled into the ValroZa assembly. If the resource
                // is missing, the exception reaches the catch and replaces the success display.
                pic.Source = new BitmapImage(new Uri(@"pack://application:,,,/ValroZa;component/Resources/Check-02.png"));
                Cursor = Cursors.Arrow;
            }
            catch
            {
                // Error state: Ok and the input box are shown again so the user can edit the
                // instance name and retry.
                txtToDisplay = "There was an error installing required information. Please make sure instance name is correct and try again.";
                txt_DisplayInfo.Text = txtToDisplay;
                btn_No.Visibility = Visibility.Visible;
                btn_Ok.Visibility = Visibility.Visible;
                txt_TypeInfo.Visibility = Visibility.Visible;
                pic.Source = new BitmapImage(new Uri(@"pack://application:,,,/ValroZa;component/Resources/Data-Error.png"));
                Cursor = Cursors.Arrow;
            }
        }

        // SOFTWIN3 RPEORT TABLES ADD
        private void Load_SW3_Report_Access()
        {
            // The wait cursor is reset on every exit, including the early return for a missing
            // file.
            Cursor = Cursors.Wait;
            try
            {

                // The database path is built from the typed folder. For example, C:\App gives
                // C:\App\database\Report.mdb.
                String accessFile = txt_TypeInfo.Text + "\\database\\Report.mdb";
                if (File.Exists(accessFile))
                {
                    // The Jet 4.0 OLE DB provider is available only to 32-bit processes, so this
                    // open fails in a 64-bit process.
                    ConnectionAccess_SW3_Report.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + accessFile + ";Persist Security Info=False";
                    ConnectionAccess_SW3_Report.Open();


                    AdapterAccess_SW3_Report_Type = new OleDbDataAdapter("SELECT * FROM FP_TYPE", ConnectionAccess_SW3_Report);
                    BuilderAccess_SW3_Report_Type = new OleDbCommandBuilder(AdapterAccess_SW3_Report_Type);
                    AdapterAccess_SW3_Report_Type.Fill(TBL_SW3_Report_Type);

                    // This uses the same REFERENCE range as the SQL path, so only rows 47 and 48
                    // are loaded and relabelled.
                    AdapterAccess_SW3_Report_Status = new OleDbDataAdapter("SELECT DISTINCT REFERENCE, DESCRIPTION, DESCR_ENG FROM STATUS WHERE REFERENCE > 46 and REFERENCE < 49", ConnectionAccess_SW3_Report);
                    BuilderAccess_SW3_Report_Status = new OleDbCommandBuilder(AdapterAccess_SW3_Report_Status);
                    AdapterAccess_SW3_Report_Status.Fill(TBL_SW3_Report_status);

                    //This table may not exist, but required if it does
                    try
                    {
                        // A missing SN_TYPE table is tolerated here just as on the SQL path.
                        AdapterAccess_SW3_Report_SNtype = new OleDbDataAdapter("SELECT * FROM SN_TYPE", ConnectionAccess_SW3_Report);
                        BuilderAccess_SW3_Report_SNtype = new OleDbCommandBuilder(AdapterAccess_SW3_Report_SNtype);
                        AdapterAccess_SW3_Report_SNtype.Fill(TBL_SW3_Report_SNtype);
                    }
                    catch
                    {
                    }

                    Ref30_Exists = false;
                    foreach (DataRow Row in TBL_SW3_Report_Type.Rows)
                    {
                        if (Convert.ToInt32(Row["REFERENCE"]) == 30)
                        {
                            Ref30_Exists = true;
                        }
                    }

                    if (Ref30_Exists == false)
                    {
                        TBL_SW3_Report_Type.Rows.Add(new object[] { 30, "HIKvision", "HIKvision", "HIKvision" });
                        // Only the newly added row is inserted, because the filled rows are
                        // Unchanged.
                        AdapterAccess_SW3_Report_Type.Update(TBL_SW3_Report_Type);
                    }

                    Make_Exists = false;
                    try
                    {
                        // If the fill above failed, Rows.Add with two values on a column-less
                        // table throws, and this catch ignores it.
                        foreach (DataRow Row in TBL_SW3_Report_SNtype.Rows)
                        {
                            if (Convert.ToInt32(Row["REFERENCE"]) == 4)
                            {
                                Make_Exists = true;
                            }
                        }

                        if (Make_Exists == false)
                        {
                            TBL_SW3_Report_SNtype.Rows.Add(new object[] { 4, "HIKvision" });
                            AdapterAccess_SW3_Report_SNtype.Update(TBL_SW3_Report_SNtype);
                        }
                    }
                    catch
                    {
                    }
      
                    foreach (DataRow Row in TBL_SW3_Report_status.Rows)
                    {
                        if (Convert.ToInt32(Row["REFERENCE"]) == 47)
                        {
                            Row[1] = "Face Add - Hikvision";
                            Row[2] = "Face Add - Hikvision";
                            
                        }
                        if (Convert.ToInt32(Row["REFERENCE"]) == 48)
                        {
                            Row[1] = "Face Remove - Hikvision";
                            Row[2] = "Face Remove - Hikvision";
                        }
                        
                    }

                    // Fails, and goes to the error state, if the builder cannot produce an UPDATE
                    // command for the DISTINCT query.
                    AdapterAccess_SW3_Report_Status.Update(TBL_SW3_Report_status);

                    ConnectionAccess_SW3_Report.Close();

                    // The registry is written only after every Access update has succeeded.
                    Install_REGinfo();
                    Thread.Sleep(3000);
                    // Unlike the SQL path, this message starts with a blank line.
                    txtToDisplay = "\r\nInstalation completed successfully.\r\nSelect Exit to continue.";
                    txt_DisplayInfo.Text = txtToDisplay;
                    btn_No.Visibility = Visibility.Visible;
                    btn_Ok.Visibility = Visibility.Collapsed;
                    txt_TypeInfo.Visibility = Visibility.Hidden;
                    pic.Source = new BitmapImage(new Uri(@"pack://application:,,,/ValroZa;component/Resources/Check-02.png"));
                    Cursor = Cursors.Arrow;

                }
                else
                {
                    // This branch returns without changing txt_DisplayInfo, the buttons or the
                    // image, so the form stays ready for a corrected path.
                    System.Windows.MessageBox.Show("Incorrect path to Softwin3 folder", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    Cursor = Cursors.Arrow;
                    return;
                }
            }
            catch
            {
                txtToDisplay = "There was an error installing required information. Please make sure path is correct and try again.";
                txt_DisplayInfo.Text = txtToDisplay;
                btn_No.Visibility = Visibility.Visible;
                btn_Ok.Visibility = Visibility.Visible;
                txt_TypeInfo.Visibility = Visibility.Visible;
                pic.Source = new BitmapImage(new Uri(@"pack://application:,,,/ValroZa;component/Resources/Data-Error.png"));
                Cursor = Cursors.Arrow;
            }
        }

        //SOFTWIN3 DATABASE TABLES ADD
        private void Load_SW3_Database_All()
        {
            // Overwrites three message texts in a configuration database at a fixed path. If the
            // file is absent, nothing happens and no message is shown.
            Cursor = Cursors.Wait;
            try
            {

                String accessFile = @"c:\softwin3\config\Database.mdb";
                if (File.Exists(accessFile))
                {
                    // These values are pasted into SQL between single quotes, so they must not
                    // contain a single quote or the statements break.
                    String Temp_SW3_Database_Message_310 = "Hikvision Template";
                    String Temp_SW3_Database_Message_297 = "DB or REF No";
                    String Temp_SW3_Database_Message_328 = "Hikvision Face";

                    ConnectionAccess_SW3Database.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + accessFile + ";Persist Security Info=False";
                    ConnectionAccess_SW3Database.Open();

                    // Each row is identified by the pair of APPLICATION_ID and MESSAGE_ID. If no
                    // row matches, the UPDATE changes nothing and raises no error.
                    String query = "UPDATE MESSAGES SET [TEXT] = '" + Temp_SW3_Database_Message_310 + "' WHERE APPLICATION_ID = 6 AND MESSAGE_ID = 310";
                    using (OleDbCommand cmd = new OleDbCommand(query, ConnectionAccess_SW3Database))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    String query1 = "UPDATE MESSAGES SET [TEXT] = '" + Temp_SW3_Database_Message_297 + "' WHERE APPLICATION_ID = 5 AND MESSAGE_ID = 297";
                    using (OleDbCommand cmd = new OleDbCommand(query1, ConnectionAccess_SW3Database))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    String query2 = "UPDATE MESSAGES SET [TEXT] = '" + Temp_SW3_Database_Message_328 + "' WHERE APPLICATION_ID = 6 AND MESSAGE_ID = 328";
                    using (OleDbCommand cmd = new OleDbCommand(query2, ConnectionAccess_SW3Database))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    // This is skipped when a statement throws. Statements that ran before the
                    // failure keep their changes.
                    ConnectionAccess_SW3Database.Close();
                }
            }
            catch
            {
                // The failure goes only to console output. The window shows no error, and the
                // cursor is still reset below.
                Console.WriteLine("Error " );
            }
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Records the chosen database type and target under the module's per-user key.
        /// </summary>
        private void Install_REGinfo()
        {
            // This local variable opens or creates the same subkey as the field initializer.
            RegistryKey Reg_Save = Registry.CurrentUser.CreateSubKey("Software\\SC_Modules\\SC_HIKFacial");
            // For SQL, the instance name goes into both SQLInstanceName and InstancePath. For
            // Access, the folder goes into InstancePath and a second path value.
            if (DB_Type == "SQL")
            {
                Reg_Save.SetValue("SQLInstanceName", txt_TypeInfo.Text);
                Reg_Save.SetValue("InstancePath", txt_TypeInfo.Text);
            }
            else
            {
                Reg_Save.SetValue("InstancePath", txt_TypeInfo.Text);
                Reg_Save.SetValue("Softwin3Path", txt_TypeInfo.Text);
            }
            Reg_Save.SetValue("DBType", DB_Type);
            // Stored as the string "false" (REG_SZ), not as a number or boolean, so readers have
            // to compare it as text.
            Reg_Save.SetValue("HideConfig", "false");
        }

        private void btn_No_Click(object sender, RoutedEventArgs e)
        {
            // Serves both as Exit after success and as cancel before it.
            this.Close();
        }

        private void btn_Ok_Click(object sender, RoutedEventArgs e)
        {
        }

        private void chk_SQL_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void chk_ACCESS_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Opens card.mdb in the typed folder's database subfolder. There is no exception handling,
        /// so failures propagate to the caller.
        /// </summary>
        private void Insert_Templet_ACCESS()
        {

            String accessFile = txt_TypeInfo.Text + "\\database\\card.mdb";

            // Only the in-memory table is cleared. The database is not touched here.
            TBLAccess_SW3BioTemplet.Clear();

            OLEConnectionAccess_SW3BioTemplet.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + accessFile + ";Persist Security Info=False";
            OLEConnectionAccess_SW3BioTemplet.Open();



            // The ASCII bytes of a fixed marker text are written as the template value.
            byte[] newtemp = Encoding.ASCII.GetBytes("Hikvision Templet");
            // OLE DB binds ? placeholders by position, so the parameter name passed below is
            // ignored and only the order counts. Every row with REFERENCE above 0 is overwritten.
            String query3 = "UPDATE FP_CARDS SET [WAVETEMPLATE] = ? WHERE REFERENCE > 0";
            using (OleDbCommand cmd = new OleDbCommand(query3, OLEConnectionAccess_SW3BioTemplet))
            {
                cmd.Parameters.AddWithValue("@TEMPLET", newtemp);
                cmd.ExecuteNonQuery();
            }
            OLEConnectionAccess_SW3BioTemplet.Close();
        }

        /// <summary>
        /// Sets five template columns of every FP_CARDS row with REFERENCE above 0 to the marker
        /// bytes, and Q_FACE to 10. Each UPDATE runs as its own command with no transaction, so if
        /// a later one fails, the earlier changes remain.
        /// </summary>
        private void Insert_Templet_SQL()
        {
            


            string SQL_Connection = "Server=" + txt_TypeInfo.Text + ";Database=DB_SOLNOVAN_DATA;Uid=" + Class_References.SQL_Login + ";Pwd=" + Class_References.SQL_PW + ";Connect Timeout=10;User Instance=false;";
            SQLConnection_SW3BioTemplet.ConnectionString = SQL_Connection;
            // Without a try block, a failed open or update propagates to the caller.
            SQLConnection_SW3BioTemplet.Open();

            byte[] newtemp = Encoding.ASCII.GetBytes("Hikvision Templet");
            String query3 = "UPDATE FP_CARDS SET [FINGER2] = @TEMPLET WHERE REFERENCE > 0";
            using (SqlCommand cmd = new SqlCommand(query3, SQLConnection_SW3BioTemplet))
            {
                // SqlClient binds by name, so @TEMPLET matches the placeholder. AddWithValue with
                // a byte array sends a varbinary value.
                cmd.Parameters.AddWithValue("@TEMPLET", newtemp);
                cmd.ExecuteNonQuery();
            }

            String query32 = "UPDATE FP_CARDS SET [FINGER2_2] = @TEMPLET WHERE REFERENCE > 0";
            using (SqlCommand cmd = new SqlCommand(query32, SQLConnection_SW3BioTemplet))
            {
                cmd.Parameters.AddWithValue("@TEMPLET", newtemp);
                cmd.ExecuteNonQuery();
            }

            // This statement takes no parameter. It sets Q_FACE to 10 on the same rows.
            String query31 = "UPDATE FP_CARDS SET [Q_FACE] = 10 WHERE REFERENCE > 0";
            using (SqlCommand cmd = new SqlCommand(query31, SQLConnection_SW3BioTemplet))
            {
                cmd.ExecuteNonQuery();
            }

            String query30 = "UPDATE FP_CARDS SET [WAVETEMPLATE] = @TEMPLET WHERE REFERENCE > 0";
            using (SqlCommand cmd = new SqlCommand(query30, SQLConnection_SW3BioTemplet))
            {
                cmd.Parameters.AddWithValue("@TEMPLET", newtemp);
                cmd.ExecuteNonQuery();
            }

            String query29 = "UPDATE FP_CARDS SET [PALMTEMPLATE] = @TEMPLET WHERE REFERENCE > 0";
            using (SqlCommand cmd = new SqlCommand(query29, SQLConnection_SW3BioTemplet))
            {
                cmd.Parameters.AddWithValue("@TEMPLET", newtemp);
                cmd.ExecuteNonQuery();
            }

            String query28 = "UPDATE FP_CARDS SET [FVP_1] = @TEMPLET WHERE REFERENCE > 0";
            using (SqlCommand cmd = new SqlCommand(query28, SQLConnection_SW3BioTemplet))
            {
                cmd.Parameters.AddWithValue("@TEMPLET", newtemp);
                cmd.ExecuteNonQuery();
            }


            SQLConnection_SW3BioTemplet.Close();
        }

        /// <summary>
        /// Creates FACE and FACESITE in Report.mdb and seeds one row in each. If FACE already
        /// exists, CREATE TABLE throws before FACESITE is reached, and the catch ignores the
        /// failure.
        /// </summary>
        private void Create_TBL_Access()
        {
            try
            {
                String accessFile = txt_TypeInfo.Text + "\\database\\Report.mdb";

                // This local connection hides the field of the same name, so the field's state is
                // not affected.
                OleDbConnection ConnectionAccess_SW3_Report = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + accessFile + ";Persist Security Info=False");
                ConnectionAccess_SW3_Report.Open();
                // In Jet SQL, Text creates short text columns.
                String FieldDescRep = " [REF] Text, [KEY_COUNT] Text";
                OleDbCommand CreatCm = new OleDbCommand();
                CreatCm.Connection = ConnectionAccess_SW3_Report;
                CreatCm.CommandText = "CREATE TABLE FACE(" + FieldDescRep + ")";
                CreatCm.ExecuteNonQuery();

                // The seed values are fixed literals and are inserted as they stand.
                String query1 = "INSERT INTO FACE (REF,KEY_COUNT) VALUES('1','MQ==')";
                using (OleDbCommand cmd = new OleDbCommand(query1, ConnectionAccess_SW3_Report))
                {
                    cmd.ExecuteNonQuery();
                }

                // CreatCm.Connection is the connection opened above, so this closes it before the
                // second one opens.
                CreatCm.Connection.Close();
                // FACESITE is created on a fresh connection to the same file.
                OleDbConnection ConnectionAccess_SW3_Report_site = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + accessFile + ";Persist Security Info=False");
                ConnectionAccess_SW3_Report_site.Open();
                String FieldDescRep1 = " [REF] Text, [SITE] Text";
                OleDbCommand CreatCm_site = new OleDbCommand();
                CreatCm_site.Connection = ConnectionAccess_SW3_Report_site;
                CreatCm_site.CommandText = "CREATE TABLE FACESITE(" + FieldDescRep1 + ")";
                CreatCm_site.ExecuteNonQuery();
                String query2 = "INSERT INTO FACESITE (REF,SITE) VALUES('1','x')";
                using (OleDbCommand cmd = new OleDbCommand(query2, ConnectionAccess_SW3_Report_site))
                {
                    cmd.ExecuteNonQuery();
                }

                CreatCm_site.Connection.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creates and seeds the same two tables on SQL Server. The server name comes from
        /// Class_References.DB_SQLInstanceName rather than from the input box.
        /// </summary>
        private void Create_TBL_SQL()
        {
            try
            {
                SqlConnection ConnectionSQL_SW3_Report = new SqlConnection();
                String SQL_Connection = "Server=" + Class_References.DB_SQLInstanceName + ";Database=DB_SOLNOVAN_DATA;Uid=" + Class_References.SQL_Login + ";Pwd=" + Class_References.SQL_PW + ";Connect Timeout=10;User Instance=false;";
                ConnectionSQL_SW3_Report.ConnectionString = SQL_Connection;
                ConnectionSQL_SW3_Report.Open();
                // In SQL Server, Text is the large-object text type.
                String FieldDescRep = " [REF] Text, [KEY_COUNT] Text";
                SqlCommand CreatCm = new SqlCommand();
                CreatCm.Connection = ConnectionSQL_SW3_Report;
                CreatCm.CommandText = "CREATE TABLE FACE(" + FieldDescRep + ")";
                // Throws if FACE already exists. FACESITE is then never created, and the exception
                // goes to the console.
                CreatCm.ExecuteNonQuery();
                String query1 = "INSERT INTO FACE (REF,KEY_COUNT) VALUES('1','MQ==')";
                using (SqlCommand cmd = new SqlCommand(query1, ConnectionSQL_SW3_Report))
                {
                    cmd.ExecuteNonQuery();
                }

                CreatCm.Connection.Close();
                SqlConnection ConnectionSQL_SW3_Report_site = new SqlConnection();
                ConnectionSQL_SW3_Report_site.ConnectionString = SQL_Connection;
                ConnectionSQL_SW3_Report_site.Open();
                String FieldDescRep1 = " [REF] Text, [SITE] Text";
                SqlCommand CreatCm_site = new SqlCommand();
                CreatCm_site.Connection = ConnectionSQL_SW3_Report_site;
                CreatCm_site.CommandText = "CREATE TABLE FACESITE(" + FieldDescRep1 + ")";
                CreatCm_site.ExecuteNonQuery();
                String query2 = "INSERT INTO FACESITE (REF,SITE) VALUES('1','x')";
                using (SqlCommand cmd = new SqlCommand(query2, ConnectionSQL_SW3_Report_site))
                {
                    cmd.ExecuteNonQuery();
                }

                CreatCm_site.Connection.Close();
            }
            catch (Exception ex)
            {
                // The failure is written only to console output, with the full exception text.
                Console.WriteLine("Facesite add" + ex.ToString());
            }
        }

        private void load_Page0(object sender, EventArgs e)
        {
            // Each navigation creates a new page instance, so nothing typed on a page survives
            // leaving it.
            PageFrame.Content = new Page0();
        }

        private void load_Page3(object sender, EventArgs e)
        {
            PageFrame.Content = new Page3();
        }

        private void load_Page1(object sender, EventArgs e)
        {
            PageFrame.Content = new Page1();
        }

        private void load_Page2(object sender, EventArgs e)
        {
            // The frame is emptied before the new Page2 is assigned.
            PageFrame.Content = null;
                PageFrame.Content = new Page2();
        }

        private void Backto_Page1(object sender, EventArgs e)
        {
            // Going back builds a new Page1 rather than restoring the earlier instance.
            PageFrame.Content = new Page1();
        }

        private void Backto_Page0(object sender, EventArgs e)
        {
            PageFrame.Content = new Page0();
        }

        private void Close_Program(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Uses the Windows Script Host COM object to write a .lnk file to the current user's
        /// desktop. An existing shortcut with the same name is overwritten by Save.
        /// </summary>
        private void CreateShortcut(object sender, EventArgs e)
        {
            // SpecialFolders.Item takes its index as a ref object, so the folder name is boxed
            // into a variable.
            object shDesktop = "Desktop";
            WshShell shell = new WshShell();
            string shortcutAddress = (string)shell.SpecialFolders.Item(ref shDesktop) + @"\Softwin3 Start.lnk";
            // CreateShortcut only builds the shortcut object. Nothing is written to disk until
            // Save runs.
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutAddress);
            shortcut.Description = "Softwin3 Start";
            // Ctrl+Shift+3 launches the shortcut's target from anywhere once the shortcut is saved
            // on the desktop.
            shortcut.Hotkey = "Ctrl+Shift+3";
            shortcut.TargetPath = @"c:\softwin3\exe\callarel_start.exe";
            shortcut.IconLocation = @"C:\Softwin3\exe\CALLAREL_Start_32.ico";
            // The target program receives the listed executable names and the full path of a
            // further program as its arguments.
            shortcut.Arguments = @"/start /audit callarel_server.exe callarel_client.exe callarel_repserver.exe C:\Softwin3\exe\Hikvision\ObdaVel.exe";
            shortcut.Save();
        }
    }

}
