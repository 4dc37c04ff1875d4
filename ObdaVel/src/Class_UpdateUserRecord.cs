/*
 * Sets the DATE and CARDNUM columns of the HIKFACE_CARDS rows whose XREF equals
 * Class_References.Update_Xref, but only when Class_References.Update_Value is "U". Any other
 * value leaves the method without opening the database. Update_CardtoXref sets the connection
 * string on a static connection, opens it, runs one parameterised UPDATE and closes the connection
 * in finally.
 */
using System;
using System.Data.OleDb;

namespace ObdaVel
{
    class Class_UpdateUserRecord
    {
        /*****************************************************************************/
        /************ Declarations ***************************************************/
        private static OleDbConnection ConnectionAccess_UserExist = new OleDbConnection();
        private string DATAPath = @"c:\Softwin3\database\card.mdb";

        /*****************************************************************************/
        /************ Public Methods *************************************************/
        public static void Update_CardtoXref()
        {
            /*******************************************************************/
            string DataSource = @"c:\\Softwin3\\database\\card.mdb";

            // Example: Update_Value "U", Update_Xref "A1" and Update_CardNo "456" set CARDNUM to
            // 456 and DATE to the current time on each row with XREF A1.
            if (Class_References.Update_Value == "U")
            {
                System.Console.WriteLine("Gaan nou HIKFACE_CARDS U pdate");

                ConnectionAccess_UserExist.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + DataSource + ";Persist Security Info=False";

                ConnectionAccess_UserExist.Open();
                try
                {
                    // The timestamp is bound as a parameter, so Jet never parses a local date format.
                    string SQLCmd = "UPDATE HIKFACE_CARDS SET [DATE] = ?,CARDNUM = ? WHERE XREF = ?";

                    using (OleDbCommand script = new OleDbCommand(SQLCmd, ConnectionAccess_UserExist))
                    {
                        // The positional order DATE, CARDNUM then XREF follows the SET-before-WHERE
                        // order in the SQL.
                        script.Parameters.Add("?", OleDbType.Date).Value = DateTime.Now;
                        script.Parameters.AddWithValue("?", (object)Class_References.Update_CardNo ?? "");
                        script.Parameters.AddWithValue("?", (object)Class_References.Update_Xref ?? "");
                        // If no row holds that XREF, nothing changes, and the row count from
                        // ExecuteNonQuery is not checked. Null values bind as empty strings.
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
    /******************************************************************************/
    /************ Close Class_UpdateUserRecord ************************************/
}
