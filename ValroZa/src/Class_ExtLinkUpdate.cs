/*
 * Writes this workstation's external-link setup into the database chosen by
 * Class_References.DB_Type: SQL Server through SqlClient, and anything other than "SQL" through
 * the Jet OLE DB provider on a fixed Access file. The two Install_ExtType methods each run one
 * UPDATE on GENERAL. Install_ExtLink and Install_ExtLink_Message load candidate rows into one
 * shared static DataTable, set values and write them back through an adapter whose UPDATE comes
 * from a command builder. Install_ExtLink must run first, because it sets PC_Listen_Ref and
 * PC_Send_Ref, which Install_ExtLink_Message uses to choose and tag message rows.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace ValroZa
{
    class Class_ExtLinkUpdate
    {

       
        /// <summary>
        /// The connection, table, adapter and builder are static and shared by every method, so
        /// each method rebuilds or clears them before use. The table is cleared rather than
        /// recreated, which removes the rows of the previous load before the next Fill.
        /// </summary>
        static OleDbConnection OLEConnection_AccessDB = new OleDbConnection();
        static DataTable TBL_SQLAccessDB = new DataTable();
        static OleDbDataAdapter Adapter_AccessDB = new OleDbDataAdapter();
        static OleDbCommandBuilder Builder_AccessDB = new OleDbCommandBuilder();

        /// <summary>
        /// One SqlConnection object is reused. Its ConnectionString can only be reassigned while it
        /// is closed, so each path that finishes must close it before another method here runs.
        /// </summary>
        static SqlConnection Connection_SQLDB = new SqlConnection();
        static SqlDataAdapter Adapter_SQLDB = new SqlDataAdapter();
        static SqlCommandBuilder Builder_SQLDB = new SqlCommandBuilder();



        /// <summary>
        /// Sets EXTSYS_TYPE to 2 on the GENERAL row whose REFERENCE is 1. If no such row exists,
        /// the UPDATE changes nothing and raises no error.
        /// </summary>
        public static void Install_ExtTypeAccess()
        {
            string MyDatabasePath = @"c:\softwin3\database\Access.mdb";
            
            OLEConnection_AccessDB = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;" +
                                                         "Data Source=" + MyDatabasePath + ";" +
                                                         "Persist Security Info=False");

            OLEConnection_AccessDB.Open();

            string SQLq = "UPDATE [GENERAL] SET [EXTSYS_TYPE] = 2 WHERE REFERENCE = 1";
            using (OleDbCommand cmd = new OleDbCommand(SQLq, OLEConnection_AccessDB))
            {
                cmd.ExecuteNonQuery();
            }

            OLEConnection_AccessDB.Close();
        }

        /// <summary>
        /// Runs the same UPDATE against SQL Server. It does not check DB_Type, so the caller picks
        /// which of the two install methods runs.
        /// </summary>
        public static void Install_ExtTypeSQL()
        {
            // Server, login and password come from Class_References as Page0 set them. The
            // 10-second Connect Timeout makes Open fail quickly when the server cannot be reached.
            var connectionString = "Server=" + Class_References.DB_SQLInstanceName + @";Database=DB_SOLNOVAN_DATA;Uid=" + Class_References.SQL_Login + ";Pwd=" + Class_References.SQL_PW + ";Connect Timeout=10;User Instance=false;";
            Connection_SQLDB.ConnectionString = connectionString; 
            Connection_SQLDB.Open();

           
            string SQLq = "UPDATE [GENERAL] SET [EXTSYS_TYPE] = 2 WHERE REFERENCE = 1";
            using(SqlCommand cmd = new SqlCommand(SQLq, Connection_SQLDB))
            {
                cmd.ExecuteNonQuery();
            }

            Connection_SQLDB.Close();

        }

        public static void Install_ExtLink()
        {
            if(Class_References.DB_Type == "SQL")
            {
                var connectionString = "Server=" + Class_References.DB_SQLInstanceName + @";Database=DB_SOLNOVAN_DATA;Uid=" + Class_References.SQL_Login + ";Pwd=" + Class_References.SQL_PW + ";Connect Timeout=10;User Instance=false;";
                Connection_SQLDB.ConnectionString = connectionString;
                Connection_SQLDB.Open();
                TBL_SQLAccessDB.Clear();
                // AND binds tighter than OR, so the filter returns unnamed rows with a positive
                // REFERENCE plus any row already named for this PC. Example: with PC_Name DESK1 it
                // also matches DESK1_Listen and DESK1_Send, so a repeat run reuses those rows.
                Adapter_SQLDB = new SqlDataAdapter("SELECT DISTINCT REFERENCE, APP, HOST, NAME, PC, PORT, TALK FROM EXT_LINKS WHERE NAME IS NULL AND REFERENCE > 0 " +
                                                   "OR NAME = @ListenName OR NAME = @SendName ", Connection_SQLDB);
                Adapter_SQLDB.SelectCommand.Parameters.AddWithValue("@ListenName", Class_References.PC_Name + "_Listen");
                Adapter_SQLDB.SelectCommand.Parameters.AddWithValue("@SendName", Class_References.PC_Name + "_Send");
                // Creating the builder attaches it to the adapter, and the later Update uses the
                // UPDATE command it generates from this SELECT.
                Builder_SQLDB = new SqlCommandBuilder(Adapter_SQLDB);
                Adapter_SQLDB.Fill(TBL_SQLAccessDB);
            }
            else
            {
                string MyDatabasePath = @"c:\softwin3\database\Access.mdb";
                OLEConnection_AccessDB = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;" +
                                                             "Data Source=" + MyDatabasePath + ";" +
                                                             "Persist Security Info=False");


                OLEConnection_AccessDB.Open();
                TBL_SQLAccessDB.Clear();
                // OLE DB parameters are matched by position, not by name. The two AddWithValue
                // calls below must keep the order of the question marks: listen name first, send
                // name second.
                Adapter_AccessDB = new OleDbDataAdapter("SELECT DISTINCT REFERENCE, APP, HOST, NAME, PC, PORT, TALK FROM EXT_LINKS WHERE NAME IS NULL AND REFERENCE > 0 " +
                                                     "OR NAME = ? OR NAME = ? ", OLEConnection_AccessDB);
                Adapter_AccessDB.SelectCommand.Parameters.AddWithValue("?", Class_References.PC_Name + "_Listen");
                Adapter_AccessDB.SelectCommand.Parameters.AddWithValue("?", Class_References.PC_Name + "_Send");
                Builder_AccessDB = new System.Data.OleDb.OleDbCommandBuilder(Adapter_AccessDB);
                Adapter_AccessDB.Fill(TBL_SQLAccessDB);
               
               

            }

            // Two rows are needed, one for the listen link and one for the send link. With fewer,
            // nothing is written and the connection is only closed.
            if (TBL_SQLAccessDB.Rows.Count < 2)
            {
                System.Windows.MessageBox.Show("Not enough space available for Hikvision configuration\nPlease contact Solnovan", 
                                                "Configuration Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                if (Class_References.DB_Type == "SQL")
                {
                    Connection_SQLDB.Close();
                }
                else
                {
                    OLEConnection_AccessDB.Close();
                }
            }
            else
            {
                // A row already named for this workstation keeps its role; free rows fill the rest.
                DataRow[] rows = Class_EventsUpdate.RowsByName(TBL_SQLAccessDB, "NAME", "NAME IS NULL", Class_References.PC_Name + "_Listen", Class_References.PC_Name + "_Send");
                // rows[0] becomes the listen link and rows[1] the send link, and their REFERENCE
                // values are kept for Install_ExtLink_Message. Both links point at the local
                // machine with APP 0 and TALK 1, and differ only in name and in port, 7500 against
                // 7800.
                Class_References.PC_Listen_Ref = Convert.ToInt32(rows[0]["REFERENCE"]);
                rows[0]["APP"] = 0;
                rows[0]["HOST"] = "127.0.0.1";
                rows[0]["NAME"] = Class_References.PC_Name + "_Listen";
                // PC_Reference is a string, so Convert.ToInt32 throws FormatException if it is not
                // a whole number, and nothing is written in that case.
                rows[0]["PC"] = Convert.ToInt32(Class_References.PC_Reference);
                rows[0]["PORT"] = 7500;
                rows[0]["TALK"] = 1;

                Class_References.PC_Send_Ref = Convert.ToInt32(rows[1]["REFERENCE"]);
                rows[1]["APP"] = 0;
                rows[1]["HOST"] = "127.0.0.1";
                rows[1]["NAME"] = Class_References.PC_Name + "_Send";
                rows[1]["PC"] = Convert.ToInt32(Class_References.PC_Reference);
                rows[1]["PORT"] = 7800;
                rows[1]["TALK"] = 1;

                // Update sends only the rows whose values changed, then closes the connection so
                // the next method can reuse it.
                if (Class_References.DB_Type == "SQL")
                {
                    Adapter_SQLDB.Update(TBL_SQLAccessDB);
                    Connection_SQLDB.Close();
                }
                else
                {
                    Adapter_AccessDB.Update(TBL_SQLAccessDB);
                    OLEConnection_AccessDB.Close();
                }
                Console.WriteLine(TBL_SQLAccessDB.Rows.Count);
            }    
        }

        /// <summary>
        /// Claims three EXT_LINK_MSGS rows for the two links made by Install_ExtLink: two for the
        /// listen link and one for the send link. The SQL and Access branches differ only in their
        /// connection and adapter types.
        /// </summary>
        public static void Install_ExtLink_Message()
        {
            if (Class_References.DB_Type == "SQL")
            {
                var connectionString = "Server=" + Class_References.DB_SQLInstanceName + @";Database=DB_SOLNOVAN_DATA;Uid=" + Class_References.SQL_Login + ";Pwd=" + Class_References.SQL_PW + ";Connect Timeout=10;User Instance=false;";
                Connection_SQLDB.ConnectionString = connectionString;
                Connection_SQLDB.Open();
                TBL_SQLAccessDB.Clear();
                // The link references are concatenated into the filter as numbers. Example: listen
                // 12 and send 13 give "LINK_REF = 12 OR LINK_REF = 13", so rows tagged by an
                // earlier run are loaded along with free rows whose LINK_REF is NULL.
                Adapter_SQLDB = new SqlDataAdapter("SELECT * FROM EXT_LINK_MSGS WHERE LINK_REF IS NULL and REFERENCE > 0 OR LINK_REF = "
                                                    + Class_References.PC_Listen_Ref.ToString() + " OR LINK_REF = "
                                                    + Class_References.PC_Send_Ref.ToString(), Connection_SQLDB);
                Builder_SQLDB = new SqlCommandBuilder(Adapter_SQLDB);
                Adapter_SQLDB.Fill(TBL_SQLAccessDB);

                if (TBL_SQLAccessDB.Rows.Count < 3)
                {
                    System.Windows.MessageBox.Show("Not enough space available for Hikvision configuration\nPlease contact Solnovan", "Configuration Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    Connection_SQLDB.Close();
                }
                else
                {
                    // There is no ORDER BY, so the first three rows are whichever the database
                    // returns first. Rows 0 and 1 go to the listen link and row 2 to the send
                    // link, each with its own message code. With fewer than three rows, only the
                    // error box appears.
                    TBL_SQLAccessDB.Rows[0]["LINK_REF"] = Class_References.PC_Listen_Ref;
                    TBL_SQLAccessDB.Rows[0]["MESSAGE"] = "T1700";

                    TBL_SQLAccessDB.Rows[1]["LINK_REF"] = Class_References.PC_Listen_Ref;
                    TBL_SQLAccessDB.Rows[1]["MESSAGE"] = "T1200";

                    TBL_SQLAccessDB.Rows[2]["LINK_REF"] = Class_References.PC_Send_Ref;
                    TBL_SQLAccessDB.Rows[2]["MESSAGE"] = "T3000";

                    Adapter_SQLDB.Update(TBL_SQLAccessDB);
                    Connection_SQLDB.Close();
                }
            }
            else
            {
                string MyDatabasePath = @"c:\softwin3\database\Access.mdb";
                OLEConnection_AccessDB = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;" +
                                                             "Data Source=" + MyDatabasePath + ";" +
                                                             "Persist Security Info=False");


                OLEConnection_AccessDB.Open();
                TBL_SQLAccessDB.Clear();
                // The filter is the same as in the SQL branch. If both references are still 0, as
                // they are before Install_ExtLink runs, it matches free rows and rows whose
                // LINK_REF is 0.
                Adapter_AccessDB = new OleDbDataAdapter("SELECT * FROM EXT_LINK_MSGS WHERE LINK_REF IS NULL and REFERENCE > 0 OR LINK_REF = "
                                                        + Class_References.PC_Listen_Ref.ToString() + " OR LINK_REF = "
                                                        + Class_References.PC_Send_Ref.ToString(), OLEConnection_AccessDB);
                Builder_AccessDB = new System.Data.OleDb.OleDbCommandBuilder(Adapter_AccessDB);
                Adapter_AccessDB.Fill(TBL_SQLAccessDB);
               

                if (TBL_SQLAccessDB.Rows.Count < 3)             
                {
                    System.Windows.MessageBox.Show("Not enough space available for Hikvision configuration\nPlease contact Solnovan", "Configuration Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    OLEConnection_AccessDB.Close();
                }
                else
                {
                    TBL_SQLAccessDB.Rows[0]["LINK_REF"] = Class_References.PC_Listen_Ref;
                    TBL_SQLAccessDB.Rows[0]["MESSAGE"] = "T1700";

                    TBL_SQLAccessDB.Rows[1]["LINK_REF"] = Class_References.PC_Listen_Ref;
                    TBL_SQLAccessDB.Rows[1]["MESSAGE"] = "T1200";

                    TBL_SQLAccessDB.Rows[2]["LINK_REF"] = Class_References.PC_Send_Ref;
                    TBL_SQLAccessDB.Rows[2]["MESSAGE"] = "T3000";

                    Adapter_AccessDB.Update(TBL_SQLAccessDB);
                    OLEConnection_AccessDB.Close();
                }
                
            }

        }
    }

   

}
