/*
 * Lets the user pick one reader from READER_STATUS as a virtual trigger, then sets up an EVENT
 * row, an EVENT_TRIGGER row and an EVENT_EVENT row for each of four face events, numbered 510,
 * 512, 514 and 516, in the Access database. On OK the steps run in a fixed order and pass their
 * results through static Class_References values: first the chosen reader reference, then the
 * EVENT references, then the EVENT_TRIGGER references. Final_Event writes those trigger references
 * back into EVENT.EV_ALGO, and Setup_Event_Event then links event, trigger and reader in
 * EVENT_EVENT. On a later run, trigger and link rows that already exist are updated rather than
 * added again. Each database step opens its own connection to the same fixed file, refills the
 * shared table and closes the connection.
 */
namespace ValroZa
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    /// <summary>
    /// Interaction logic for Window_TriggerReader.xaml
    /// </summary>


    public partial class Window_TriggerReader : Window
    {
        /// <summary>
        /// Every database method replaces these four objects with new ones, so between calls they
        /// hold only the state of the most recent query.
        /// </summary>
        OleDbConnection OLEConnection_AccessDB = new OleDbConnection();
        /// <summary>
        /// One table serves every query in turn. Clear removes rows only, so columns from earlier
        /// queries stay in the table and more collect as later fills add theirs.
        /// </summary>
        DataTable TBL_AccessDB = new DataTable();
        OleDbDataAdapter Adapter_AccessDB = new OleDbDataAdapter();
        OleDbCommandBuilder Builder_AccessDB = new OleDbCommandBuilder();

        public Window_TriggerReader()
        {
            InitializeComponent();
            // The reader rows must be in TBL_AccessDB before Load_Reader_Names reads them, so this
            // order matters.
            Load_AccessDB();
            Load_Reader_Names();
        }

        /// <summary>
        /// Reads each reader's reference and name into TBL_AccessDB. Column 0 is REFERENCE and
        /// column 1 is NAME, the positions Load_Reader_Names uses. Nothing is written back, so the
        /// command builder here has no effect.
        /// </summary>
        private void Load_AccessDB()
        {
            String SWDbpath = "c:\\softwin3\\database\\Access.mdb";
            OLEConnection_AccessDB = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + SWDbpath + ";Persist Security Info=False");
            OLEConnection_AccessDB.Open();
            TBL_AccessDB.Clear();
            Adapter_AccessDB = new OleDbDataAdapter("SELECT DISTINCT REFERENCE, NAME FROM READER_STATUS WHERE REFERENCE > 0", OLEConnection_AccessDB);
            Builder_AccessDB = new OleDbCommandBuilder(Adapter_AccessDB);
            Adapter_AccessDB.Fill(TBL_AccessDB);
            OLEConnection_AccessDB.Close();
        }

        /// <summary>
        /// Adds one list item per reader row. Each item is a one-element
        /// List&lt;Class_AppOption&gt;, which is why the other handlers always read element [0].
        /// Every item starts unchecked.
        /// </summary>
        public void Load_Reader_Names()
        {
            foreach (DataRow row in TBL_AccessDB.Rows)
            {
                List<Class_AppOption> tbl_Appoption = new List<Class_AppOption>();
                tbl_Appoption.Clear();
                String name = row[1].ToString();
                String reference = row[0].ToString();
                tbl_Appoption.Add(new Class_AppOption() { Yes_Bool = false, Reference = reference, str_name = name });
                LVapps.Items.Add(tbl_Appoption);
            }
        }

        /// <summary>
        /// Closes the window without writing anything to the database.
        /// </summary>
        private void btn_No_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs the whole setup. Setup_Event must come before Setup_Event_Trigger, which needs the
        /// Event_Ref values. Final_Event needs the EventTrig_Ref values, and Setup_Event_Event
        /// needs all of them.
        /// </summary>
        private void btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            Load_Selected_Reader();
            // The reader query keeps only REFERENCE > 0, so a checked row always gives a non-zero
            // value, and 0 can only mean nothing is checked.
            if (Class_References.Virtual_Reader_Ref == 0)
            {
                MessageBox.Show("Select a reader that will act as a\nvirtule trigger for Hikvision events", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            Setup_Event();
            Setup_Event_Trigger();
            Final_Event();
            Setup_Event_Event();
        }

        /// <summary>
        /// If several rows were checked, the last one wins. If none are checked, Virtual_Reader_Ref
        /// is 0.
        /// </summary>
        public void Load_Selected_Reader()
        {
            // Starts at 0 so that an empty or unchecked list is reported as no selection.
            Class_References.Virtual_Reader_Ref = 0;
            foreach (var item in LVapps.Items)
            {
                List<Class_AppOption> lst_Appoption = item as List<Class_AppOption>;
                if (lst_Appoption[0].Yes_Bool == true)
                {
                    // Reference holds the text of the REFERENCE column, so Convert.ToInt32 turns
                    // it back into the number.
                    Class_References.Virtual_Reader_Ref = Convert.ToInt32(lst_Appoption[0].Reference);
                    Console.WriteLine((lst_Appoption[0].Reference).ToString() + " - " + (lst_Appoption[0].str_name).ToString());
                }
            }
        }

        /// <summary>
        /// Makes the selected row the only checked one. When nothing is selected, SelectedIndex is
        /// -1, no index matches, and every row is cleared.
        /// </summary>
        private void LVapps_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Console.WriteLine(LVapps.SelectedIndex.ToString());
            int index = LVapps.SelectedIndex;
            int index_count = LVapps.Items.Count;

            for (int i = 0; i < index_count; i++)
            {
                var item = LVapps.Items[i];
                List<Class_AppOption> lst_Appoption = item as List<Class_AppOption>;
                if (i == index)
                {
                    lst_Appoption[0].Yes_Bool = true;
                }
                else
                {
                    lst_Appoption[0].Yes_Bool = false;
                }
                // Refreshes the view so the list redraws the flags just changed.
                LVapps.Items.Refresh();
            }
            LVapps.Items.Refresh();
        }


        /// <summary>
        /// Finds or claims four EVENT rows, one for each face event, then gives each one its name
        /// and a temporary "EV-51x" tag in EV_ALGO so Final_Event can find it later. Each row's
        /// REFERENCE is stored in Class_References.Event_Ref_51x.
        /// </summary>
        private void Setup_Event()
        {
            String SWDbpath = "c:\\softwin3\\database\\Access.mdb";
            OLEConnection_AccessDB = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + SWDbpath + ";Persist Security Info=False");
            OLEConnection_AccessDB.Open();
            TBL_AccessDB.Clear();
            string PC_Name = "Face Add-" + Class_References.PC_Name;
            // OLE DB binds "?" placeholders by position, not by name, so the four AddWithValue
            // calls below must stay in this order. Rows with a null EV_ALGO come back as free rows
            // that can take a missing role.
            Adapter_AccessDB = new OleDbDataAdapter("SELECT * FROM EVENT WHERE EV_NAME = ? OR EV_NAME = ? OR EV_NAME = ? OR EV_NAME = ? OR EV_ALGO IS NULL", OLEConnection_AccessDB);
            Adapter_AccessDB.SelectCommand.Parameters.AddWithValue("@ev_add", PC_Name);
            Adapter_AccessDB.SelectCommand.Parameters.AddWithValue("@ev_remove", "Face Remove-" + Class_References.PC_Name);
            Adapter_AccessDB.SelectCommand.Parameters.AddWithValue("@ev_download", "Face DB Download-" + Class_References.PC_Name);
            Adapter_AccessDB.SelectCommand.Parameters.AddWithValue("@ev_clean", "Face DB Clean-" + Class_References.PC_Name);
            Builder_AccessDB = new OleDbCommandBuilder(Adapter_AccessDB);
            Adapter_AccessDB.Fill(TBL_AccessDB);

            // At least four rows must come back, or indexing throws. A row keeps the role whose
            // name it has; the untagged rows fill the roles still missing.
            DataRow[] rows = Class_EventsUpdate.EventRows(TBL_AccessDB);
            Class_References.Event_Ref_510 = Convert.ToInt32(rows[0]["REFERENCE"]);
            rows[0]["EV_NAME"] = "Face Add-" + Class_References.PC_Name;
            rows[0]["EV_ALGO"] = "EV-510";

            Class_References.Event_Ref_512 = Convert.ToInt32(rows[1]["REFERENCE"]);
            rows[1]["EV_NAME"] = "Face Remove-" + Class_References.PC_Name;
            rows[1]["EV_ALGO"] = "EV-512";

            Class_References.Event_Ref_514 = Convert.ToInt32(rows[2]["REFERENCE"]);
            rows[2]["EV_NAME"] = "Face DB Download-" + Class_References.PC_Name;
            rows[2]["EV_ALGO"] = "EV-514";

            Class_References.Event_Ref_516 = Convert.ToInt32(rows[3]["REFERENCE"]);
            rows[3]["EV_NAME"] = "Face DB Clean-" + Class_References.PC_Name;
            rows[3]["EV_ALGO"] = "EV-516";

            // The command builder creates UPDATE statements for the four edited rows, and this
            // call writes them to EVENT.
            Adapter_AccessDB.Update(TBL_AccessDB);
            OLEConnection_AccessDB.Close();
        }

        /// <summary>
        /// For each face event, updates the EVENT_TRIGGER row whose TR_EVENT matches that event, or
        /// inserts a new one. The trigger references it uses are stored in
        /// Class_References.EventTrig_Ref_51x.
        /// </summary>
        private void Setup_Event_Trigger()
        {
            String SWDbpath = "c:\\softwin3\\database\\Access.mdb";
            OLEConnection_AccessDB = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + SWDbpath + ";Persist Security Info=False");
            OLEConnection_AccessDB.Open();
            TBL_AccessDB.Clear();
            Adapter_AccessDB = new OleDbDataAdapter("SELECT * FROM EVENT_TRIGGER WHERE REFERENCE > 0", OLEConnection_AccessDB);
            Builder_AccessDB = new OleDbCommandBuilder(Adapter_AccessDB);
            Adapter_AccessDB.Fill(TBL_AccessDB);
            // An empty EVENT_TRIGGER table makes Max throw. New references continue from the
            // highest reference.
            int last_ref = TBL_AccessDB.Select().Max(r => Convert.ToInt32(r["REFERENCE"]));
            Console.WriteLine(last_ref.ToString());
            // add_count grows only when a row is inserted. Example: if last_ref is 40, 510 already
            // has a trigger and the other three do not, then 512 gets 41, 514 gets 42 and 516 gets
            // 43.
            int add_count = 1;
            int et_ref_510, et_ref_512, et_ref_514, et_ref_516;
            String SQL_Str_510, SQL_Str_512, SQL_Str_514, SQL_Str_516;
            // This is a DataTable filter expression, not SQL. It finds an existing trigger for the
            // EVENT row picked in Setup_Event.
            DataRow[] get_Row_510 = TBL_AccessDB.Select($"TR_EVENT = {Class_References.Event_Ref_510.ToString()}");
            if (get_Row_510.Length != 0)
            {
                et_ref_510 = Convert.ToInt32(get_Row_510[0]["REFERENCE"]);
                // An existing trigger keeps its other columns. Only TR_STAT, set to the event
                // number, and TR_TYPE, set to 1, are reset.
                SQL_Str_510 = "UPDATE EVENT_TRIGGER " + "SET [TR_STAT] = 510," + "[TR_TYPE] = 1" + " WHERE REFERENCE = " + et_ref_510.ToString();
            }
            else
            {
                et_ref_510 = last_ref + add_count;

                SQL_Str_510 = "INSERT INTO EVENT_TRIGGER" +
                        $"(REFERENCE,ALARM,TR_EVENT,TR_STAT,TR_SYS,TR_TYPE,TR_VALUE,TR_XREF,PARAM1,PARAM2)" +
                        $" VALUES" +
                        $"('{et_ref_510.ToString()}','0','{Class_References.Event_Ref_510.ToString()}','510','0','1','0','0','0','0')";
                add_count++;
            }
            DataRow[] get_Row_512 = TBL_AccessDB.Select($"TR_EVENT = {Class_References.Event_Ref_512.ToString()}");
            if (get_Row_512.Length != 0)
            {
                et_ref_512 = Convert.ToInt32(get_Row_512[0]["REFERENCE"]);
                SQL_Str_512 = "UPDATE EVENT_TRIGGER " + "SET [TR_STAT] = 512," + "[TR_TYPE] = 1" + " WHERE REFERENCE = " + et_ref_512.ToString();
            }
            else
            {
                et_ref_512 = last_ref + add_count;

                SQL_Str_512 = "INSERT INTO EVENT_TRIGGER" +
                        $"(REFERENCE,ALARM,TR_EVENT,TR_STAT,TR_SYS,TR_TYPE,TR_VALUE,TR_XREF,PARAM1,PARAM2)" +
                        $" VALUES" +
                        $"('{et_ref_512.ToString()}','0','{Class_References.Event_Ref_512.ToString()}','512','0','1','0','0','0','0')";
                add_count++;
            }
            DataRow[] get_Row_514 = TBL_AccessDB.Select($"TR_EVENT = {Class_References.Event_Ref_514.ToString()}");
            if (get_Row_514.Length != 0)
            {
                et_ref_514 = Convert.ToInt32(get_Row_514[0]["REFERENCE"]);
                SQL_Str_514 = "UPDATE EVENT_TRIGGER " + "SET [TR_STAT] = 514," + "[TR_TYPE] = 1" + " WHERE REFERENCE = " + et_ref_514.ToString();
            }
            else
            {
                et_ref_514 = last_ref + add_count;

                SQL_Str_514 = "INSERT INTO EVENT_TRIGGER" +
                        $"(REFERENCE,ALARM,TR_EVENT,TR_STAT,TR_SYS,TR_TYPE,TR_VALUE,TR_XREF,PARAM1,PARAM2)" +
                        $" VALUES" +
                        $"('{et_ref_514.ToString()}','0','{Class_References.Event_Ref_514.ToString()}','514','0','1','0','0','0','0')";
                add_count++;
            }
            DataRow[] get_Row_516 = TBL_AccessDB.Select($"TR_EVENT = {Class_References.Event_Ref_516.ToString()}");
            if (get_Row_516.Length != 0)
            {
                et_ref_516 = Convert.ToInt32(get_Row_516[0]["REFERENCE"]);
                SQL_Str_516 = "UPDATE EVENT_TRIGGER " + "SET [TR_STAT] = 516," + "[TR_TYPE] = 1" + " WHERE REFERENCE = " + et_ref_516.ToString();
            }
            else
            {
                // This is the last of the four, so add_count is not increased afterwards.
                et_ref_516 = last_ref + add_count;

                SQL_Str_516 = "INSERT INTO EVENT_TRIGGER" +
                        $"(REFERENCE,ALARM,TR_EVENT,TR_STAT,TR_SYS,TR_TYPE,TR_VALUE,TR_XREF,PARAM1,PARAM2)" +
                        $" VALUES" +
                        $"('{et_ref_516.ToString()}','0','{Class_References.Event_Ref_516.ToString()}','516','0','1','0','0','0','0')";
            }

            // Final_Event and Setup_Event_Event read these references. They are stored before the
            // SQL runs and match the rows the statements create or update.
            Class_References.EventTrig_Ref_510 = et_ref_510;
            Class_References.EventTrig_Ref_512 = et_ref_512;
            Class_References.EventTrig_Ref_514 = et_ref_514;
            Class_References.EventTrig_Ref_516 = et_ref_516;

            using (OleDbCommand cmd = new OleDbCommand(SQL_Str_510, OLEConnection_AccessDB))
            {
                cmd.ExecuteNonQuery();
            }

            using (OleDbCommand cmd = new OleDbCommand(SQL_Str_512, OLEConnection_AccessDB))
            {
                cmd.ExecuteNonQuery();
            }

            using (OleDbCommand cmd = new OleDbCommand(SQL_Str_514, OLEConnection_AccessDB))
            {
                cmd.ExecuteNonQuery();
            }

            using (OleDbCommand cmd = new OleDbCommand(SQL_Str_516, OLEConnection_AccessDB))
            {
                cmd.ExecuteNonQuery();
            }
            OLEConnection_AccessDB.Close();
        }

        /// <summary>
        /// Replaces each temporary "EV-51x" tag that Setup_Event wrote with the matching trigger
        /// reference. Once this has run, a row's tag is a number and no longer matches this LIKE
        /// pattern.
        /// </summary>
        private void Final_Event()
        {
            String SWDbpath = "c:\\softwin3\\database\\Access.mdb";
            OLEConnection_AccessDB = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + SWDbpath + ";Persist Security Info=False");
            OLEConnection_AccessDB.Open();
            TBL_AccessDB.Clear();
            Adapter_AccessDB = new OleDbDataAdapter("SELECT DISTINCT REFERENCE, EV_ALGO FROM EVENT WHERE EV_ALGO LIKE 'EV-51%'", OLEConnection_AccessDB);
            Builder_AccessDB = new OleDbCommandBuilder(Adapter_AccessDB);
            Adapter_AccessDB.Fill(TBL_AccessDB);
            Console.WriteLine("check rows");
            Console.WriteLine(TBL_AccessDB.Rows.Count.ToString());

            // A row matched by the pattern but carrying none of the four exact tags is left as it
            // is.
            foreach (DataRow row in TBL_AccessDB.Rows)
            {
                if (row["EV_ALGO"].ToString() == "EV-510")
                {
                    Console.WriteLine(row[0].ToString());
                    // The integer is stored in EV_ALGO as the column's own type, and Update writes
                    // it back to EVENT.
                    row["EV_ALGO"] = Class_References.EventTrig_Ref_510;
                }

                else if (row["EV_ALGO"].ToString() == "EV-512")
                {
                    Console.WriteLine(row[0].ToString());
                    row["EV_ALGO"] = Class_References.EventTrig_Ref_512;
                }

                else if (row["EV_ALGO"].ToString() == "EV-514")
                {
                    Console.WriteLine(row[0].ToString());
                    row["EV_ALGO"] = Class_References.EventTrig_Ref_514;
                }

                else if (row["EV_ALGO"].ToString() == "EV-516")
                {
                    Console.WriteLine(row[0].ToString());
                    row["EV_ALGO"] = Class_References.EventTrig_Ref_516;
                }
            }

            Adapter_AccessDB.Update(TBL_AccessDB);
            OLEConnection_AccessDB.Close();
        }

        /// <summary>
        /// For each face event, updates the EVENT_EVENT row whose EVENT_REF is that event, or
        /// inserts one. The row ties the event to the chosen reader in EEV_SYS and to its trigger
        /// reference, written with a "~" prefix.
        /// </summary>
        private void Setup_Event_Event()
        {
            String SWDbpath = "c:\\softwin3\\database\\Access.mdb";
            OLEConnection_AccessDB = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + SWDbpath + ";Persist Security Info=False");
            OLEConnection_AccessDB.Open();
            TBL_AccessDB.Clear();
            Adapter_AccessDB = new OleDbDataAdapter("SELECT * FROM EVENT_EVENT WHERE REFERENCE > 0", OLEConnection_AccessDB);
            Builder_AccessDB = new OleDbCommandBuilder(Adapter_AccessDB);
            Adapter_AccessDB.Fill(TBL_AccessDB);

            // As with triggers, an empty EVENT_EVENT table throws here, and new references count
            // on from the highest reference.
            int last_ref = TBL_AccessDB.Select().Max(r => Convert.ToInt32(r["REFERENCE"]));

            int ee_ref_510, ee_ref_512, ee_ref_514, ee_ref_516;

            String SQL_Str_510, SQL_Str_512, SQL_Str_514, SQL_Str_516;
            // As in Setup_Event_Trigger, new references go up by one only for each row actually
            // inserted.
            int add_count = 1;

            DataRow[] get_Row_510 = TBL_AccessDB.Select($"EVENT_REF = {Class_References.Event_Ref_510.ToString()}");
            if (get_Row_510.Length != 0)
            {
                ee_ref_510 = Convert.ToInt32(get_Row_510[0]["REFERENCE"]);
                // EEV_STAT is 47 for events 510 and 514 and 48 for 512 and 516. The single "?" for
                // EEV_PC is filled from PC_Reference when the command runs.
                SQL_Str_510 = "UPDATE EVENT_EVENT " +
                    "SET [EEV_STAT] = 47," +
                    $"[EEV_SYS] = {Class_References.Virtual_Reader_Ref.ToString()}, [EEV_TYPE] = 1, [EVENT_REF] = {Class_References.Event_Ref_510.ToString()}, [EEV_PC] = ?, [EEV_VALUE] = 0, [EEV_XREF] = '~{Class_References.EventTrig_Ref_510.ToString()}'" +
                    " WHERE REFERENCE = " + ee_ref_510.ToString();
            }
            else
            {
                ee_ref_510 = last_ref + add_count;

                // Values are listed in the same order as the column list, and "?" takes the place
                // of EEV_PC.
                SQL_Str_510 = "INSERT INTO EVENT_EVENT" +
                $"(REFERENCE,ALARM,EEV_STAT,EEV_SYS,EEV_TYPE,EVENT_REF,EEV_APP,EEV_PC,EEV_VALUE,EEV_XREF,PARAM1,PARAM2,PARAM3)" +
                $" VALUES" +
                $"('{ee_ref_510.ToString()}','0','47','{Class_References.Virtual_Reader_Ref.ToString()}','1','{Class_References.Event_Ref_510.ToString()}'," +
                $"'0',?,'0','~{Class_References.EventTrig_Ref_510.ToString()}','0','0','0')";
                add_count++;
            }

            DataRow[] get_Row_512 = TBL_AccessDB.Select($"EVENT_REF = {Class_References.Event_Ref_512.ToString()}");
            if (get_Row_512.Length != 0)
            {
                ee_ref_512 = Convert.ToInt32(get_Row_512[0]["REFERENCE"]);
                SQL_Str_512 = "UPDATE EVENT_EVENT " +
                    "SET [EEV_STAT] = 48," +
                    $"[EEV_SYS] = {Class_References.Virtual_Reader_Ref.ToString()}, [EEV_TYPE] = 1, [EVENT_REF] = {Class_References.Event_Ref_512.ToString()}, [EEV_PC] = ?, [EEV_VALUE] = 0, [EEV_XREF] = '~{Class_References.EventTrig_Ref_512.ToString()}'" +
                    " WHERE REFERENCE = " + ee_ref_512.ToString();
            }
            else
            {
                ee_ref_512 = last_ref + add_count;

                SQL_Str_512 = "INSERT INTO EVENT_EVENT" +
                $"(REFERENCE,ALARM,EEV_STAT,EEV_SYS,EEV_TYPE,EVENT_REF,EEV_APP,EEV_PC,EEV_VALUE,EEV_XREF,PARAM1,PARAM2,PARAM3)" +
                $" VALUES" +
                $"('{ee_ref_512.ToString()}','0','48','{Class_References.Virtual_Reader_Ref.ToString()}','1','{Class_References.Event_Ref_512.ToString()}'," +
                $"'0',?,'0','~{Class_References.EventTrig_Ref_512.ToString()}','0','0','0')";
                add_count++;
            }

            DataRow[] get_Row_514 = TBL_AccessDB.Select($"EVENT_REF = {Class_References.Event_Ref_514.ToString()}");
            if (get_Row_514.Length != 0)
            {
                ee_ref_514 = Convert.ToInt32(get_Row_514[0]["REFERENCE"]);
                SQL_Str_514 = "UPDATE EVENT_EVENT " +
                    "SET [EEV_STAT] = 47," +
                    $"[EEV_SYS] = {Class_References.Virtual_Reader_Ref.ToString()}, [EEV_TYPE] = 1, [EVENT_REF] = {Class_References.Event_Ref_514.ToString()}, [EEV_PC] = ?, [EEV_XREF] = 0, [EEV_VALUE] = '~{Class_References.EventTrig_Ref_514.ToString()}'" +
                    " WHERE REFERENCE = " + ee_ref_514.ToString();
            }
            else
            {
                ee_ref_514 = last_ref + add_count;

                SQL_Str_514 = "INSERT INTO EVENT_EVENT" +
                $"(REFERENCE,ALARM,EEV_STAT,EEV_SYS,EEV_TYPE,EVENT_REF,EEV_APP,EEV_PC,EEV_VALUE,EEV_XREF,PARAM1,PARAM2,PARAM3)" +
                $" VALUES" +
                $"('{ee_ref_514.ToString()}','0','47','{Class_References.Virtual_Reader_Ref.ToString()}','1','{Class_References.Event_Ref_514.ToString()}'," +
                $"'0',?,'~{Class_References.EventTrig_Ref_514.ToString()}','0','0','0','0')";
                add_count++;
            }

            DataRow[] get_Row_516 = TBL_AccessDB.Select($"EVENT_REF = {Class_References.Event_Ref_516.ToString()}");
            if (get_Row_516.Length != 0)
            {
                ee_ref_516 = Convert.ToInt32(get_Row_516[0]["REFERENCE"]);
                SQL_Str_516 = "UPDATE EVENT_EVENT " +
                    "SET [EEV_STAT] = 48," +
                    $"[EEV_SYS] = {Class_References.Virtual_Reader_Ref.ToString()}, [EEV_TYPE] = 1, [EVENT_REF] = {Class_References.Event_Ref_516.ToString()}, [EEV_PC] = ?, [EEV_XREF] = 0, [EEV_VALUE] = '~{Class_References.EventTrig_Ref_516.ToString()}'" +
                    " WHERE REFERENCE = " + ee_ref_516.ToString();
            }
            else
            {
                ee_ref_516 = last_ref + add_count;

                SQL_Str_516 = "INSERT INTO EVENT_EVENT" +
                $"(REFERENCE,ALARM,EEV_STAT,EEV_SYS,EEV_TYPE,EVENT_REF,EEV_APP,EEV_PC,EEV_VALUE,EEV_XREF,PARAM1,PARAM2,PARAM3)" +
                $" VALUES" +
                $"('{ee_ref_516.ToString()}','0','48','{Class_References.Virtual_Reader_Ref.ToString()}','1','{Class_References.Event_Ref_516.ToString()}'," +
                $"'0',?,'~{Class_References.EventTrig_Ref_516.ToString()}','0','0','0','0')";
            }
            // Each statement has exactly one "?", so one parameter is enough. A null PC_Reference
            // is sent as DBNull, which stores a database NULL.
            using (OleDbCommand cmd = new OleDbCommand(SQL_Str_510, OLEConnection_AccessDB))
            {
                cmd.Parameters.AddWithValue("@pc", (object)Class_References.PC_Reference ?? DBNull.Value);
                cmd.ExecuteNonQuery();
            }

            using (OleDbCommand cmd = new OleDbCommand(SQL_Str_512, OLEConnection_AccessDB))
            {
                cmd.Parameters.AddWithValue("@pc", (object)Class_References.PC_Reference ?? DBNull.Value);
                cmd.ExecuteNonQuery();
            }

            using (OleDbCommand cmd = new OleDbCommand(SQL_Str_514, OLEConnection_AccessDB))
            {
                cmd.Parameters.AddWithValue("@pc", (object)Class_References.PC_Reference ?? DBNull.Value);
                cmd.ExecuteNonQuery();
            }

            using (OleDbCommand cmd = new OleDbCommand(SQL_Str_516, OLEConnection_AccessDB))
            {
                cmd.Parameters.AddWithValue("@pc", (object)Class_References.PC_Reference ?? DBNull.Value);
                cmd.ExecuteNonQuery();
            }
            // The connection is closed only after all four statements have run on it.
            OLEConnection_AccessDB.Close();
        }
    }
}
