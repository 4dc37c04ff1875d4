/*
 * Loads the computer list for a choice of client computers, and passes the ticked ones on in
 * shared static state. The constructor reads distinct REFERENCE/PC_NAME rows with REFERENCE > 0
 * from PC_NAMES into TBL_SQLAccessDB. It reads SQL Server or a fixed .mdb file, as
 * Class_References.DB_Type selects. Load_PCNames then turns each row into a ListView item.
 * Clicking an item toggles its tick. OK copies the ticked items into Class_References.PC_List and
 * moves on only when at least one is ticked. The navigation buttons raise static events for
 * whatever hosts the page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;


namespace ValroZa
{
    /// <summary>
    /// Interaction logic for Page1.xaml
    /// </summary>
    public partial class Page1 : System.Windows.Controls.Page
    {
        /// <summary>
        /// These events are static, so they are shared by every Page1 instance. They are raised
        /// with Invoke, so a handler has to be attached before the matching button is clicked.
        /// </summary>
        public static event EventHandler Evn_Trigger_Page2;
        public static event EventHandler Evn_Trigger_BackToP0;
        public static event EventHandler Evn_Trigger_Close;

        System.Data.OleDb.OleDbConnection OLEConnection_AccessDB = new OleDbConnection();
        /// <summary>
        /// Filled by whichever loader the constructor picks, and read afterwards by Load_PCNames.
        /// </summary>
        DataTable TBL_SQLAccessDB = new DataTable();

        OleDbDataAdapter Adapter_AccessDB = new OleDbDataAdapter();
        OleDbCommandBuilder Builder_AccessDB = new OleDbCommandBuilder();

        SqlConnection Connection_SQLDB = new SqlConnection();
        SqlDataAdapter Adapter_SQLDB = new SqlDataAdapter();
        SqlCommandBuilder Builder_SQLDB = new SqlCommandBuilder();


        /// <summary>
        /// The load has to run before Load_PCNames, which only reads the table. Any DB_Type other
        /// than exactly "SQL" selects the .mdb file.
        /// </summary>
        public Page1()
        {
            InitializeComponent();

            if (Class_References.DB_Type == "SQL")
            {
                Load_SQLDB_PC();
            }
            else
            {
                Load_AccessDB_PC();
            }

            Load_PCNames();     
        }

        private void Load_AccessDB_PC()
        {
            String str_c_Database = @"c:\softwin3\database\Access.mdb";
            OLEConnection_AccessDB = new OleDbConnection(@"Provider=Microsoft.Jet.OLEDB.4.0;" +
            @"Data Source=" + str_c_Database + ";Persist Security Info=False");
            // Open runs before the try, so a failed open throws out of the constructor before the
            // finally is reached.
            OLEConnection_AccessDB.Open();
            try
            {
                // Fill adds rows to what the table already holds, so it is emptied first to avoid
                // the same computers appearing twice.
                TBL_SQLAccessDB.Clear();
            
                    Adapter_AccessDB = new OleDbDataAdapter("SELECT DISTINCT REFERENCE, PC_NAME FROM PC_NAMES WHERE REFERENCE > 0",
                 OLEConnection_AccessDB);

                Builder_AccessDB = new OleDbCommandBuilder(Adapter_AccessDB);

                // Columns come in SELECT order, so column 0 is REFERENCE and column 1 is PC_NAME,
                // as Load_PCNames expects.
                Adapter_AccessDB.Fill(TBL_SQLAccessDB);
            }
            finally
            {
                OLEConnection_AccessDB.Close();
            }
        }

        /// <summary>
        /// Any failure, such as a refused login or the 10-second connect timeout, is caught and
        /// reported in a message box. The constructor then goes on with an empty table, and the
        /// list shows no computers.
        /// </summary>
        private void Load_SQLDB_PC()
        {
            try
            {            
            String strSQL = "Server=" + Class_References.DB_SQLInstanceName + ";Database=DB_SOLNOVAN_DATA;" +
                "Uid=" + Class_References.SQL_Login + ";Pwd=" + Class_References.SQL_PW + ";Connect Timeout=10;User Instance=false;";
                Connection_SQLDB.ConnectionString = strSQL;
                Connection_SQLDB.Open();

            TBL_SQLAccessDB.Clear();
        
                Adapter_SQLDB = new SqlDataAdapter("SELECT DISTINCT REFERENCE, PC_NAME FROM PC_NAMES WHERE REFERENCE > 0", Connection_SQLDB);
                Builder_SQLDB = new SqlCommandBuilder(Adapter_SQLDB);
                Adapter_SQLDB.Fill(TBL_SQLAccessDB);
                Connection_SQLDB.Close();
            }
            catch (Exception)
            {
                // Closing a connection that never opened does not throw, so this is valid on every
                // failure path.
                Connection_SQLDB.Close();
                System.Windows.MessageBox.Show("SQL Server connection error.\nCkeck Login name and Password for SQL Server\n" + Class_References.DB_SQLInstanceName,
            "SQL Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

    /// <summary>
    /// Each row becomes its own one-element List&lt;Class_AppOption&gt;, and that list is the
    /// ListView item, which is why every handler reads element [0]. A NULL cell turns into an empty
    /// string through ToString.
    /// </summary>
    public void Load_PCNames()
    {
        foreach (DataRow dr in TBL_SQLAccessDB.Rows)
        {
            List<Class_AppOption> lst_var = new List<Class_AppOption>();
            lst_var.Clear();
            String str_contend = dr[0].ToString();
            String str_Name = dr[1].ToString();

            lst_var.Add(new Class_AppOption()
            {
                Yes_Bool = false,
                Reference = str_contend,
                str_name = str_Name
            });

            // Items are added directly rather than through ItemsSource, so later changes to
            // Yes_Bool only show after Items.Refresh.
            LVapps.Items.Add(lst_var);
        }
    }

    /// <summary>
    /// PC_List is rebuilt from the current ticks on every click, so unticking all computers and
    /// clicking again shows the error rather than moving on.
    /// </summary>
    private void btn_Ok_Click(object sender, RoutedEventArgs e)
    {
        Load_Selected_PC_List();
        if (Class_References.PC_List.Count > 0)
        {
                    Evn_Trigger_Page2.Invoke(this, EventArgs.Empty);
            }
        else
        {

            System.Windows.MessageBox.Show("No computer name selected.\nPlease select a client computer name that will\nbe configured for the Hikvision application.", 
                "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }

    public void Load_Selected_PC_List()
    {
        // Cleared first so repeated OK clicks do not pile up duplicate tuples.
        Class_References.PC_List.Clear();

        foreach (var item in LVapps.Items)
        {
            List<Class_AppOption> FileSettings = item as List<Class_AppOption>;
            if (FileSettings[0].Yes_Bool)
            {
                String PC_name = FileSettings[0].str_name.ToString();
                String PC_Ref = FileSettings[0].Reference.ToString();
                // Item1 holds the reference and Item2 the name; Page2 reads them in that order
                // into PC_Reference and PC_Name.
                Class_References.PC_List.Add(new Tuple<string, string>(PC_Ref, PC_name));
            }
        }
    }

    /// <summary>
    /// A selection toggles the tick on the selected item, so the list can hold many ticked
    /// computers. The item is unselected again afterwards, so clicking it once more toggles it back.
    /// </summary>
    private void LVapps_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        Console.WriteLine(LVapps.SelectedIndex.ToString());
        int indexNumber = LVapps.SelectedIndex;
        // SelectedIndex is -1 whenever the selection is cleared; there is nothing to toggle then.
        if (indexNumber < 0)
        {
            return;
        }
        var item = LVapps.Items[indexNumber];
        List<Class_AppOption> FileSettings = item as List<Class_AppOption>;
        Console.WriteLine(FileSettings[0].str_name.ToString());
        if (FileSettings[0].Yes_Bool)
        {
            FileSettings[0].Yes_Bool = false;
        }
        else
        {
            FileSettings[0].Yes_Bool = true;
        }
        // Redraws the items so the changed tick becomes visible. For example, clicking a ticked
        // row turns Yes_Bool from true to false.
        LVapps.Items.Refresh();
        // Clearing the selection raises SelectionChanged again with index -1, which the early
        // return above absorbs.
        LVapps.UnselectAll();
        }

    private void chk_Selected_Click(object sender, RoutedEventArgs e)
    {

    }

    private void btn_No_Click(object sender, RoutedEventArgs e)
    {
        // Returns to the previous page through the host's handler. Nothing in PC_List is changed
        // here.
        Evn_Trigger_BackToP0.Invoke(this, EventArgs.Empty);
    }

    private void btn_Ok_Exit(object sender, RoutedEventArgs e)
    {
        Evn_Trigger_Close.Invoke(this, EventArgs.Empty);
    }
  }
}
