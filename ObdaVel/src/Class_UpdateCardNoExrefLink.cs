/*
 * Records the link between a cross-reference and a card number in HIKFACE_CARDS, choosing the
 * action from Class_References.Update_Value. The value "I" inserts a new row stamped with the
 * current time, "U" rewrites the time and card number of the rows already holding that XREF, and
 * any other value does nothing. Each branch sets the connection string, opens its own static
 * connection, runs one parameterised command and closes the connection in finally, so a failed
 * command still leaves it closed for the next call.
 */
using System;
using System.Data.OleDb;

namespace ObdaVel
{
    public class Class_UpdateCardNoExrefLink
    {
        /*****************************************************************************/
        /************ Declarations ***************************************************/
        private static OleDbConnection ConnectionAccess_User = new OleDbConnection();
        /// <summary>
        /// Each branch has its own static connection, closed again when the branch ends.
        /// </summary>
        private static OleDbConnection ConnectionAccess_UserExist = new OleDbConnection();

        private static bool Num_Exists = false;

        /*****************************************************************************/
        /************ Public Methods *************************************************/
        public static void Update_CardtoXref()
        {
            /*******************************************************************/
            string DataSource = @"c:\\Softwin3\\database\\card.mdb";
            // Example: Update_Value "I" with Update_Xref "A1" and Update_CardNo "123" adds the row
            // (now, A1, 123). The compare is exact and case-sensitive, so "i" matches neither
            // branch.
            if (Class_References.Update_Value == "I")
            {
                System.Console.WriteLine("Gann nou HIKFACE_CARDS Insert");

                ConnectionAccess_User.ConnectionString
                    = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source="
                    + DataSource
                    + ";Persist Security Info=False";
                // If Open throws, the exception leaves the method before the try, so nothing is
                // inserted and no Close is needed.
                ConnectionAccess_User.Open();
                try
                {
                    // The date is bound as a parameter, so Jet never parses a local date format.
                    string SQLCmd = "INSERT INTO HIKFACE_CARDS([DATE],XREF,CARDNUM) VALUES(?,?,?)";

                    using (OleDbCommand script = new OleDbCommand(SQLCmd, ConnectionAccess_User))
                    {
                        // OLE DB binds "?" placeholders by position, not by name. These parameters
                        // must stay in the DATE, XREF then CARDNUM order.
                        script.Parameters.Add("?", OleDbType.Date).Value = DateTime.Now;
                        script.Parameters.AddWithValue("?", (object)Class_References.Update_Xref ?? "");
                        // A null value from Class_References binds as an empty string instead of a
                        // null parameter.
                        script.Parameters.AddWithValue("?", (object)Class_References.Update_CardNo ?? "");
                        script.ExecuteNonQuery();
                    }
                }
                finally
                {
                    ConnectionAccess_User.Close();
                }
            }
            /*******************************************************************/
            if (Class_References.Update_Value == "U")
            {
                System.Console.WriteLine("Gaan nou HIKFACE_CARDS U pdate");

                ConnectionAccess_UserExist.ConnectionString
                    = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source="
                    + DataSource
                    + ";Persist Security Info=False";

                ConnectionAccess_UserExist.Open();
                try
                {
                    string SQLCmd = "UPDATE HIKFACE_CARDS SET [DATE] = ?,CARDNUM = ? WHERE XREF = ?";

                    using (OleDbCommand script = new OleDbCommand(SQLCmd,ConnectionAccess_UserExist))
                    {
                        // The order here is DATE, CARDNUM, XREF because CARDNUM comes before
                        // XREF in the SET and WHERE text.
                        script.Parameters.Add("?", OleDbType.Date).Value = DateTime.Now;
                        script.Parameters.AddWithValue("?", (object)Class_References.Update_CardNo ?? "");
                        script.Parameters.AddWithValue("?", (object)Class_References.Update_Xref ?? "");
                        // Every row with a matching XREF is changed. If none match, nothing
                        // happens, and the returned row count is not checked.
                        script.ExecuteNonQuery();
                    }
                }
                finally
                {
                    ConnectionAccess_UserExist.Close();
                }
            }
        }
    }
    /*********************************************************************************/
    /************* Close class UpdateCardNoExrefLink *********************************/
}
