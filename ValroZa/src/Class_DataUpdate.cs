/*
 * Registers one face-recognition device type in a program's databases, either in Access files
 * through the Jet OLE DB provider or in a SQL Server database. It adds lookup rows for device type
 * 30 and serial type 4, rewrites the texts for statuses 47 and 48, and sets message texts. It also
 * writes fixed template bytes onto cards, creates key, site, serial-number and mask tables, and
 * claims a program slot. Each public static method is a separate step that opens its own
 * connections, makes its changes and closes them, and callers choose the Access or the SQL
 * variant. Shared static adapters, command builders and DataTables carry rows from Fill to Update
 * inside one method. Some steps swallow exceptions silently, while others show a message box or
 * let the exception reach the caller.
 */
using System.Linq;
using System.Text;
using System.Windows;
using System.IO;
using System;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Media.TextFormatting;
using Microsoft.Win32;

namespace ValroZa
{
    /// <summary>
    /// Sets up a face-camera brand in the Softwin3 databases, either as Access files under
    /// c:\Softwin3 or as the DB_SOLNOVAN_DATA database on SQL Server. All ADO objects are static
    /// and shared, so these methods are meant to run one at a time.
    /// </summary>
    class Class_DataUpdate
    {
        #region Registry

        /// <summary>
        /// CreateSubKey creates the key under HKEY_CURRENT_USER if it is missing and opens it
        /// writable, so constructing an instance writes to the registry.
        /// </summary>
        Microsoft.Win32.RegistryKey Reg_Save = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\SC_Modules\SC_HIKFacial");
        /// <summary>
        /// OpenSubKey without a writable flag opens the key read-only and would yield null for a
        /// missing key. Field initializers run in textual order, so Reg_Save has already created
        /// the key by the time this line runs.
        /// </summary>
        Microsoft.Win32.RegistryKey Reg_Get = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\SC_Modules\SC_HIKFacial");

        #endregion

        #region ADO Access variables
        /// <summary>
        /// Only the reference is readonly. Each method reassigns ConnectionString before calling
        /// Open, which is allowed only while the connection is closed.
        /// </summary>
        static readonly OleDbConnection ConnectionAccess_SW3_Report = new OleDbConnection();
        static readonly OleDbConnection ConnectionAccess_SW3_Config = new OleDbConnection();
        /// <summary>
        /// These fields are not readonly because each load replaces them with a new adapter bound
        /// to its SELECT text. The matching builder must be created from that adapter, or Update
        /// has no INSERT or UPDATE command to run.
        /// </summary>
        static OleDbDataAdapter AdapterAccess_SW3_Config = new OleDbDataAdapter();
        static OleDbDataAdapter AdapterAccess_SW3_Report_Type = new OleDbDataAdapter();
        static OleDbDataAdapter AdapterAccess_SW3_Report_Status = new OleDbDataAdapter();
        static OleDbDataAdapter AdapterAccess_SW3_Report_SNtype = new OleDbDataAdapter();
        static OleDbCommandBuilder BuilderAccess_SW3_Config = new OleDbCommandBuilder();
        static OleDbCommandBuilder BuilderAccess_SW3_Report_Type = new OleDbCommandBuilder();
        static OleDbCommandBuilder BuilderAccess_SW3_Report_Status = new OleDbCommandBuilder();
        static OleDbCommandBuilder BuilderAccess_SW3_Report_SNtype = new OleDbCommandBuilder();
        #endregion
        /// <summary>
        /// Holds the connection to the config database that Load_SW3_Database_All uses for its
        /// direct UPDATE statements on MESSAGES.
        /// </summary>
        static readonly OleDbConnection ConnectionAccess_SW3Database = new OleDbConnection();
        /// <summary>
        /// These are the SQL Server counterparts of the Access status and serial-type adapters, and
        /// Load_SW3_Report_SQL replaces them on each call.
        /// </summary>
        static SqlDataAdapter AdapterSQL_SW3_Report_Status = new SqlDataAdapter();
        static SqlDataAdapter AdapterSQL_SW3_Report_SNtype = new SqlDataAdapter();
        static SqlCommandBuilder BuilderSQL_SW3_Report_SNtype = new SqlCommandBuilder();
        static SqlCommandBuilder BuilderSQL_SW3_Report_Status = new SqlCommandBuilder();

        #region ADO SQL variables
        
        /// <summary>
        /// This shared connection stays open across the three fills and the status Update in
        /// Load_SW3_Report_SQL. Fill leaves an already-open connection open.
        /// </summary>
        static readonly SqlConnection ConnectionSQL_SW3_Report = new SqlConnection();
        static SqlDataAdapter AdapterSQL_SW3_Report = new SqlDataAdapter();
        static SqlCommandBuilder BuilderSQL_SW3_Report = new SqlCommandBuilder();

        #endregion

        #region ADO DataTables
        /// <summary>
        /// Fill adds rows to whatever a table already holds, and only TBL_SW3_Config is cleared
        /// before it is filled. A second call to a Report loader therefore appends the same rows
        /// again, which the existence checks still handle because they only look for a match.
        /// </summary>
        static readonly DataTable TBL_SW3_Config = new DataTable();
        static readonly DataTable TBL_SW3_Report_Type = new DataTable();
        static readonly DataTable TBL_SW3_Report_status = new DataTable();
        static readonly DataTable TBL_SW3_Report_SNtype = new DataTable();
        static readonly DataTable TBL_SW3_Database_Message_310 = new DataTable();
        static readonly DataTable TBL_SW3_Database_Message_297 = new DataTable();

        #endregion


        #region BioTemplet ADO variables
        /// <summary>
        /// Initialize Access connection and variables
        /// </summary>
        static readonly OleDbConnection OLEConnectionAccess_SW3BioTemplet = new OleDbConnection();
        static readonly OleDbDataAdapter AdapterAccess_SW3BioTemplet = new OleDbDataAdapter();
        static readonly OleDbCommandBuilder BuilderAccess_SW3BioTemplet = new OleDbCommandBuilder();
        static readonly DataTable TBLAccess_SW3BioTemplet = new DataTable();

