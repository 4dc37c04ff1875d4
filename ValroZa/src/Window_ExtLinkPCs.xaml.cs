/*
 * Shows the workstation records from an Access database as a tickable list and, on OK, writes link
 * and message configuration for each ticked workstation. The constructor fills TBL_AccessDB from
 * PC_NAMES, and Load_PCNames turns each row into a list item; selecting an item toggles its tick.
 * OK first sets the system type in GENERAL, then passes each ticked workstation through the static
 * Class_References fields to Install_ExtLink, which claims two EXT_LINKS rows and then calls
 * Install_ExtLink_Message to claim three EXT_LINK_MSGS rows. The connection, table and adapter
 * fields are shared and refilled by each step in turn, so only the latest query result is held.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Windows;
using System.Windows.Controls;

namespace ValroZa
{
    public partial class Window_ExtLinkPCs : Window
    {
        /// <summary>
        /// Each load or install method replaces this connection and adapter and clears the table
        /// before filling it, so later steps overwrite the data of earlier ones.
        /// </summary>
        OleDbConnection OLEConnection_AccessDB = new OleDbConnection();
        System.Data.DataTable TBL_AccessDB = new System.Data.DataTable();
        OleDbDataAdapter Adapter_AccessDB = new OleDbDataAdapter();
        OleDbCommandBuilder Builder_AccessDB = new OleDbCommandBuilder();

        OleDbConnection OLEConnection_Check = new OleDbConnection();
        System.Data.DataTable TBL_Check = new System.Data.DataTable();
        OleDbDataAdapter Adapter_Check = new OleDbDataAdapter();
        OleDbCommandBuilder Builder_Check = new OleDbCommandBuilder();

        public Window_ExtLinkPCs()
        {
            InitializeComponent();

            // Load_AccessDB_PC must run first because Load_PCNames only reads TBL_AccessDB. Both
            // must come after InitializeComponent, which creates LVapps.
            Load_AccessDB_PC();
            Load_PCNames();
        }

        //------------------------------------------------------------------------------------------------------
        //--------------------------sql connection manipulation-------------------------------------------------
        //------------------------------------------------------------------------------------------------------

        private void Load_AccessDB_PC()
        {
            ///path to access mdb
            string connectionpath_Check = @"c:\softwin3\database\Access.mdb";

            //Open Access connection
            OLEConnection_AccessDB = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=" + connectionpath_Check + ";Persist Security Info=False");
            OLEConnection_AccessDB.Open();

            // Clear removes rows left by an earlier fill so they are not appended to; the columns
            // stay.
            TBL_AccessDB.Clear();

            // Rows with a REFERENCE of zero or below are left out, and DISTINCT drops repeated
            // reference and name pairs.
            Adapter_AccessDB = new OleDbDataAdapter(@"SELECT DISTINCT REFERENCE, PC_NAME FROM PC_NAMES WHERE REFERENCE > 0", OLEConnection_AccessDB);
            Builder_AccessDB = new OleDbCommandBuilder(Adapter_AccessDB);
            Adapter_AccessDB.Fill(TBL_AccessDB);

            //Close Access connection
            OLEConnection_AccessDB.Close();
        }

        //------------------------------------------------------------------------------------------------------
        //--------------------------end of sql connection manipulation------------------------------------------
        //------------------------------------------------------------------------------------------------------

        //------------------------------------------------------------------------------------------------------
        //--------------------------Selected Additional options-------------------------------------------------
        //------------------------------------------------------------------------------------------------------

        public void Load_PCNames()
        {
            // Each row becomes its own one-element list of Class_AppOption, so every LVapps item
            // is a list and later code always reads element [0]. An empty table leaves the list
            // empty.
            foreach (System.Data.DataRow row in TBL_AccessDB.Rows)
            {
                List<Class_AppOption> List_Items = new List<Class_AppOption>();

                List_Items.Clear();

                // Column 0 is REFERENCE and column 1 is PC_NAME, following the SELECT order. Both
                // are kept as strings.
                string ref_string = row[0].ToString();
                string name_string = row[1].ToString();

                List_Items.Add(new Class_AppOption()
                {
                    Yes_Bool = false,
                    Reference = ref_string,
                    str_name = name_string,
                });

                LVapps.Items.Add(List_Items);
            }
        }

        //------------------------------------------------------------------------------------------------------
        //--------------------------End of Selected Additional options------------------------------------------
        //------------------------------------------------------------------------------------------------------

        private void btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            // The GENERAL update runs once, before any per-workstation install. The window stays
            // open afterwards.
            Install_ExtType();
            Load_Selected_PC_List();
        }

        public void Install_ExtType()
        {
            ///path to access mdb
            string connectionpath_Check = @"c:\softwin3\database\Access.mdb";
            

            //Open Access connection
            OLEConnection_AccessDB = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=" + connectionpath_Check + ";Persist Security Info=False");
            OLEConnection_AccessDB.Open();

            // Only the GENERAL row with REFERENCE 1 is changed. If that row does not exist,
            // ExecuteNonQuery affects nothing and raises no error.
            string sql_SET_EXTSYS_TYPE = "UPDATE [GENERAL] SET [EXTSYS_TYPE] = 2 WHERE REFERENCE = 1";
            using (OleDbCommand cmnd = new OleDbCommand(sql_SET_EXTSYS_TYPE, OLEConnection_AccessDB))
            {
                cmnd.ExecuteNonQuery();
            }
            //Close Access connection
            OLEConnection_AccessDB.Close();
        }

        public void Load_Selected_PC_List()
        {
            // Ticked items are installed in list order. Each one overwrites the Class_References
            // values, so after the loop they hold the last ticked workstation.
            foreach (var r in LVapps.Items)
            {
                List<Class_AppOption> List_Items = r as List<Class_AppOption>;

                if (List_Items[0].Yes_Bool == true)
                {
                    Console.WriteLine(List_Items[0].str_name.ToString());
                    // These static fields are the only way Install_ExtLink learns which
                    // workstation to configure.
                    Class_References.PC_Name = List_Items[0].str_name.ToString();
                    Class_References.PC_Reference = List_Items[0].Reference.ToString();

                    Install_ExtLink();
                }
            }

            // The trigger reader window opens even if nothing was ticked or an install stopped
            // with an error message.
            Window_TriggerReader triggerReaderWindow = new Window_TriggerReader();
            triggerReaderWindow.Show();
        }

        public void Install_ExtLink()
        {
            ///path to access mdb
            string connectionpath_Check = @"c:\softwin3\database\Access.mdb";


            //Open Access connection
            OLEConnection_AccessDB = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=" + connectionpath_Check + ";Persist Security Info=False");
            OLEConnection_AccessDB.Open();

            TBL_AccessDB.Clear();

            // Candidates are free rows, meaning NAME is null and REFERENCE is positive, plus rows
            // already named for this workstation. OleDb parameters are positional, so the listen
            // name must be added before the send name; the @ names are not used for matching. For
            // example, PC_Name "PC1" searches for "PC1_Listen" and "PC1_Send".
            Adapter_AccessDB = new OleDbDataAdapter(@"SELECT DISTINCT REFERENCE, APP, HOST, NAME, PC, PORT, TALK FROM EXT_LINKS WHERE NAME IS NULL AND REFERENCE > 0 " +
                                                        "OR NAME = ? " +
                                                        "OR NAME = ? ", OLEConnection_AccessDB);
            Adapter_AccessDB.SelectCommand.Parameters.AddWithValue("@ListenName", Class_References.PC_Name + "_Listen");
            Adapter_AccessDB.SelectCommand.Parameters.AddWithValue("@SendName", Class_References.PC_Name + "_Send");
            // The builder produces the UPDATE command that Adapter_AccessDB.Update uses later to
            // write the edited rows back.
            Builder_AccessDB = new OleDbCommandBuilder(Adapter_AccessDB);
            Adapter_AccessDB.Fill(TBL_AccessDB);

            // Two rows are needed, one for listen and one for send. With fewer, the method returns
            // before Install_ExtLink_Message, so no message rows are written for this workstation.
            if (TBL_AccessDB.Rows.Count < 2)
            {
                MessageBox.Show("Not enough space available for Hikvision configuration\nPlease contact Solnovan", "Configuration Error", MessageBoxButton.OK, MessageBoxImage.Hand);

                //Close Access connection
                OLEConnection_AccessDB.Close();

                return;
            }
            else
            {
                // A row already named for this workstation keeps its role; free rows fill the rest.
                System.Data.DataRow[] rows = Class_EventsUpdate.RowsByName(TBL_AccessDB, "NAME", "NAME IS NULL", Class_References.PC_Name + "_Listen", Class_References.PC_Name + "_Send");

                ///Listen
                Class_References.PC_Listen_Ref = Convert.ToInt32(rows[0]["REFERENCE"]);
                // The listen row's REFERENCE has just been saved in PC_Listen_Ref for
                // Install_ExtLink_Message. The row is then pointed at the loopback host on port
                // 7500 and tied to the workstation's reference. Convert.ToInt32 throws if that
                // reference string is not numeric.
                rows[0]["APP"] = 0;
                rows[0]["HOST"] = "127.0.0.1";
                rows[0]["NAME"] = Class_References.PC_Name + "_Listen";
                rows[0]["PC"] = Convert.ToInt32(Class_References.PC_Reference);
                rows[0]["PORT"] = 7500;
                rows[0]["TALK"] = 1;

                ///Send
                Class_References.PC_Send_Ref = Convert.ToInt32(rows[1]["REFERENCE"]);
                // The send row gets the same settings except port 7800, and its REFERENCE is saved
                // in PC_Send_Ref.
                rows[1]["APP"] = 0;
                rows[1]["HOST"] = "127.0.0.1";
                rows[1]["NAME"] = Class_References.PC_Name + "_Send";
                rows[1]["PC"] = Convert.ToInt32(Class_References.PC_Reference);
                rows[1]["PORT"] = 7800;
                rows[1]["TALK"] = 1;

                // Only the rows edited above are written back; the other candidate rows stay
                // unchanged.
                Adapter_AccessDB.Update(TBL_AccessDB);

                //Close Access connection
                OLEConnection_AccessDB.Close();

                // This runs after the link rows are saved and relies on PC_Listen_Ref and
                // PC_Send_Ref having just been set.
                Install_ExtLink_Message();

                // The shared table now holds the EXT_LINK_MSGS rows loaded by
                // Install_ExtLink_Message, so this prints that count, not the link count.
                Console.WriteLine(TBL_AccessDB.Rows.Count);
            }
        }

        public void Install_ExtLink_Message()
        {
            ///path to access mdb
            string connectionpath_Check = @"c:\softwin3\database\Access.mdb";


            //Open Access connection
            OLEConnection_AccessDB = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=" + connectionpath_Check + ";Persist Security Info=False");
            OLEConnection_AccessDB.Open();

            TBL_AccessDB.Clear();

            // Candidates are unlinked rows with a positive REFERENCE, plus rows already linked to
            // either reference. The listen value must be added before the send value because the
            // parameters are positional.
            Adapter_AccessDB = new OleDbDataAdapter(@"SELECT * FROM EXT_LINK_MSGS WHERE LINK_REF IS NULL and REFERENCE > 0 " +
                                                            "OR LINK_REF = ? " +
                                                            "OR LINK_REF = ?", OLEConnection_AccessDB);
            Adapter_AccessDB.SelectCommand.Parameters.AddWithValue("@ListenRef", Class_References.PC_Listen_Ref);
            Adapter_AccessDB.SelectCommand.Parameters.AddWithValue("@SendRef", Class_References.PC_Send_Ref);
            Builder_AccessDB = new OleDbCommandBuilder(Adapter_AccessDB);
            Adapter_AccessDB.Fill(TBL_AccessDB);

            // Three rows are needed. They are assigned in the order the query returns them: the
            // first two go to the listen link and the third to the send link.
            if (TBL_AccessDB.Rows.Count < 3)
            {
                MessageBox.Show("Not enough space available for Hikvision configuration\nPlease contact Solnovan", "Configuration Error", MessageBoxButton.OK, MessageBoxImage.Hand);

                //Close Access connection
                OLEConnection_AccessDB.Close();

                return;
            }
            else
            {
                ///ON
                TBL_AccessDB.Rows[0]["LINK_REF"] = Class_References.PC_Listen_Ref;
                // Each row gets a fixed message string, and its role comes only from its position
                // in the table.
                TBL_AccessDB.Rows[0]["MESSAGE"] = "T1700";
                
                ///OFF
                TBL_AccessDB.Rows[1]["LINK_REF"] = Class_References.PC_Listen_Ref;
                TBL_AccessDB.Rows[1]["MESSAGE"] = "T1200";

                ///SEND
                TBL_AccessDB.Rows[2]["LINK_REF"] = Class_References.PC_Send_Ref;
                TBL_AccessDB.Rows[2]["MESSAGE"] = "T3000";

                Adapter_AccessDB.Update(TBL_AccessDB);

                //Close Access connection
                OLEConnection_AccessDB.Close();
            }
        }

        private void LVapps_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //this is for soft selection
            Console.WriteLine(LVapps.SelectedIndex.ToString());

            // Selecting a row toggles its tick, which is the only way Yes_Bool changes. The row is
            // unselected again afterwards, so clicking it once more toggles it back.
            if (LVapps.SelectedIndex < 0)
            {
                // UnselectAll below fires this handler again with no selection, and this return
                // ends that second call.
                return;
            }
            object item = LVapps.Items[LVapps.SelectedIndex];
            List<Class_AppOption> List_Items = item as List<Class_AppOption>;
            Console.WriteLine(List_Items[0].str_name.ToString());

            ////This is hard selection
            if (List_Items[0].Yes_Bool == true)
            {
                List_Items[0].Yes_Bool = false;
            }
            else
            {
                List_Items[0].Yes_Bool = true;
            }

            // Refresh redraws the items so the changed tick is shown.
            LVapps.Items.Refresh();
            LVapps.UnselectAll();
        }

        private void chk_Selected_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btn_No_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window without writing anything to the database.
            Close();
        }
    }
}
