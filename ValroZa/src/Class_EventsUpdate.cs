/*
 * Sets up four event records per workstation, tagged EV-510, EV-512, EV-514 and EV-516, in either
 * an Access file or a SQL Server database; each database method picks its backend from
 * Class_References.DB_Type. Setup_Event claims EVENT rows and stores their references in
 * Class_References. Setup_Event_Trigger then updates or adds EVENT_TRIGGER rows for those
 * references and stores the trigger references. Setup_Event_Event writes EVENT_EVENT rows that
 * combine both sets. Final_Event swaps the temporary EV_ALGO tags for the trigger references.
 * Because the later methods read references stored by the earlier ones, they rely on that order;
 * Set_VirtualReader_reg separately saves a reference to the registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using Microsoft.Win32;

namespace ValroZa
{
    /// <summary>
    /// Every member is static, so the connections, tables and adapters below persist between calls,
    /// and each method overwrites whatever the previous one left in them.
    /// </summary>
    class Class_EventsUpdate
    {
        /// <summary>
        /// Replaced with a new connection at the start of each Access branch, which opens it and
        /// closes it again at the end of a call that completes.
        /// </summary>
        static OleDbConnection OLEConnection_AccessDB = new OleDbConnection();
        /// <summary>
        /// Shared by every Access branch. Clear removes only rows, so columns added by an earlier
        /// Fill of a different table stay in the schema, and a later Fill adds its own columns
        /// beside them.
        /// </summary>
        static DataTable TBL_AccessDB = new DataTable();
        /// <summary>
        /// Reassigned with a fresh select query in each Access branch; Update on it writes back
        /// only rows whose state changed after Fill.
        /// </summary>
        static OleDbDataAdapter Adapter_AccessDB = new OleDbDataAdapter();
        /// <summary>
        /// Creating the builder around an adapter lets that adapter's Update generate UPDATE
        /// statements from its select query, which needs key information in the selected columns.
        /// </summary>
        static OleDbCommandBuilder Builder_AccessDB = new OleDbCommandBuilder();

        /// <summary>
        /// Unlike the Access connection, this single object is kept for the life of the process;
        /// only its connection string is replaced before each Open.
        /// </summary>
        static SqlConnection SqlConnection_SQLDB = new SqlConnection();
        /// <summary>
        /// SQL Server counterpart of TBL_AccessDB, with the same carry-over of columns across
        /// Clear.
        /// </summary>
        static DataTable TBL_SQLDB = new DataTable();
        /// <summary>
        /// Reassigned per call like the Access adapter; its Update writes only changed rows.
        /// </summary>
        static SqlDataAdapter Adapter_SQLDB = new SqlDataAdapter();
        static SqlCommandBuilder Builder_SQLDB = new SqlCommandBuilder();
        /// <summary>
        /// The rows for the given names, in that order: a row whose column already holds the name
        /// keeps it, and a missing name takes the next free row (freeFilter), lowest reference first.
        /// </summary>
        internal static DataRow[] RowsByName(DataTable table, string column, string freeFilter, params string[] names)
        {
            // Candidates are the rows matching freeFilter, sorted ascending by REFERENCE, minus
            // any row already holding one of the requested names, so a named row is never handed
            // out a second time. Example: names A, B, C, D, one row with REFERENCE 7 named B, and
            // untagged rows 3, 5 and 9 give free = [3, 5, 9].
            List<DataRow> free = table.Select(freeFilter, "REFERENCE").Where(r => !names.Contains(r[column].ToString())).ToList();
            // Slots line up with names: rows[i] always belongs to names[i].
            DataRow[] rows = new DataRow[names.Length];
            // Position in free; it advances only when a name has no row of its own.
            int next = 0;
            for (int i = 0; i < names.Length; i++)
            {
                // A row already named names[i] wins, taken as the first such row in table order;
                // otherwise the next free row is used. Continuing the example: A gets 3, B keeps
                // 7, C gets 5, D gets 9. If free runs out, free[next++] throws
                // ArgumentOutOfRangeException.
                rows[i] = table.Select().FirstOrDefault(r => r[column].ToString() == names[i]) ?? free[next++];
            }
            return rows;
        }

        /// <summary>
        /// The EVENT rows for Add, Remove, DB Download and DB Clean of this workstation; the untagged
        /// rows (EV_ALGO IS NULL) fill the roles still missing.
        /// </summary>
        internal static DataRow[] EventRows(DataTable events)
        {
            // The order of these four names fixes the indices Setup_Event uses: 0 Add, 1 Remove, 2
            // DB Download, 3 DB Clean. Because the names end in Class_References.PC_Name, a
            // different PC_Name claims a different set of rows.
            return RowsByName(events, "EV_NAME", "EV_ALGO IS NULL", "Face Add-" + Class_References.PC_Name, "Face Remove-" + Class_References.PC_Name,
                "Face DB Download-" + Class_References.PC_Name, "Face DB Clean-" + Class_References.PC_Name);
        }

        /// <summary>
        /// Claims four EVENT rows for this PC_Name, gives them their role names and EV-51x tags,
        /// and records their REFERENCE values in Class_References.Event_Ref_510 to _516 for the
        /// later setup methods. A rerun finds the same rows again by EV_NAME, even after
        /// Final_Event has replaced their tags, and tags them again.
        /// </summary>
        public static void Setup_Event()
        {
            //Setup EV References
            if (Class_References.DB_Type == "Access")
            {

                //Setup reference - 510,512,514,516
                String OLEConString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + @"c:\softwin3\database\Access.mdb" + ";Persist Security Info=False";
                // A new OleDbConnection is built from the fixed database path on every call; the
                // previous static instance is simply replaced.
                OLEConnection_AccessDB = new OleDbConnection(OLEConString);
                OLEConnection_AccessDB.Open();

                // Without this, Fill would append this query's rows to rows from an earlier call,
                // and EventRows could match stale rows.
                TBL_AccessDB.Clear();
                // OleDb binds ? placeholders by position, so the four AddWithValue calls below
                // must stay in this order; the @ names are not used for binding. The IS NULL
                // branch brings in the unclaimed rows that EventRows can hand out.
                Adapter_AccessDB = new OleDbDataAdapter("SELECT * FROM EVENT WHERE EV_NAME = ? OR EV_NAME = ? OR EV_NAME = ? OR EV_NAME = ? OR EV_ALGO IS NULL", OLEConnection_AccessDB);
                Adapter_AccessDB.SelectCommand.Parameters.AddWithValue("@NameAdd", "Face Add-" + Class_References.PC_Name);
                Adapter_AccessDB.SelectCommand.Parameters.AddWithValue("@NameRemove", "Face Remove-" + Class_References.PC_Name);
                Adapter_AccessDB.SelectCommand.Parameters.AddWithValue("@NameDownload", "Face DB Download-" + Class_References.PC_Name);
                Adapter_AccessDB.SelectCommand.Parameters.AddWithValue("@NameClean", "Face DB Clean-" + Class_References.PC_Name);
                Builder_AccessDB = new OleDbCommandBuilder(Adapter_AccessDB);
                // After Fill, the table holds this PC's named rows plus every untagged row, in the
                // order the database returns them.
                Adapter_AccessDB.Fill(TBL_AccessDB);

                // At least four rows must come back, or nothing is saved. A row keeps the role
                // whose name it has; the untagged rows fill the roles still missing.
                DataRow[] rows = EventRows(TBL_AccessDB);
                // The REFERENCE is read before the row is changed. For a row found by name, the
                // same name is written back; a row taken from the untagged pool receives its role
                // name here, so the next call finds it by name.
                Class_References.Event_Ref_510 = Convert.ToInt32(rows[0]["REFERENCE"]);
                rows[0]["EV_NAME"] = "Face Add-" + Class_References.PC_Name;
                // The tag takes the row out of the EV_ALGO IS NULL pool and marks it for
                // Final_Event's LIKE 'EV-51%' query.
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
                // Sends the builder-generated UPDATE for the modified rows; untagged rows that
                // were not picked stay unchanged and are not written.
                Adapter_AccessDB.Update(TBL_AccessDB);
                OLEConnection_AccessDB.Close();

            }
            else
            {

                //Setup reference - 510,512,514,516
                String SQLConString = @"Server=" + Class_References.DB_SQLInstanceName + ";Database=" + "DB_SOLNOVAN_DATA" + ";Uid=" + "SOLNOVAN" + ";Pwd=" + "<password>" + ";Connect Timeout=10;User Instance=false;";

                // ConnectionString can be set only while the connection is closed; the Close at
                // the end of each SQL branch leaves it closed after a call that completes.
                SqlConnection_SQLDB.ConnectionString = SQLConString;
                SqlConnection_SQLDB.Open();

                // Same reason as in the Access branch: Fill would otherwise append to the previous
                // call's rows.
                TBL_SQLDB.Clear();
                // SqlClient binds these parameters by name, so unlike the Access query their order
                // does not matter.
                Adapter_SQLDB = new SqlDataAdapter("SELECT * FROM EVENT WHERE EV_NAME = @NameAdd OR EV_NAME = @NameRemove OR EV_NAME = @NameDownload OR EV_NAME = @NameClean OR EV_ALGO IS NULL", SqlConnection_SQLDB);
                Adapter_SQLDB.SelectCommand.Parameters.AddWithValue("@NameAdd", "Face Add-" + Class_References.PC_Name);
                Adapter_SQLDB.SelectCommand.Parameters.AddWithValue("@NameRemove", "Face Remove-" + Class_References.PC_Name);
                Adapter_SQLDB.SelectCommand.Parameters.AddWithValue("@NameDownload", "Face DB Download-" + Class_References.PC_Name);
                Adapter_SQLDB.SelectCommand.Parameters.AddWithValue("@NameClean", "Face DB Clean-" + Class_References.PC_Name);
                // Ties automatic UPDATE generation to Adapter_SQLDB for the Update call below.
                Builder_SQLDB = new SqlCommandBuilder(Adapter_SQLDB);
                Adapter_SQLDB.Fill(TBL_SQLDB);

                // Same rule as the Access path: four rows are required, and each keeps its role
                // by name.
                DataRow[] rows = EventRows(TBL_SQLDB);
                // Indices 0 to 3 follow the name order given in EventRows.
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

                // Sends UPDATE statements for the modified rows only, then closes the shared
                // connection for the next method to reopen.
                Adapter_SQLDB.Update(TBL_SQLDB);
                SqlConnection_SQLDB.Close();
            }
        }

        /// <summary>
        /// Ensures one EVENT_TRIGGER row for each event reference stored by Setup_Event: a row
        /// whose TR_EVENT equals the reference is reused and updated, otherwise a new row is
        /// inserted. The reference used for each role goes to Class_References.EventTrig_Ref_510 to
        /// _516, where Setup_Event_Event and Final_Event read it.
        /// </summary>
        public static void Setup_Event_Trigger()
        {
            //Setup Event Reference
            if (Class_References.DB_Type == "Access")
            {

                //Setup reference - 510,512,514,516
                String OLEConString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + @"c:\softwin3\database\Access.mdb" + ";Persist Security Info=False";
                OLEConnection_AccessDB = new OleDbConnection(OLEConString);
                OLEConnection_AccessDB.Open();

                TBL_AccessDB.Clear();
                // Only rows with REFERENCE above zero are loaded, so both the maximum and the
                // TR_EVENT lookups ignore rows at zero or below.
                Adapter_AccessDB = new OleDbDataAdapter("SELECT * FROM EVENT_TRIGGER WHERE REFERENCE > 0", OLEConnection_AccessDB);
                Builder_AccessDB = new OleDbCommandBuilder(Adapter_AccessDB);

                Adapter_AccessDB.Fill(TBL_AccessDB);
                // The highest reference is taken. If EVENT_TRIGGER has no row with REFERENCE > 0,
                // Max throws before anything is written.
                int Ref = TBL_AccessDB.Select().Max(r => Convert.ToInt32(r["REFERENCE"]));
                // Prints the current maximum to the console and does not affect the result.
                Console.WriteLine(Ref.ToString());

                // New rows are numbered upward from this maximum. Example: with maximum 20, where
                // 510 and 516 already have triggers but 512 and 514 do not, 512 gets 21 and 514
                // gets 22.
                int LastRef = Ref;
                int Ref_510, Ref_512, Ref_514, Ref_516;
                // Each string ends up holding either an UPDATE or an INSERT for its role; all four
                // are built before any of them runs.
                string EventTrig_510, EventTrig_512, EventTrig_514, EventTrig_516;

                // Counter starts at 1 and grows only after an insert, so reused rows use up no
                // numbers and the inserted references stay consecutive.
                int Counter = 1;
                // The DataTable filter compares TR_EVENT with the integer event reference; if
                // several rows match, only the first in table order is used.
                DataRow[] Selected_510 = TBL_AccessDB.Select("TR_EVENT = " + Class_References.Event_Ref_510);
                if (Selected_510.Length != 0)
                {
                    Ref_510 = Convert.ToInt32(Selected_510[0]["REFERENCE"]);
                    // Only TR_STAT and TR_TYPE are set; TR_EVENT and the other columns of the
                    // reused row are left as they are.
                    EventTrig_510 = @"UPDATE EVENT_TRIGGER SET [TR_STAT] = 510,[TR_TYPE] = 1 WHERE REFERENCE = " + Ref_510;

                }
                else
                {
                    Ref_510 = LastRef + Counter;
                    // The new row takes REFERENCE from the counter, TR_EVENT from the event
                    // reference, TR_STAT as 510 to match the update path, and zeros elsewhere. The
                    // numbers go into the statement text as quoted literals.
                    EventTrig_510 = @"INSERT INTO EVENT_TRIGGER(REFERENCE,ALARM,TR_EVENT,TR_STAT,TR_SYS,TR_TYPE,TR_VALUE,TR_XREF,PARAM1,PARAM2) VALUES('" + Ref_510 + "','0','" + Class_References.Event_Ref_510 + "','510','0','1','0','0','0','0')";
                    Counter++;
                }

                DataRow[] Selected_512 = TBL_AccessDB.Select("TR_EVENT = " + Class_References.Event_Ref_512);
                if (Selected_512.Length != 0)
                {
                    Ref_512 = Convert.ToInt32(Selected_512[0]["REFERENCE"]);
                    EventTrig_512 = @"UPDATE EVENT_TRIGGER SET [TR_STAT] = 512,[TR_TYPE] = 1 WHERE REFERENCE = " + Ref_512;

                }
                else
                {
                    Ref_512 = LastRef + Counter;
                    EventTrig_512 = @"INSERT INTO EVENT_TRIGGER(REFERENCE,ALARM,TR_EVENT,TR_STAT,TR_SYS,TR_TYPE,TR_VALUE,TR_XREF,PARAM1,PARAM2) VALUES('" + Ref_512 + "','0','" + Class_References.Event_Ref_512 + "','512','0','1','0','0','0','0')";
                    Counter++;
                }

                DataRow[] Selected_514 = TBL_AccessDB.Select("TR_EVENT = " + Class_References.Event_Ref_514);
                if (Selected_514.Length != 0)
                {
                    Ref_514 = Convert.ToInt32(Selected_514[0]["REFERENCE"]);
                    EventTrig_514 = @"UPDATE EVENT_TRIGGER SET [TR_STAT] = 514,[TR_TYPE] = 1 WHERE REFERENCE = " + Ref_514;

                }
                else
                {
                    Ref_514 = LastRef + Counter;
                    EventTrig_514 = @"INSERT INTO EVENT_TRIGGER(REFERENCE,ALARM,TR_EVENT,TR_STAT,TR_SYS,TR_TYPE,TR_VALUE,TR_XREF,PARAM1,PARAM2) VALUES('" + Ref_514 + "','0','" + Class_References.Event_Ref_514 + "','514','0','1','0','0','0','0')";
                    Counter++;
                }

                DataRow[] Selected_516 = TBL_AccessDB.Select("TR_EVENT = " + Class_References.Event_Ref_516);
                if (Selected_516.Length != 0)
                {
                    Ref_516 = Convert.ToInt32(Selected_516[0]["REFERENCE"]);
                    EventTrig_516 = @"UPDATE EVENT_TRIGGER SET [TR_STAT] = 516,[TR_TYPE] = 1 WHERE REFERENCE = " + Ref_516;

                }
                else
                {
                    Ref_516 = LastRef + Counter;
                    // There is no Counter++ after the last insert, since no role is numbered after
                    // 516.
                    EventTrig_516 = @"INSERT INTO EVENT_TRIGGER(REFERENCE,ALARM,TR_EVENT,TR_STAT,TR_SYS,TR_TYPE,TR_VALUE,TR_XREF,PARAM1,PARAM2) VALUES('" + Ref_516 + "','0','" + Class_References.Event_Ref_516 + "','516','0','1','0','0','0','0')";
                }

                // These values are stored before the statements run, so they are set even if one
                // of the following ExecuteNonQuery calls throws.
                Class_References.EventTrig_Ref_510 = Ref_510;
                Class_References.EventTrig_Ref_512 = Ref_512;
                Class_References.EventTrig_Ref_514 = Ref_514;
                Class_References.EventTrig_Ref_516 = Ref_516;

                // The four statements run one after another on the open connection without a
                // transaction, so a failure partway leaves the earlier ones applied.
                using (OleDbCommand cmd = new OleDbCommand(EventTrig_510, OLEConnection_AccessDB))
                {
                    cmd.ExecuteNonQuery();
                }

                using (OleDbCommand cmd = new OleDbCommand(EventTrig_512, OLEConnection_AccessDB))
                {
                    cmd.ExecuteNonQuery();
                }

                using (OleDbCommand cmd = new OleDbCommand(EventTrig_514, OLEConnection_AccessDB))
                {
                    cmd.ExecuteNonQuery();
                }

                using (OleDbCommand cmd = new OleDbCommand(EventTrig_516, OLEConnection_AccessDB))
                {
                    cmd.ExecuteNonQuery();
                }

                // Closing here leaves the shared connection ready to be replaced by the next
                // Access call.
                OLEConnection_AccessDB.Close();

            }
            else
            {

                //Setup reference - 510,512,514,516
                String SQLConString = @"Server=" + Class_References.DB_SQLInstanceName + ";Database=" + "DB_SOLNOVAN_DATA" + ";Uid=" + "SOLNOVAN" + ";Pwd=" + "<password>" + ";Connect Timeout=10;User Instance=false;";

                // Same steps as the Access branch, against SQL Server; only the connection and
                // command types differ.
                SqlConnection_SQLDB.ConnectionString = SQLConString;
                SqlConnection_SQLDB.Open();

                TBL_SQLDB.Clear();
                // Rows with REFERENCE at zero or below are again left out.
                Adapter_SQLDB = new SqlDataAdapter("SELECT * FROM EVENT_TRIGGER WHERE REFERENCE > 0", SqlConnection_SQLDB);
                Builder_SQLDB = new SqlCommandBuilder(Adapter_SQLDB);

                Adapter_SQLDB.Fill(TBL_SQLDB);
                // Same rule as the Access path: an empty result makes Max throw.
                int Ref = TBL_SQLDB.Select().Max(r => Convert.ToInt32(r["REFERENCE"]));
                // Console output only.
                Console.WriteLine(Ref.ToString());

                int LastRef = Ref;
                int Ref_510, Ref_512, Ref_514, Ref_516;
                string EventTrig_510, EventTrig_512, EventTrig_514, EventTrig_516;

                // Counter restarts at 1 on every call; numbering depends only on the current
                // maximum, not on earlier calls.
                int Counter = 1;
                // As in the Access branch, the first matching row is reused and Counter runs on
                // across all four roles.
                DataRow[] Selected_510 = TBL_SQLDB.Select("TR_EVENT = " + Class_References.Event_Ref_510);
                if (Selected_510.Length != 0)
                {
                    Ref_510 = Convert.ToInt32(Selected_510[0]["REFERENCE"]);
                    EventTrig_510 = @"UPDATE EVENT_TRIGGER SET [TR_STAT] = 510,[TR_TYPE] = 1 WHERE REFERENCE = " + Ref_510;

                }
                else
                {
                    Ref_510 = LastRef + Counter;
                    // Example: with maximum 100 and no trigger for any role, the inserts get 101,
                    // 102, 103 and 104 for 510 to 516, in that order.
                    EventTrig_510 = @"INSERT INTO EVENT_TRIGGER(REFERENCE,ALARM,TR_EVENT,TR_STAT,TR_SYS,TR_TYPE,TR_VALUE,TR_XREF,PARAM1,PARAM2) VALUES('" + Ref_510 + "','0','" + Class_References.Event_Ref_510 + "','510','0','1','0','0','0','0')";
                    Counter++;
                }

                DataRow[] Selected_512 = TBL_SQLDB.Select("TR_EVENT = " + Class_References.Event_Ref_512);
                if (Selected_512.Length != 0)
                {
                    Ref_512 = Convert.ToInt32(Selected_512[0]["REFERENCE"]);
                    EventTrig_512 = @"UPDATE EVENT_TRIGGER SET [TR_STAT] = 512,[TR_TYPE] = 1 WHERE REFERENCE = " + Ref_512;

                }
                else
                {
                    Ref_512 = LastRef + Counter;
                    EventTrig_512 = @"INSERT INTO EVENT_TRIGGER(REFERENCE,ALARM,TR_EVENT,TR_STAT,TR_SYS,TR_TYPE,TR_VALUE,TR_XREF,PARAM1,PARAM2) VALUES('" + Ref_512 + "','0','" + Class_References.Event_Ref_512 + "','512','0','1','0','0','0','0')";
                    Counter++;
                }

                DataRow[] Selected_514 = TBL_SQLDB.Select("TR_EVENT = " + Class_References.Event_Ref_514);
                if (Selected_514.Length != 0)
                {
                    Ref_514 = Convert.ToInt32(Selected_514[0]["REFERENCE"]);
                    EventTrig_514 = @"UPDATE EVENT_TRIGGER SET [TR_STAT] = 514,[TR_TYPE] = 1 WHERE REFERENCE = " + Ref_514;

                }
                else
                {
                    Ref_514 = LastRef + Counter;
                    EventTrig_514 = @"INSERT INTO EVENT_TRIGGER(REFERENCE,ALARM,TR_EVENT,TR_STAT,TR_SYS,TR_TYPE,TR_VALUE,TR_XREF,PARAM1,PARAM2) VALUES('" + Ref_514 + "','0','" + Class_References.Event_Ref_514 + "','514','0','1','0','0','0','0')";
                    Counter++;
                }

                DataRow[] Selected_516 = TBL_SQLDB.Select("TR_EVENT = " + Class_References.Event_Ref_516);
                if (Selected_516.Length != 0)
                {
                    Ref_516 = Convert.ToInt32(Selected_516[0]["REFERENCE"]);
                    EventTrig_516 = @"UPDATE EVENT_TRIGGER SET [TR_STAT] = 516,[TR_TYPE] = 1 WHERE REFERENCE = " + Ref_516;

                }
                else
                {
                    Ref_516 = LastRef + Counter;
                    // No increment after the last role, as in the Access branch.
                    EventTrig_516 = @"INSERT INTO EVENT_TRIGGER(REFERENCE,ALARM,TR_EVENT,TR_STAT,TR_SYS,TR_TYPE,TR_VALUE,TR_XREF,PARAM1,PARAM2) VALUES('" + Ref_516 + "','0','" + Class_References.Event_Ref_516 + "','516','0','1','0','0','0','0')";
                }

                // Stored before execution, as in the Access branch.
                Class_References.EventTrig_Ref_510 = Ref_510;
                Class_References.EventTrig_Ref_512 = Ref_512;
                Class_References.EventTrig_Ref_514 = Ref_514;
                Class_References.EventTrig_Ref_516 = Ref_516;

                // Each statement is sent as plain text built above; this method uses no command
                // parameters.
                using (SqlCommand cmd = new SqlCommand(EventTrig_510, SqlConnection_SQLDB))
                {
                    cmd.ExecuteNonQuery();
                }

                using (SqlCommand cmd = new SqlCommand(EventTrig_512, SqlConnection_SQLDB))
                {
                    cmd.ExecuteNonQuery();
                }

                using (SqlCommand cmd = new SqlCommand(EventTrig_514, SqlConnection_SQLDB))
                {
                    cmd.ExecuteNonQuery();
                }

                using (SqlCommand cmd = new SqlCommand(EventTrig_516, SqlConnection_SQLDB))
                {
                    cmd.ExecuteNonQuery();
                }

                // Leaves the shared SqlConnection closed so the next method can change its
                // ConnectionString.
                SqlConnection_SQLDB.Close();
            }
        }

        /// <summary>
        /// Replaces each temporary EV-51x tag in EVENT.EV_ALGO with the trigger reference that
        /// Setup_Event_Trigger stored for that role. The query does not filter on EV_NAME, so every
        /// EVENT row still holding one of the four tags receives this call's trigger references.
        /// Rows rewritten here stop matching LIKE 'EV-51%' until Setup_Event tags them again.
        /// </summary>
        public static void Final_Event()
        {
            //Setup Event Reference
            if (Class_References.DB_Type == "Access")
            {
                //Setup reference - 510,512,514,516
                String OLEConString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + @"c:\softwin3\database\Access.mdb" + ";Persist Security Info=False";
                OLEConnection_AccessDB = new OleDbConnection(OLEConString);
                OLEConnection_AccessDB.Open();

                TBL_AccessDB.Clear();
                // LIKE 'EV-51%' also matches other values that start with EV-51. The loop below
                // changes only the four exact tags; rows with other matches are loaded but stay
                // unmodified, so Update skips them.
                Adapter_AccessDB = new OleDbDataAdapter("SELECT DISTINCT REFERENCE, EV_ALGO FROM EVENT WHERE EV_ALGO LIKE 'EV-51%'", OLEConnection_AccessDB);
                Builder_AccessDB = new OleDbCommandBuilder(Adapter_AccessDB);
                Adapter_AccessDB.Fill(TBL_AccessDB);
                Console.WriteLine("check rows");
                // Prints how many rows matched; this has no effect on what is written.
                Console.WriteLine(TBL_AccessDB.Rows.Count.ToString());

                // EV_ALGO is compared as a string and overwritten with the integer trigger
                // reference for that role.
                foreach (DataRow rows in TBL_AccessDB.Rows)
                {
                    if (rows["EV_ALGO"].ToString() == "EV-510")
                    {
                        // Prints REFERENCE, the first selected column, before the tag is replaced.
                        Console.WriteLine(rows[0].ToString());
                        rows["EV_ALGO"] = Class_References.EventTrig_Ref_510;
                    }
                    else if (rows["EV_ALGO"].ToString() == "EV-512")
                    {
                        Console.WriteLine(rows[0].ToString());
                        rows["EV_ALGO"] = Class_References.EventTrig_Ref_512;
                    }
                    else if (rows["EV_ALGO"].ToString() == "EV-514")
                    {
                        Console.WriteLine(rows[0].ToString());
                        rows["EV_ALGO"] = Class_References.EventTrig_Ref_514;
                    }
                    else if (rows["EV_ALGO"].ToString() == "EV-516")
                    {
                        Console.WriteLine(rows[0].ToString());
                        rows["EV_ALGO"] = Class_References.EventTrig_Ref_516;
                    }
                }
                // Writes only the rows changed in the loop, through the builder's UPDATE.
                Adapter_AccessDB.Update(TBL_AccessDB);
                OLEConnection_AccessDB.Close();

            }
            else
            {
                //Setup reference - 510,512,514,516
                String SQLConString = @"Server=" + Class_References.DB_SQLInstanceName + ";Database=" + "DB_SOLNOVAN_DATA" + ";Uid=" + "SOLNOVAN" + ";Pwd=" + "<password>" + ";Connect Timeout=10;User Instance=false;";

                // Same steps as the Access branch on the shared SqlConnection.
                SqlConnection_SQLDB.ConnectionString = SQLConString;
                SqlConnection_SQLDB.Open();

                TBL_SQLDB.Clear();
                // The LIKE pattern is literal text in the query, not a parameter.
                Adapter_SQLDB = new SqlDataAdapter("SELECT DISTINCT REFERENCE, EV_ALGO FROM EVENT WHERE EV_ALGO LIKE 'EV-51%'", SqlConnection_SQLDB);
                Builder_SQLDB = new SqlCommandBuilder(Adapter_SQLDB);
                Adapter_SQLDB.Fill(TBL_SQLDB);
                Console.WriteLine("check rows");
                Console.WriteLine(TBL_SQLDB.Rows.Count.ToString());

                // Same four exact comparisons as the Access loop; any other EV-51 value is left
                // alone.
                foreach (DataRow rows in TBL_SQLDB.Rows)
                {
                    if (rows["EV_ALGO"].ToString() == "EV-510")
                    {
                        Console.WriteLine(rows[0].ToString());
                        rows["EV_ALGO"] = Class_References.EventTrig_Ref_510;
                    }
                    else if (rows["EV_ALGO"].ToString() == "EV-512")
                    {
                        Console.WriteLine(rows[0].ToString());
                        rows["EV_ALGO"] = Class_References.EventTrig_Ref_512;
                    }
                    else if (rows["EV_ALGO"].ToString() == "EV-514")
                    {
                        Console.WriteLine(rows[0].ToString());
                        rows["EV_ALGO"] = Class_References.EventTrig_Ref_514;
                    }
                    else if (rows["EV_ALGO"].ToString() == "EV-516")
                    {
                        Console.WriteLine(rows[0].ToString());
                        rows["EV_ALGO"] = Class_References.EventTrig_Ref_516;
                    }
                }
                // Only rows changed in the loop are sent; the connection is then closed for the
                // next method.
                Adapter_SQLDB.Update(TBL_SQLDB);
                SqlConnection_SQLDB.Close();
            }
        }

        /// <summary>
        /// Ensures one EVENT_EVENT row for each of the four event references. The row links to the
        /// event through EVENT_REF and carries the trigger reference prefixed with ~, plus
        /// Virtual_Reader_Ref and PC_Reference from Class_References. It reads Event_Ref_* from
        /// Setup_Event and EventTrig_Ref_* from Setup_Event_Trigger, so both must have stored their
        /// values first. Rows matched by EVENT_REF are updated; missing ones are inserted with
        /// references numbered up from the current maximum.
        /// </summary>
        public static void Setup_Event_Event()
        {
            //Setup Event Reference
            if (Class_References.DB_Type == "Access")
            {

                //Setup reference - 510,512,514,516
                String OLEConString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + @"c:\softwin3\database\Access.mdb" + ";Persist Security Info=False";
                // A new Access connection replaces the static one, as in the other methods.
                OLEConnection_AccessDB = new OleDbConnection(OLEConString);
                OLEConnection_AccessDB.Open();

                TBL_AccessDB.Clear();
                Adapter_AccessDB = new OleDbDataAdapter("SELECT * FROM EVENT_EVENT WHERE REFERENCE > 0", OLEConnection_AccessDB);
                Builder_AccessDB = new OleDbCommandBuilder(Adapter_AccessDB);

                // Loads only rows with REFERENCE above zero, so the maximum and the EVENT_REF
                // lookups ignore the others.
                Adapter_AccessDB.Fill(TBL_AccessDB);

                // If EVENT_EVENT has no row with REFERENCE > 0, Max throws. The highest reference
                // is taken.
                int Ref = TBL_AccessDB.Select().Max(r => Convert.ToInt32(r["REFERENCE"]));

                int Eev_Ref_510, Eev_Ref_512, Eev_Ref_514, Eev_Ref_516;
                string Eev_510, Eev_512, Eev_514, Eev_516;

                // Numbering follows the same rule as Setup_Event_Trigger: for example, with
                // maximum 40 and only 514 missing, 514 gets 41.
                int Counter = 1;
                // Matching is by EVENT_REF; if several rows share it, the first in table order is
                // the one updated.
                DataRow[] Selected_510 = TBL_AccessDB.Select("EVENT_REF = " + Class_References.Event_Ref_510);
                if (Selected_510.Length != 0)
                {
                    Eev_Ref_510 = Convert.ToInt32(Selected_510[0]["REFERENCE"]);
                    // The update sets EVENT_REF to the value it was matched on, so that column
                    // does not change. EEV_STAT is written as 47 for the 510 and 514 rows and as
                    // 48 for the 512 and 516 rows, in both the update and the insert.
                    Eev_510 = @"UPDATE EVENT_EVENT SET [EEV_STAT] = 47,[EEV_SYS] = " + Class_References.Virtual_Reader_Ref + ", [EEV_TYPE] = 1, [EVENT_REF] = " + Class_References.Event_Ref_510 + ", [EEV_PC] = " + Class_References.PC_Reference + ", [EEV_VALUE] = 0, [EEV_XREF] = '~" + Class_References.EventTrig_Ref_510 + "' WHERE REFERENCE = " + Eev_Ref_510;
                }
                else
                {
                    Eev_Ref_510 = Ref + Counter;
                    // All values, including the ~-prefixed trigger reference, are embedded as
                    // quoted literals in the statement text.
                    Eev_510 = @"INSERT INTO EVENT_EVENT(REFERENCE,ALARM,EEV_STAT,EEV_SYS,EEV_TYPE,EVENT_REF,EEV_APP,EEV_PC,EEV_VALUE,EEV_XREF,PARAM1,PARAM2,PARAM3) VALUES('" + Eev_Ref_510 + "','0','47','" + Class_References.Virtual_Reader_Ref + "','1','" + Class_References.Event_Ref_510 + "','0','" + Class_References.PC_Reference + "','0','~" + Class_References.EventTrig_Ref_510 + "','0','0','0')";
                    Counter++;
                }

                DataRow[] Selected_512 = TBL_AccessDB.Select("EVENT_REF = " + Class_References.Event_Ref_512);
                if (Selected_512.Length != 0)
                {
                    Eev_Ref_512 = Convert.ToInt32(Selected_512[0]["REFERENCE"]);
                    Eev_512 = @"UPDATE EVENT_EVENT SET [EEV_STAT] = 48,[EEV_SYS] = " + Class_References.Virtual_Reader_Ref + ", [EEV_TYPE] = 1, [EVENT_REF] = " + Class_References.Event_Ref_512 + ", [EEV_PC] = " + Class_References.PC_Reference + ", [EEV_VALUE] = 0, [EEV_XREF] = '~" + Class_References.EventTrig_Ref_512 + "' WHERE REFERENCE = " + Eev_Ref_512;
                }
                else
                {
                    Eev_Ref_512 = Ref + Counter;
                    Eev_512 = @"INSERT INTO EVENT_EVENT(REFERENCE,ALARM,EEV_STAT,EEV_SYS,EEV_TYPE,EVENT_REF,EEV_APP,EEV_PC,EEV_VALUE,EEV_XREF,PARAM1,PARAM2,PARAM3) VALUES('" + Eev_Ref_512 + "','0','48','" + Class_References.Virtual_Reader_Ref + "','1','" + Class_References.Event_Ref_512 + "','0','" + Class_References.PC_Reference + "','0','~" + Class_References.EventTrig_Ref_512 + "','0','0','0')";
                    Counter++;
                }

                DataRow[] Selected_514 = TBL_AccessDB.Select("EVENT_REF = " + Class_References.Event_Ref_514);
                if (Selected_514.Length != 0)
                {
                    Eev_Ref_514 = Convert.ToInt32(Selected_514[0]["REFERENCE"]);
                    Eev_514 = @"UPDATE EVENT_EVENT SET [EEV_STAT] = 47,[EEV_SYS] = " + Class_References.Virtual_Reader_Ref + ", [EEV_TYPE] = 1, [EVENT_REF] = " + Class_References.Event_Ref_514 + ", [EEV_PC] = " + Class_References.PC_Reference + ", [EEV_XREF] = 0, [EEV_VALUE] = '~" + Class_References.EventTrig_Ref_514 + "' WHERE REFERENCE = " + Eev_Ref_514;
                }
                else
                {
                    Eev_Ref_514 = Ref + Counter;
                    Eev_514 = @"INSERT INTO EVENT_EVENT(REFERENCE,ALARM,EEV_STAT,EEV_SYS,EEV_TYPE,EVENT_REF,EEV_APP,EEV_PC,EEV_VALUE,EEV_XREF,PARAM1,PARAM2,PARAM3) VALUES('" + Eev_Ref_514 + "','0','47','" + Class_References.Virtual_Reader_Ref + "','1','" + Class_References.Event_Ref_514 + "','0','" + Class_References.PC_Reference + "','~" + Class_References.EventTrig_Ref_514 + "','0','0','0','0')";
                    Counter++;
                }

                DataRow[] Selected_516 = TBL_AccessDB.Select("EVENT_REF = " + Class_References.Event_Ref_516);
                if (Selected_516.Length != 0)
                {
                    Eev_Ref_516 = Convert.ToInt32(Selected_516[0]["REFERENCE"]);
                    Eev_516 = @"UPDATE EVENT_EVENT SET [EEV_STAT] = 48,[EEV_SYS] = " + Class_References.Virtual_Reader_Ref + ", [EEV_TYPE] = 1, [EVENT_REF] = " + Class_References.Event_Ref_516 + ", [EEV_PC] = " + Class_References.PC_Reference + ", [EEV_XREF] = 0, [EEV_VALUE] = '~" + Class_References.EventTrig_Ref_516 + "' WHERE REFERENCE = " + Eev_Ref_516;
                }
                else
                {
                    Eev_Ref_516 = Ref + Counter;
                    // No Counter++ after the last role, as in Setup_Event_Trigger.
                    Eev_516 = @"INSERT INTO EVENT_EVENT(REFERENCE,ALARM,EEV_STAT,EEV_SYS,EEV_TYPE,EVENT_REF,EEV_APP,EEV_PC,EEV_VALUE,EEV_XREF,PARAM1,PARAM2,PARAM3) VALUES('" + Eev_Ref_516 + "','0','48','" + Class_References.Virtual_Reader_Ref + "','1','" + Class_References.Event_Ref_516 + "','0','" + Class_References.PC_Reference + "','~" + Class_References.EventTrig_Ref_516 + "','0','0','0','0')";
                }

                // The four statements run in order on the one open connection, each committing on
                // its own.
                using (OleDbCommand cmd = new OleDbCommand(Eev_510, OLEConnection_AccessDB))
                {
                    cmd.ExecuteNonQuery();
                }

                using (OleDbCommand cmd = new OleDbCommand(Eev_512, OLEConnection_AccessDB))
                {
                    cmd.ExecuteNonQuery();
                }

                using (OleDbCommand cmd = new OleDbCommand(Eev_514, OLEConnection_AccessDB))
                {
                    cmd.ExecuteNonQuery();
                }

                using (OleDbCommand cmd = new OleDbCommand(Eev_516, OLEConnection_AccessDB))
                {
                    cmd.ExecuteNonQuery();
                }

                // Closes the Access connection after the last statement; the static field is
                // replaced on the next Access call.
                OLEConnection_AccessDB.Close();

            }
            else
            {

                //Setup reference - 510,512,514,516
                String SQLConString = @"Server=" + Class_References.DB_SQLInstanceName + ";Database=" + "DB_SOLNOVAN_DATA" + ";Uid=" + "SOLNOVAN" + ";Pwd=" + "<password>" + ";Connect Timeout=10;User Instance=false;";

                // Same steps as the Access branch, on the shared SqlConnection.
                SqlConnection_SQLDB.ConnectionString = SQLConString;
                SqlConnection_SQLDB.Open();

                TBL_SQLDB.Clear();
                Adapter_SQLDB = new SqlDataAdapter("SELECT * FROM EVENT_EVENT WHERE REFERENCE > 0", SqlConnection_SQLDB);
                Builder_SQLDB = new SqlCommandBuilder(Adapter_SQLDB);

                Adapter_SQLDB.Fill(TBL_SQLDB);
                // Same Max rule as the Access branch: if no row has REFERENCE above zero, this
                // throws before any statement is built.
                int Ref = TBL_SQLDB.Select().Max(r => Convert.ToInt32(r["REFERENCE"]));

                int Eev_Ref_510, Eev_Ref_512, Eev_Ref_514, Eev_Ref_516;
                string Eev_510, Eev_512, Eev_514, Eev_516;

                // Counter restarts at 1 for this call and grows only after an insert.
                int Counter = 1;
                // The first row whose EVENT_REF matches is reused, as in the Access branch.
                DataRow[] Selected_510 = TBL_SQLDB.Select("EVENT_REF = " + Class_References.Event_Ref_510);
                if (Selected_510.Length != 0)
                {
                    Eev_Ref_510 = Convert.ToInt32(Selected_510[0]["REFERENCE"]);
                    Eev_510 = @"UPDATE EVENT_EVENT SET [EEV_STAT] = 47,[EEV_SYS] = " + Class_References.Virtual_Reader_Ref + ", [EEV_TYPE] = 1, [EVENT_REF] = " + Class_References.Event_Ref_510 + ", [EEV_PC] = " + Class_References.PC_Reference + ", [EEV_VALUE] = 0, [EEV_XREF] = '~" + Class_References.EventTrig_Ref_510 + "' WHERE REFERENCE = " + Eev_Ref_510;
                }
                else
                {
                    // The new reference is one past the maximum plus the number of inserts already
                    // planned in this call.
                    Eev_Ref_510 = Ref + Counter;
                    Eev_510 = @"INSERT INTO EVENT_EVENT(REFERENCE,ALARM,EEV_STAT,EEV_SYS,EEV_TYPE,EVENT_REF,EEV_APP,EEV_PC,EEV_VALUE,EEV_XREF,PARAM1,PARAM2,PARAM3) VALUES('" + Eev_Ref_510 + "','0','47','" + Class_References.Virtual_Reader_Ref + "','1','" + Class_References.Event_Ref_510 + "','0','" + Class_References.PC_Reference + "','0','~" + Class_References.EventTrig_Ref_510 + "','0','0','0')";
                    Counter++;
                }

                DataRow[] Selected_512 = TBL_SQLDB.Select("EVENT_REF = " + Class_References.Event_Ref_512);
                if (Selected_512.Length != 0)
                {
                    Eev_Ref_512 = Convert.ToInt32(Selected_512[0]["REFERENCE"]);
                    Eev_512 = @"UPDATE EVENT_EVENT SET [EEV_STAT] = 48,[EEV_SYS] = " + Class_References.Virtual_Reader_Ref + ", [EEV_TYPE] = 1, [EVENT_REF] = " + Class_References.Event_Ref_512 + ", [EEV_PC] = " + Class_References.PC_Reference + ", [EEV_VALUE] = 0, [EEV_XREF] = '~" + Class_References.EventTrig_Ref_512 + "' WHERE REFERENCE = " + Eev_Ref_512;
                }
                else
                {
                    Eev_Ref_512 = Ref + Counter;
                    Eev_512 = @"INSERT INTO EVENT_EVENT(REFERENCE,ALARM,EEV_STAT,EEV_SYS,EEV_TYPE,EVENT_REF,EEV_APP,EEV_PC,EEV_VALUE,EEV_XREF,PARAM1,PARAM2,PARAM3) VALUES('" + Eev_Ref_512 + "','0','48','" + Class_References.Virtual_Reader_Ref + "','1','" + Class_References.Event_Ref_512 + "','0','" + Class_References.PC_Reference + "','0','~" + Class_References.EventTrig_Ref_512 + "','0','0','0')";
                    Counter++;
                }

                DataRow[] Selected_514 = TBL_SQLDB.Select("EVENT_REF = " + Class_References.Event_Ref_514);
                if (Selected_514.Length != 0)
                {
                    Eev_Ref_514 = Convert.ToInt32(Selected_514[0]["REFERENCE"]);
                    Eev_514 = @"UPDATE EVENT_EVENT SET [EEV_STAT] = 47,[EEV_SYS] = " + Class_References.Virtual_Reader_Ref + ", [EEV_TYPE] = 1, [EVENT_REF] = " + Class_References.Event_Ref_514 + ", [EEV_PC] = " + Class_References.PC_Reference + ", [EEV_XREF] = 0, [EEV_VALUE] = '~" + Class_References.EventTrig_Ref_514 + "' WHERE REFERENCE = " + Eev_Ref_514;
                }
                else
                {
                    Eev_Ref_514 = Ref + Counter;
                    Eev_514 = @"INSERT INTO EVENT_EVENT(REFERENCE,ALARM,EEV_STAT,EEV_SYS,EEV_TYPE,EVENT_REF,EEV_APP,EEV_PC,EEV_VALUE,EEV_XREF,PARAM1,PARAM2,PARAM3) VALUES('" + Eev_Ref_514 + "','0','47','" + Class_References.Virtual_Reader_Ref + "','1','" + Class_References.Event_Ref_514 + "','0','" + Class_References.PC_Reference + "','~" + Class_References.EventTrig_Ref_514 + "','0','0','0','0')";
                    Counter++;
                }

                DataRow[] Selected_516 = TBL_SQLDB.Select("EVENT_REF = " + Class_References.Event_Ref_516);
                if (Selected_516.Length != 0)
                {
                    Eev_Ref_516 = Convert.ToInt32(Selected_516[0]["REFERENCE"]);
                    Eev_516 = @"UPDATE EVENT_EVENT SET [EEV_STAT] = 48,[EEV_SYS] = " + Class_References.Virtual_Reader_Ref + ", [EEV_TYPE] = 1, [EVENT_REF] = " + Class_References.Event_Ref_516 + ", [EEV_PC] = " + Class_References.PC_Reference + ", [EEV_XREF] = 0, [EEV_VALUE] = '~" + Class_References.EventTrig_Ref_516 + "' WHERE REFERENCE = " + Eev_Ref_516;
                }
                else
                {
                    Eev_Ref_516 = Ref + Counter;
                    Eev_516 = @"INSERT INTO EVENT_EVENT(REFERENCE,ALARM,EEV_STAT,EEV_SYS,EEV_TYPE,EVENT_REF,EEV_APP,EEV_PC,EEV_VALUE,EEV_XREF,PARAM1,PARAM2,PARAM3) VALUES('" + Eev_Ref_516 + "','0','48','" + Class_References.Virtual_Reader_Ref + "','1','" + Class_References.Event_Ref_516 + "','0','" + Class_References.PC_Reference + "','~" + Class_References.EventTrig_Ref_516 + "','0','0','0','0')";
                }

                // Sent as plain text, one after another, with no transaction around the four.
                using (SqlCommand cmd = new SqlCommand(Eev_510, SqlConnection_SQLDB))
                {
                    cmd.ExecuteNonQuery();
                }

                using (SqlCommand cmd = new SqlCommand(Eev_512, SqlConnection_SQLDB))
                {
                    cmd.ExecuteNonQuery();
                }

                using (SqlCommand cmd = new SqlCommand(Eev_514, SqlConnection_SQLDB))
                {
                    cmd.ExecuteNonQuery();
                }

                using (SqlCommand cmd = new SqlCommand(Eev_516, SqlConnection_SQLDB))
                {
                    cmd.ExecuteNonQuery();
                }

                // Leaves the shared SqlConnection closed for the next method.
                SqlConnection_SQLDB.Close();
            }
        }

        /// <summary>
        /// CreateSubKey opens the fixed key under the current user's hive if it exists and creates
        /// it otherwise, so repeated calls just overwrite the VirtualReader value.
        /// </summary>
        public static void Set_VirtualReader_reg()
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\SC_Modules\SC_HIKFacial");
            // The registry value kind is inferred from the runtime type of Virtual_Reader_Ref.
            key.SetValue("VirtualReader", Class_References.Virtual_Reader_Ref);
        }

    }
}