        /// <summary>
        /// Initialize SQL connection and variables
        /// </summary>
        static readonly SqlConnection SQLConnection_SW3BioTemplet = new SqlConnection();
        static readonly SqlDataAdapter AdapterSQL_SW3BioTemplet = new SqlDataAdapter();
        static readonly SqlCommandBuilder BuilderSQL_SW3BioTemplet = new SqlCommandBuilder();
        static readonly DataTable TBLSQL_SW3BioTemplet = new DataTable();
        #endregion
        #region Textbox

        private static string DisplayAccess = "Install must be done only on computer where the Solnovan Server program run. \r\n" +
            "Select Install to continue";

        private static string DisplaySQL = "Enter SQL Instance Name to install HIKvision protocol for Softwin3.\r\nSelect Install to continue";
        private static string txtToDisplay;
        #endregion
        #region Reg Exist

        /// <summary>
        /// Both flags are reset to false before each scan, so a result from an earlier call or from
        /// the other backend cannot skip an insert.
        /// </summary>
        static bool Ref30_Exists;
        static bool Make_Exists;

        #endregion

        /// <summary>
        /// The constructor does nothing itself, so creating an instance only runs the registry
        /// field initializers.
        /// </summary>
        public Class_DataUpdate()
        {


        }
        /// <summary>
        /// Loads FP_TYPE, the status rows 47 and 48, and SN_TYPE into the shared tables. It inserts
        /// the missing type-30 and serial-type-4 rows with direct INSERT commands, rewrites the two
        /// status texts in memory and writes them back with the adapter. Any exception outside the
        /// inner tries ends the whole step silently.
        /// </summary>
        public static void Load_SW3_Report_SQL()
        {
            try
            {
                string strCon;
                // The string uses SQL authentication with the login and password held in
                // Class_References and a 10-second connect timeout. The same text is reused below
                // for the short-lived insert connections.
                strCon = "Server=" + Class_References.DB_Info_String + ";Database=DB_SOLNOVAN_DATA;Uid=" + Class_References.SQL_Login +
                    ";Pwd=" + Class_References.SQL_PW + ";Connect Timeout=10;User Instance=false;";

                ConnectionSQL_SW3_Report.ConnectionString = strCon;

                // Opening here keeps one open connection for all fills. Otherwise each Fill would
                // open and close the connection on its own.
                ConnectionSQL_SW3_Report.Open();

                // SqlCommandBuilder can only derive update commands when the SELECT returns a key
                // or unique column of the table, which SELECT * provides if the table has one.
                AdapterSQL_SW3_Report = new SqlDataAdapter("SELECT * FROM FP_TYPE", ConnectionSQL_SW3_Report);
                BuilderSQL_SW3_Report = new SqlCommandBuilder(AdapterSQL_SW3_Report);
                AdapterSQL_SW3_Report.Fill(TBL_SW3_Report_Type);

                // For integer references the range REFERENCE > 46 and REFERENCE < 49 keeps exactly
                // 47 and 48. The three selected columns land at positions 0, 1 and 2, which the
                // rewrite loop below indexes.
                AdapterSQL_SW3_Report_Status = new SqlDataAdapter("SELECT DISTINCT REFERENCE, DESCRIPTION, DESCR_ENG FROM STATUS WHERE REFERENCE > 46 and REFERENCE < 49", ConnectionSQL_SW3_Report);
                BuilderSQL_SW3_Report_Status = new SqlCommandBuilder(AdapterSQL_SW3_Report_Status);
                AdapterSQL_SW3_Report_Status.Fill(TBL_SW3_Report_status);
                // SN_TYPE has its own empty catch. If the fill fails, the table keeps its earlier
                // rows, empty on a first call, and the outer step continues. The type-4 check then
                // finds nothing and tries the insert, whose failure is also swallowed.
                try
                {
                    AdapterSQL_SW3_Report_SNtype = new SqlDataAdapter("SELECT * FROM SN_TYPE", ConnectionSQL_SW3_Report);
                    BuilderSQL_SW3_Report_SNtype = new SqlCommandBuilder(AdapterSQL_SW3_Report_SNtype);
                    AdapterSQL_SW3_Report_SNtype.Fill(TBL_SW3_Report_SNtype);
                }
                catch
                {
                }
                #region Reg_30 Insert
                Ref30_Exists = false;

                // 30	HIKvision

                foreach (DataRow Row in TBL_SW3_Report_Type.Rows)
                {
                    // Convert.ToInt32 throws on DBNull, so a row with a null REFERENCE aborts the
                    // rest of the method through the outer catch.
                    if (Convert.ToInt32(Row["REFERENCE"]) == 30)
                    {

                        Ref30_Exists = true;
                    }
                }

                // The insert goes straight to the database and not through TBL_SW3_Report_Type.
                // The in-memory table shows row 30 only after it is filled again.
                if (!Ref30_Exists)
                {
                    


                    string insertQuery;

                    try
                    {
                        // A second connection with the same string is used, so the shared
                        // connection stays open and untouched while the INSERT runs.
                        SqlConnection connection = new SqlConnection();

                        // The Server is the name of your instances
                        // For example, MyServer\CALLAREL  would connect you to your CALLAREL instance on MyServer
                        connection.ConnectionString = strCon;

                        connection.Open();

                        // The statement writes four columns with fixed reference 30 and the same
                        // name in all three language columns.
                        insertQuery = "INSERT INTO FP_TYPE ([REFERENCE], [NAME], [NAME_ENG], [NAME_FRA]) VALUES(30,'Hikvision', 'Hikvision', 'Hikvision')";

                        using (SqlCommand cmd = new SqlCommand(insertQuery, connection))
                        {
                            // Execute the query
                            cmd.ExecuteNonQuery();
                        }

                        // Always close the connection
                        connection.Close();
                    }
                    catch (Exception e)
                    {
                       
                    }
                }
                #endregion

                #region REG_4 Insert
                // This check follows the same pattern as the type-30 check, but against SN_TYPE
                // and reference 4. It is wrapped in its own try, so a failed scan or insert does
                // not stop the status rewrite below.
                Make_Exists = false;

                try
                {
                    foreach (DataRow Row in TBL_SW3_Report_SNtype.Rows)
                    {
                        if (Convert.ToInt32(Row["REFERENCE"]) == 4)
                        {

                            Make_Exists = true;
                        }
                    }

                    if (!Make_Exists)
                    {


                        string insertQuery1;

                        try
                        {
                            // This block uses another short-lived connection so the shared
                            // connection that holds the fills stays open.
                            SqlConnection connection1 = new SqlConnection();

                            // The Server is the name of your instances
                            // For example, MyServer\CALLAREL  would connect you to your CALLAREL instance on MyServer
                            connection1.ConnectionString = strCon;

                            connection1.Open();

                            insertQuery1 = "INSERT INTO SN_Type ([REFERENCE], [TYPE_NAME]) VALUES(4,'Hikvision')";

                            using (SqlCommand cmd = new SqlCommand(insertQuery1, connection1))
                            {
                                // Execute the query
                                cmd.ExecuteNonQuery();
                            }

                            // Always close the connection
                            connection1.Close();
                        }
                        catch (Exception e)
                        {

                        }
                    }
                }
                catch
                {
                }
                #endregion

                // Only the columns at index 1 and 2, DESCRIPTION and DESCR_ENG in the SELECT
                // order, change. Assigning them marks the row Modified for the Update below.
                foreach (DataRow Row in TBL_SW3_Report_status.Rows)
                {
                    // 47	Face Add - Hikvision
                    if (Convert.ToInt32(Row["REFERENCE"]) == 47)
                    {

                        Row[1] = "Face Add - Hikvision";
                        Row[2] = "Face Add - Hikvision";
                    }

                    // 48	Face Remove - Hikvision
                    if (Convert.ToInt32(Row["REFERENCE"]) == 48)
                    {

                        Row[1] = "Face Remove - Hikvision";
                        Row[2] = "Face Remove - Hikvision";
                    }

                }
                // Update sends only rows whose RowState is Modified, through the builder's UPDATE
                // command. If the database has no row 47 or 48, nothing changes and no status row
                // is created.
                AdapterSQL_SW3_Report_Status.Update(TBL_SW3_Report_status);

                ConnectionSQL_SW3_Report.Close();
                // This blocks the calling thread for one second after the connection is closed.
                System.Threading.Thread.Sleep(1000);
            }

            catch
            { }
        }
        /// <summary>
        /// This is the Access variant of the report step and is guarded by the existence of the
        /// fixed Report.mdb path. Unlike the SQL variant, it adds the missing rows through the
        /// DataTables and adapter Update, so the in-memory tables also hold the new rows
        /// afterwards.
        /// </summary>
        public static void Load_SW3_Report_Access()
        {
            try
            {
                string Report_file = "c:\\Softwin3\\database\\Report.mdb";
                if (File.Exists(Report_file))
                {
                    // Jet OLE DB 4.0 is available only to 32-bit processes, so this connection
                    // fails to open in a 64-bit process.
                    ConnectionAccess_SW3_Report.ConnectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Report_file + ";Persist Security Info=False";

                    ConnectionAccess_SW3_Report.Open();

                    AdapterAccess_SW3_Report_Type = new OleDbDataAdapter("SELECT * FROM FP_TYPE", ConnectionAccess_SW3_Report);
                    BuilderAccess_SW3_Report_Type = new OleDbCommandBuilder(AdapterAccess_SW3_Report_Type);
                    AdapterAccess_SW3_Report_Type.Fill(TBL_SW3_Report_Type);

                    AdapterAccess_SW3_Report_Status = new OleDbDataAdapter("SELECT DISTINCT REFERENCE, DESCRIPTION, DESCR_ENG FROM STATUS WHERE REFERENCE > 46 and REFERENCE < 49", ConnectionAccess_SW3_Report);
                    BuilderAccess_SW3_Report_Status = new OleDbCommandBuilder(AdapterAccess_SW3_Report_Status);
                    AdapterAccess_SW3_Report_Status.Fill(TBL_SW3_Report_status);
                    try
                    {
                        AdapterAccess_SW3_Report_SNtype = new OleDbDataAdapter("SELECT * FROM SN_TYPE", ConnectionAccess_SW3_Report);
                        BuilderAccess_SW3_Report_SNtype = new OleDbCommandBuilder(AdapterAccess_SW3_Report_SNtype);
                        AdapterAccess_SW3_Report_SNtype.Fill(TBL_SW3_Report_SNtype);
                    }
                    catch
                    {
                    }
                    #region Reg_30 Insert
                    Ref30_Exists = false;

                    // 30	HIKvision

                    foreach (DataRow Row in TBL_SW3_Report_Type.Rows)
                    {
                        if (Convert.ToInt32(Row["REFERENCE"]) == 30)
                        {

                            Ref30_Exists = true;
                        }
                    }

                    if (!Ref30_Exists)
                    {
                        // The object array fills columns by position. FP_TYPE must therefore
                        // return REFERENCE followed by the three name columns first. An array
                        // longer than the column count throws, and missing trailing values are
                        // left null.
                        TBL_SW3_Report_Type.Rows.Add(new object[] { 30, "HIKvision", "HIKvision", "HIKvision" });
                        // Update runs the builder's INSERT for each row whose RowState is Added.
                        // Here that is only the row just added.
                        AdapterAccess_SW3_Report_Type.Update(TBL_SW3_Report_Type);
                        
                    }
                    #endregion

                    #region REG_4 Insert
                    Make_Exists =false ;
                   
                    try
                    {
                        foreach (DataRow Row in TBL_SW3_Report_SNtype.Rows)
                        {
                            if (Convert.ToInt32(Row["REFERENCE"]) == 4)
                            {

                                Make_Exists = true;
                            }
                        }

                        if (!Make_Exists)
                        {
                            // The two values map by position to the first two SN_TYPE columns, the
                            // reference and the type name.
                            TBL_SW3_Report_SNtype.Rows.Add(new object[] { 4, "HIKvision" });
                            AdapterAccess_SW3_Report_SNtype.Update(TBL_SW3_Report_SNtype);

                        }
                    }
                    catch
                    {
                    }
                    #endregion

                    foreach (DataRow Row in TBL_SW3_Report_status.Rows)
                    {
                        // 47	Face Add - Hikvision
                        if (Convert.ToInt32(Row["REFERENCE"]) == 47)
                        {

                            Row[1] = "Face Add - Hikvision";
                            Row[2] = "Face Add - Hikvision";
                        }

                        // 48	Face Remove - Hikvision
                        if (Convert.ToInt32(Row["REFERENCE"]) == 48)
                        {

                            Row[1] = "Face Remove - Hikvision";
                            Row[2] = "Face Remove - Hikvision";
                        }

                    }
                    // The rewritten texts for 47 and 48 are written back with the builder's
                    // UPDATE, and unchanged rows are skipped.
                    AdapterAccess_SW3_Report_Status.Update(TBL_SW3_Report_status);
                   
                    ConnectionAccess_SW3_Report.Close();
                    // This blocks the calling thread for three seconds after the Report file is
                    // released.
                    System.Threading.Thread.Sleep(3000);
                }
                else
                {
                    // The return sits inside the try, so the message is shown only for a missing
                    // file. Errors after the file check end silently in the catch below.
                    MessageBox.Show("Incorrect path to Softwin3 folder", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
               
            }

            catch
            { }
        }

        /// <summary>
        /// Sets three message texts in the config database with direct UPDATE statements keyed on
        /// APPLICATION_ID and MESSAGE_ID. A missing file makes the step do nothing, and an UPDATE
        /// that matches no row adds nothing. Errors only write a line to the console.
        /// </summary>
        public static void Load_SW3_Database_All()
        {
            try
            {
                string Strdatabase = "c:\\softwin3\\config\\Database.mdb";
                if (File.Exists(Strdatabase))
                {
                    // Each text is placed between single quotes inside the SQL. A text containing
                    // a single quote would end the literal early and make that statement fail.
                    string Txt_SW3_DataBase_310 = "Hikvision Template";
                    string Txt_SW3_DataBase_297 = "DB or REF No";
                    string Txt_SW3_DataBase_328 = "Hikvision Face";
                    ConnectionAccess_SW3Database.ConnectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Strdatabase + ";Persist Security Info=False";

                    ConnectionAccess_SW3Database.Open();
                    // Message 310 and message 328 are under application 6, and message 297 is
                    // under application 5. Each pair selects the row to change.
                    string query1 = "UPDATE MESSAGES SET [TEXT] = '" + Txt_SW3_DataBase_310 +
                    "' WHERE APPLICATION_ID = 6 AND MESSAGE_ID = 310";
                    using (OleDbCommand cmd1 = new OleDbCommand(query1, ConnectionAccess_SW3Database))
                    {

                        cmd1.ExecuteNonQuery();
                    }
                    string query2 = "UPDATE MESSAGES SET [TEXT] = '" + Txt_SW3_DataBase_297 +
                        "' WHERE APPLICATION_ID = 5 AND MESSAGE_ID = 297";
                    using (OleDbCommand cmd2 = new OleDbCommand(query2, ConnectionAccess_SW3Database))
                    {

                        cmd2.ExecuteNonQuery();
                    }
                    string query3 = "UPDATE MESSAGES SET [TEXT] = '" + Txt_SW3_DataBase_328 +
                        "' WHERE APPLICATION_ID = 6 AND MESSAGE_ID = 328";
                    using (OleDbCommand cmd3 = new OleDbCommand(query3, ConnectionAccess_SW3Database))
                    {
                        cmd3.ExecuteNonQuery();
                    }
                    // Close is reached only when all three updates succeed, because an exception
                    // jumps straight to the catch.
                    ConnectionAccess_SW3Database.Close();
                }
              
            }
            catch
            {
                Console.WriteLine("Error ");
            }
        }
        /// <summary>
        /// Writes fixed bytes into FP_CARDS.WAVETEMPLATE in card.mdb where it is empty, but only
        /// when that column exists. It then fills empty CARD_DATA.CM_PHOTO values with a fixed
        /// text. There is no try, so a missing file or table throws to the caller.
        /// </summary>
        public static void Insert_Templet_ACCESS()
        {
            string Strcard = "C:\\Softwin3\\database\\card.mdb";
            string Strcon_softwin_card;
            // ColumnExists opens its own connection to the same card.mdb path. A missing database
            // therefore throws here, before anything is written.
            if (ColumnExists("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=C:\\Softwin3\\database\\card.mdb;Persist Security Info=False", "FP_CARDS", "WAVETEMPLATE") == true)
            {
                TBLAccess_SW3BioTemplet.Clear();

                Strcon_softwin_card = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Strcard + ";Persist Security Info=False";

                OLEConnectionAccess_SW3BioTemplet.ConnectionString = Strcon_softwin_card;
                OLEConnectionAccess_SW3BioTemplet.Open();
                // Encoding.ASCII gives one byte per character, so the 17-character text becomes a
                // 17-byte array.
                byte[] byteArray = Encoding.ASCII.GetBytes("Hikvision Templet");
                // OLE DB binds the ? placeholders by position, and the name passed to AddWithValue
                // is ignored. The IS NULL condition keeps existing templates, so a rerun changes
                // only cards that are still empty.
                string query2 = "UPDATE FP_CARDS SET [WAVETEMPLATE] = ? WHERE REFERENCE > 0 AND [WAVETEMPLATE] IS NULL";
                using (OleDbCommand cmd2 = new OleDbCommand(query2, OLEConnectionAccess_SW3BioTemplet))
                {
                    cmd2.Parameters.AddWithValue("@TEMPLET", byteArray);
                    cmd2.ExecuteNonQuery();
                }
                OLEConnectionAccess_SW3BioTemplet.Close();
            }
            // This part runs whether or not the column check passed, and reopens the shared
            // connection that was closed above.
            string Strcard1 = "C:\\Softwin3\\database\\card.mdb";
            string Strcon_softwin_card1;

            Strcon_softwin_card1 = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Strcard1 + ";Persist Security Info=False";
            OLEConnectionAccess_SW3BioTemplet.ConnectionString = Strcon_softwin_card1;
            OLEConnectionAccess_SW3BioTemplet.Open();
            // Only cards with REFERENCE above 0 and no photo value are changed, so rows already
            // holding a photo value keep it.
            string query1 = "UPDATE CARD_DATA SET CM_PHOTO = 'Photo path' WHERE REFERENCE > 0 AND CM_PHOTO IS NULL";
            using (OleDbCommand cmd1 = new OleDbCommand(query1, OLEConnectionAccess_SW3BioTemplet))
            {

                cmd1.ExecuteNonQuery();
            }
            OLEConnectionAccess_SW3BioTemplet.Close();
        }

        /// <summary>
        /// Writes the same 17 bytes into five template columns and sets Q_FACE to 10 for every card
        /// with REFERENCE above 0. Unlike the Access variant, there is no IS NULL filter, so
        /// existing values are replaced on each run. Exceptions reach the caller.
        /// </summary>
        public static void Insert_Templet_SQL()
        {
            string Strcon_softwin_card =
                       "Server=" + Class_References.DB_Info_String + ";Database=DB_SOLNOVAN_DATA;Uid=" + Class_References.SQL_Login +
                       ";Pwd=" + Class_References.SQL_PW + ";Connect Timeout=10;User Instance=false;";
            SQLConnection_SW3BioTemplet.ConnectionString = Strcon_softwin_card;
            SQLConnection_SW3BioTemplet.Open();

            byte[] byteArray = Encoding.ASCII.GetBytes("Hikvision Templet"); 
            // SqlClient binds @TEMPLET by name. Passing a byte array to AddWithValue makes it a
            // varbinary parameter.
            string query1 = "UPDATE FP_CARDS SET [FINGER2] = @TEMPLET WHERE REFERENCE > 0";
            using (SqlCommand cmd1 = new SqlCommand(query1, SQLConnection_SW3BioTemplet))
            {
                cmd1.Parameters.AddWithValue("@TEMPLET", byteArray);
                cmd1.ExecuteNonQuery();
            }

            string query2 = "UPDATE FP_CARDS SET [FINGER2_2] = @TEMPLET WHERE REFERENCE > 0";
            using (SqlCommand cmd2 = new SqlCommand(query2, SQLConnection_SW3BioTemplet))
            {
                cmd2.Parameters.AddWithValue("@TEMPLET", byteArray);
                cmd2.ExecuteNonQuery();
            }

            // This statement sets a number and takes no parameter.
            string query3 = "UPDATE FP_CARDS SET [Q_FACE] = 10 WHERE REFERENCE > 0";
            using (SqlCommand cmd3 = new SqlCommand(query3, SQLConnection_SW3BioTemplet))
            {
                cmd3.ExecuteNonQuery();
            }

            string query4 = "UPDATE FP_CARDS SET [WAVETEMPLATE] = @TEMPLET WHERE REFERENCE > 0";
            using (SqlCommand cmd4 = new SqlCommand(query4, SQLConnection_SW3BioTemplet))
            {
                cmd4.Parameters.AddWithValue("@TEMPLET", byteArray);
                cmd4.ExecuteNonQuery();
            }

            string query5 = "UPDATE FP_CARDS SET [PALMTEMPLATE] = @TEMPLET WHERE REFERENCE > 0";
            using (SqlCommand cmd5 = new SqlCommand(query5, SQLConnection_SW3BioTemplet))
            {
                cmd5.Parameters.AddWithValue("@TEMPLET", byteArray);
                cmd5.ExecuteNonQuery();
            }

            string query6 = "UPDATE FP_CARDS SET [FVP_1] = @TEMPLET WHERE REFERENCE > 0";
            using (SqlCommand cmd6 = new SqlCommand(query6, SQLConnection_SW3BioTemplet))
            {
                cmd6.Parameters.AddWithValue("@TEMPLET", byteArray);
                cmd6.ExecuteNonQuery();
            }
            // Close is reached only when all six updates succeed, because exceptions leave the
            // method before this line.
            SQLConnection_SW3BioTemplet.Close();
        }
        /// <summary>
        /// Prepares the FACE and FACESITE tables in Report.mdb. FACE is created and seeded only
        /// when the CREATE succeeds. FACESITE is created with rows '1' and '2' when it is absent,
        /// and gets row '2' added when it holds exactly one row. The two parts have separate tries,
        /// so a failure in FACE does not stop FACESITE.
        /// </summary>
        public static void Create_TBL_Access()
        {

            string report_file = "C:\\Softwin3\\database\\Report.mdb";
           
            #region ACCESS FACE Table

            /// <summary>
            /// FACE REF  = 1 , KEY_COUNT = 1   KEEPS THE COUNTER FOR KEY USAGE
            /// </summary>
            try
            {
                // This block uses its own connection, separate from the static report connection.
                OleDbConnection Connectionp = new OleDbConnection(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + report_file + ";Persist Security Info=False");
                Connectionp.Open();

                // Both columns are Jet Text, so REF and KEY_COUNT are stored and compared as
                // strings, not numbers.
                string fieldDefinitions = " [REF] Text, [KEY_COUNT] Text";

                // Create the table in the database
                OleDbCommand cmd0 = new OleDbCommand();
                cmd0.Connection = Connectionp;
                cmd0.CommandText = "CREATE TABLE FACE(" + fieldDefinitions + ")";
                // If FACE already exists, Jet throws here and the catch skips the seed INSERT. An
                // existing counter row is therefore never reset or duplicated.
                cmd0.ExecuteNonQuery();
                // REF = 1 is key
              
                string insertQuery;

                // set COUNTER IS set to 1

                insertQuery = ("INSERT INTO FACE (REF,KEY_COUNT) VALUES('1','MQ==')");

                using (OleDbCommand cmd = new OleDbCommand(insertQuery, Connectionp))
                {
                    // Execute the query
                    cmd.ExecuteNonQuery();
                }
               
                // cmd0.Connection is Connectionp, so this closes the connection opened above.
                cmd0.Connection.Close();



            }
            catch (Exception er)
            {
              
            }


            #endregion

            #region ACCESS FACESITE Table
            try
            {


                /// <summary>
                /// Check if table FACESITE exists 
                /// </summary>
                /// <returns></returns>
                string strCon = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=c:\softwin3\database\report.mdb;Persist Security Info=False";

                // TableExists opens and closes its own connection to the same file to read the
                // schema.
                if (TableExists(strCon, "FACESITE"))
                {
                    Console.WriteLine("Yes tbl ok");
                    int rowCount;

                    string query = "SELECT * FROM FACESITE";
                    // The adapter opens the closed connection for Fill and closes it again
                    // afterwards. The using block then disposes it.
                    using (OleDbConnection con = new OleDbConnection(strCon))
                    {
                        OleDbDataAdapter da = new OleDbDataAdapter(query, con);
                        DataTable dt = new DataTable();
                        da.Fill(dt);
                        rowCount = dt.Rows.Count;
                        Console.WriteLine("Number of rows: " + rowCount);


                    }
                    // Row '2' is added only when FACESITE holds exactly one row, for example when
                    // only row '1' is present. With zero rows, or with two or more, nothing is
                    // written.
                    if (rowCount == 1)
                    {
                        /// <summary>
                        /// CHECK HERE IF ROW 2 EXITES IF NOT ADD SITE VALUE
                        /// </summary>

                        OleDbConnection Connectionp = new OleDbConnection(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + report_file + ";Persist Security Info=False");
                        Connectionp.Open();
                        string insertQuery;

                        //=2 is encoding site
                        insertQuery = ("INSERT INTO FACESITE (REF,SITE) VALUES('2','33513D3D')");
                        using (OleDbCommand cmd = new OleDbCommand(insertQuery, Connectionp))
                        {
                            // Execute the query
                            cmd.ExecuteNonQuery();
                        }
                        Connectionp.Close();

                    }
                }
                else
                {
                    /// <summary>
                    /// Check if not create new table and add site value
                    /// </summary>

                    OleDbConnection Connectionp = new OleDbConnection(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + report_file + ";Persist Security Info=False");
                    // This branch runs only when FACESITE is missing, so the CREATE below is
                    // expected to succeed.
                    Connectionp.Open();

                    string fieldDefinitions = " [REF] Text, [SITE] Text";

                    // Create the table in the database
                    OleDbCommand cmd0 = new OleDbCommand();
                    cmd0.Connection = Connectionp;
                    cmd0.CommandText = "CREATE TABLE FACESITE(" + fieldDefinitions + ")";
                    cmd0.ExecuteNonQuery();
                    // REF = 1 is key
                    // REF = 2 is encoding site
                    string insertQuery;
                    insertQuery = ("INSERT INTO FACESITE (REF,SITE) VALUES('1','x')");
                    string insertQuery1;


                    // Row '1' is written before row '2', so the table matches the two-row layout
                    // that the one-row check above looks for.
                    using (OleDbCommand cmd = new OleDbCommand(insertQuery, Connectionp))
                    {
                        // Execute the query
                        cmd.ExecuteNonQuery();
                    }

                    //  Encoding site

                    insertQuery1 = ("INSERT INTO FACESITE (REF,SITE) VALUES('2','32773D3D')");
                    using (OleDbCommand cmd = new OleDbCommand(insertQuery1, Connectionp))
                    {
                        // Execute the query
                        cmd.ExecuteNonQuery();
                    }

                    cmd0.Connection.Close();
                    Console.WriteLine("NOOOOO tbl");
                }
                #endregion
            }
            catch (Exception e)
            {

                // e.ToString() includes the exception type, message and stack trace in the box.
                MessageBox.Show(e.ToString());
            }

        }
        // 1 =  KEY COUNT
        // 2 =  ENCODING

        private static void DeleteTable(string ConnString, string tbl_name)
        {
            // ConnString is a file path, not a full connection string, and is wrapped into a Jet
            // string here. Create_table_Config passes the config Database.mdb path.
            string dbProvider = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + ConnString + ";Persist Security Info=False";
            
            string tableName = tbl_name;

            using (OleDbConnection conn = new OleDbConnection(dbProvider))
            {
                // The table name is appended to the SQL as is, and DROP TABLE removes the table
                // with all its rows.
                string dropTableSQL = "DROP TABLE " + tableName;
                OleDbCommand cmd = new OleDbCommand(dropTableSQL, conn);

                try
                {
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    Console.WriteLine("Table " + tableName + " deleted successfully.");
                }
                catch (Exception ex)
                {
                    // Any failure, such as the table being open elsewhere, shows this warning and
                    // returns. The caller is not told, and the table stays as it was.
                    MessageBox.Show(tbl_name + " Table is busy.\nUpdate cant be performed!", "Update Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }


        }
        /// <summary>
        /// Drops and recreates EXT_DATA in the config database with an autonumber ORDER key and a
        /// required MASK text. It then adds mask rows up to 7 and refills TBL_SW3_Config from the
        /// result. If the drop fails, the CREATE throws because EXT_DATA still exists, and the
        /// method returns with the old table in place.
        /// </summary>
        public static void Create_table_Config()
        {

            //// Delete and recreate config table for database.mdb EXT_DATA to 7 rows without UID
            string Strcon_DataBase = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=c:\\softwin3\\config\\database.mdb;Persist Security Info=False";
            string SW3_DataBase = "C:\\Softwin3\\Config\\Database.mdb";

            OleDbConnection Connection_sw3_database = new OleDbConnection(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + SW3_DataBase + ";Persist Security Info=False");
            // This connection is opened before the table check and stays separate from the
            // connection used for the CREATE.
            Connection_sw3_database.Open();

            // HIK MODULE WILL NOT RUN WITHOUT UID  BUT TO WORKAROUND WILL DELETE TABLE AND RECREATE
            if (TableExists(Strcon_DataBase, "EXT_DATA") == true)
            {
                //Deletes Access table 
                  DeleteTable(SW3_DataBase, "EXT_DATA");
            }

            try
            {

                    // ORDER is declared as an autonumber primary key, but the inserts below supply
                    // explicit ORDER values.
                    string insertQuery_6 =
                        @"
                CREATE TABLE EXT_DATA (
                [ORDER] AUTOINCREMENT PRIMARY KEY,
                [MASK] Text(64) NOT NULL)";

                using (OleDbConnection Connectionkey = new OleDbConnection(Strcon_DataBase))
                { 
                    OleDbCommand cmd = new OleDbCommand(insertQuery_6, Connectionkey);
                                  
                    Connectionkey.Open();
                    cmd.ExecuteNonQuery();
                }
  
            
            }
            catch
            {
                // A failed CREATE ends the method here, so the mask rows are not written and
                // TBL_SW3_Config keeps its earlier contents.
                return;
            }


            try
            {

                

                ConnectionAccess_SW3_Config.ConnectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + SW3_DataBase + ";Persist Security Info=False";

                ConnectionAccess_SW3_Config.Open();


                AdapterAccess_SW3_Config = new OleDbDataAdapter("SELECT * FROM EXT_DATA", ConnectionAccess_SW3_Config);
                BuilderAccess_SW3_Config = new OleDbCommandBuilder(AdapterAccess_SW3_Config);
                TBL_SW3_Config.Clear();
                // The fill runs on the freshly created table, so it normally returns no rows.
                AdapterAccess_SW3_Config.Fill(TBL_SW3_Config);


                // TBL_SW3_Config is cleared before the fill, so the count here is only what the
                // recreated table holds.
                int rowcount = TBL_SW3_Config.Rows.Count;


                // For a fresh table, rowcount is 0, so LoopToF3 is 7 and i from 0 to 6 writes the
                // seven masks with ORDER 1 to 7. With rowcount 3, LoopToF3 is 4, so i from 0 to 3
                // writes the first four masks with ORDER 4 to 7.
                if (rowcount < 7)
                {
                    int LoopToF3 = 7 - rowcount;
                    for (int i = 0; i < LoopToF3; ++i)
                    {
                        string MaskText = "";
                        if (i == 0)
                        {
                            MaskText = "{F_CD_NAME}";
                        }
                        if (i == 1)
                        {
                            MaskText = "{F_CD_F_NAMES}";
                        }
                        if (i == 2)
                        {
                            MaskText = "{F_CD_NUM}";
                        }
                        if (i == 3)
                        {
                            MaskText = "{F_CD_STAT}";
                        }
                        if (i == 4)
                        {
                            MaskText = "{F_CD_AG}";
                        }
                        if (i == 5)
                        {
                            MaskText = "{F_CM_PHOTO}";
                        }
                        if (i == 6)
                        {
                            MaskText = "{F_CD_CG}";
                        }
                       // j continues after the existing rows, so with rowcount 0 the first insert
                       // gets ORDER 1.
                       int j = rowcount + i + 1;
                        // The mask texts contain no single quotes, so they can be placed between
                        // quotes directly.
                        string query1 = "INSERT INTO EXT_DATA ([ORDER],[MASK]) VALUES(" + j + ",'" + MaskText + "')";
                        using (OleDbCommand cmd1 = new OleDbCommand(query1, ConnectionAccess_SW3_Config))
                        {

                            cmd1.ExecuteNonQuery();
                        }

                        Console.WriteLine("New row no - " + j);
                    }
                }



                ConnectionAccess_SW3_Config.Close();
            }
            catch
            {
            }

            // The table is cleared and filled again so TBL_SW3_Config matches EXT_DATA after the
            // inserts. The adapter and builder are rebuilt to stay bound to this fill.
            try
            {

                /////  Build TBL_SW3_config DATA TABLE
                

                ConnectionAccess_SW3_Config.ConnectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + SW3_DataBase + ";Persist Security Info=False";

                ConnectionAccess_SW3_Config.Open();
                TBL_SW3_Config.Clear();

                AdapterAccess_SW3_Config = new OleDbDataAdapter("SELECT * FROM EXT_DATA", ConnectionAccess_SW3_Config);
                BuilderAccess_SW3_Config = new OleDbCommandBuilder(AdapterAccess_SW3_Config);
                AdapterAccess_SW3_Config.Fill(TBL_SW3_Config);



                ConnectionAccess_SW3_Config.Close();
            }
            catch (Exception er)
            {
                er.ToString();
            }
        }
        /// <summary>
        /// Creates FACE and FACESITE in the SQL Server database. FACE creation errors only go to
        /// the console, and the REF '1' counter row is then inserted whether or not FACE was new,
        /// so each run adds one more such row. FACESITE rows are inserted only in the same try as
        /// its CREATE, so an existing FACESITE is left unchanged.
        /// </summary>
        public static void Create_TBL_SQL()
        {

            #region  SQL FACE Table

            /// <summary>
            /// FACE REF  = 1 , KEY_COUNT = 1   KEEPS THE COUNTER FOR KEY USAGE
            /// </summary>
            try
            {
                SqlConnection connection = new SqlConnection();
                string strCon;
                strCon = "Server=" + Class_References.DB_Info_String + ";Database=DB_SOLNOVAN_DATA;Uid=" + Class_References.SQL_Login +
                                    ";Pwd=" + Class_References.SQL_PW + ";Connect Timeout=10;User Instance=false;";
                connection.ConnectionString = strCon;
                connection.Open();

                try
                {

                    // Both columns are varchar(20), so the values stored here are compared as
                    // text.
                    string tss = " [REF] varchar(20), [KEY_COUNT] varchar(20)";

                    // Create the table in the database
                    SqlCommand cmd0 = new SqlCommand();
                    cmd0.Connection = connection;
                    cmd0.CommandText = "CREATE TABLE FACE(" + tss + ")";
                    cmd0.ExecuteNonQuery();
                    // REF = 1 is key

                    
                    cmd0.Connection.Close();
                    
                }
                    
                catch (Exception er)
                {
                    Console.WriteLine(er.ToString());
                }
                connection.Close();

                        // The insert uses a fresh connection because the first one was closed
                        // after the CREATE attempt.
                        SqlConnection connection1 = new SqlConnection();
           
                        connection1.ConnectionString = strCon;

                        connection1.Open();

                        string insertQuery;

                        // set COUNTER IS set to 1

                        insertQuery = ("INSERT INTO FACE (REF,KEY_COUNT) VALUES('1','MQ==')");

                
                using (SqlCommand cmd = new SqlCommand(insertQuery, connection1))
                {
                    // Execute the query
                    cmd.ExecuteNonQuery();
                }

                // Always close the connection
                connection1.Close();
            }
            catch (Exception er)
            {
                // Open, CREATE and INSERT failures in this part all surface here as the full
                // exception text.
                MessageBox.Show(er.ToString());
            }
            #endregion


            #region  SQL FACESITE Table

            /// <summary>
            /// FACESITE REF  = 2 , SITE = 4   KEEPS ENCODING FACE  SITE CODE
            /// </summary>
            try
            {
                SqlConnection connection = new SqlConnection();
                string strCon;
                strCon = "Server=" + Class_References.DB_Info_String + ";Database=DB_SOLNOVAN_DATA;Uid=" + Class_References.SQL_Login +
                                    ";Pwd=" + Class_References.SQL_PW + ";Connect Timeout=10;User Instance=false;";

                connection.ConnectionString = strCon;

                connection.Open();

                string fieldDefinitions = " [REF] varchar(20), [SITE] varchar(20)";

                // Create the table in the database
                SqlCommand cmd0 = new SqlCommand();
                cmd0.Connection = connection;
                cmd0.CommandText = "CREATE TABLE FACESITE(" + fieldDefinitions + ")";
                // If FACESITE already exists, this throws and the empty catch skips both inserts.
                cmd0.ExecuteNonQuery();
                // REF = 1 is key
                // REF = 2 is encoding site
                string insertQuery;
                insertQuery = ("INSERT INTO FACESITE (REF,SITE) VALUES('1','x')");
                string insertQuery1;
                using (SqlCommand cmd = new SqlCommand(insertQuery, connection))
                {
                    // Execute the query
                    cmd.ExecuteNonQuery();
                }
                //Write encoding SITE

                insertQuery1 = "INSERT INTO FACESITE (REF,SITE) VALUES('2','32773D3D')";
                using (SqlCommand cmd = new SqlCommand(insertQuery1, connection))
                {
                    // Execute the query
                    cmd.ExecuteNonQuery();
                }

                cmd0.Connection.Close();
                connection.Close();


            }
            catch (Exception)
            {
            }
            #endregion
            
        }
        /// <summary>
        /// Creates the SERIALNUMBER table in access.mdb when it is missing, with an integer primary
        /// key, two text columns and an integer type. An existing table is left as it is, and there
        /// is no try, so Open or CREATE errors throw to the caller.
        /// </summary>
        public static void Create_TBL_SerialNo()
        {



            #region ACCESS SERIAL NO
            string strCon3 = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=c:\softwin3\database\access.mdb;Persist Security Info=False";

            /// <summary>
            /// Check if SERIALNUMBER exists 
            /// </summary>
            /// <returns></returns>
            if (!TableExists(strCon3, "SERIALNUMBER"))
            {
                 
                OleDbConnection Connectionp = new OleDbConnection(strCon3);
                Connectionp.Open();

                string fieldDefinitions = " [REFERENCE] INT NOT NULL PRIMARY KEY, [SN_KEY] Text(32), [SN_SN] Text(64), [SN_TYPE] INT";

                // Create the table in the database
                OleDbCommand cmd0 = new OleDbCommand();
                cmd0.Connection = Connectionp;
                cmd0.CommandText = "CREATE TABLE SERIALNUMBER(" + fieldDefinitions + ")";
                cmd0.ExecuteNonQuery();

                Console.WriteLine("Table created successfully.");


            }
           
            #endregion

        }
        /// <summary>
        /// Puts the face-capture program into the first free PROGRAMS slot in access.mdb, unless a
        /// row with that name already exists. The locals here reuse the names of static fields and
        /// hide them, so the shared report connection and table are not touched.
        /// </summary>
        public static void Insert_Start_Program()
        {
            string strCon3 = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=c:\softwin3\database\access.mdb;Persist Security Info=False";
            /// <summary>
            /// Check if facerecogition module is running
            /// </summary>
            OleDbDataAdapter AdapterAccess_SW3_Report = new OleDbDataAdapter();

            DataTable TBL_SW3_Report_Type = new DataTable();

            OleDbConnection ConnectionAccess_SW3_Report = new OleDbConnection(strCon3);
            ConnectionAccess_SW3_Report.Open();

            // If a row named CALLAREL_FaceCapture already exists, nothing is written, so repeat
            // runs do not take a second slot.
            string query0 = "SELECT * FROM PROGRAMS WHERE S_NAME = 'CALLAREL_FaceCapture'";
            AdapterAccess_SW3_Report = new OleDbDataAdapter(query0, ConnectionAccess_SW3_Report);
            AdapterAccess_SW3_Report.Fill(TBL_SW3_Report_Type);


            // With no free slot, the subquery returns no row, so the UPDATE matches nothing and
            // the program is not added.
            if (TBL_SW3_Report_Type.Rows.Count == 0)
            {
                /// <summary>
                /// IF empty fill it 
                /// </summary>
                string query1 = "UPDATE PROGRAMS SET S_NAME = 'CALLAREL_FaceCapture', F_NAME = 'C:\\Softwin3\\exe\\Hikvision\\CALLAREL_StartApp.exe'" +
                    "  WHERE REFERENCE = (SELECT TOP 1 REFERENCE FROM PROGRAMS WHERE S_NAME IS NULL AND REFERENCE > 0)";
                using (OleDbCommand cmd1 = new OleDbCommand(query1, ConnectionAccess_SW3_Report))
                {
                    cmd1.ExecuteNonQuery();
                }
            }
           
            ConnectionAccess_SW3_Report.Close();
        }

        #region Check if Table or Column exists 
        /// <summary>
        /// Check if Column and Table exists etc
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static bool TableExists(string connectionString, string tableName)
        {
            // Opens its own connection, so the file must exist and no outside connection needs to
            // be open. A missing database throws to the caller.
            using (OleDbConnection connection = new OleDbConnection(connectionString))
            {
                connection.Open();
                // The restriction array order is catalog, schema, table name, table type.
                // Restricting the type to "TABLE" leaves out views and system tables.
                DataTable schema = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });

                // The comparison ignores case under the current culture, so "facesite" matches
                // FACESITE.
                return schema.Rows.OfType<DataRow>().Any(row => string.Equals(row["TABLE_NAME"].ToString(), tableName, StringComparison.CurrentCultureIgnoreCase));
            }
        }

        /// <summary>
        /// Reports whether the named column exists in the named table by reading the OLE DB Columns
        /// schema. It opens its own connection, so a missing file throws and does not return false.
        /// </summary>
        public static bool ColumnExists(string connectionString, string tableName, string columnName)
        {
            using (OleDbConnection connection = new OleDbConnection(connectionString))
            {
                connection.Open();

                // Query to get column information
                DataTable schemaTable = connection.GetSchema("Columns", new[] { null, null, tableName, columnName });

                // Check if any rows were returned (column exists)
                return schemaTable.Rows.Count > 0;
            }
        }
        #endregion
    }
}
