/*
 * Overwrites the name, card, area group, status, photo and cell phone columns of the CARD_DATA
 * rows whose REFERENCE equals Class_References.Update_Xref, taking every new value from
 * Class_References. Update_NewUser logs the key values, opens a static connection, runs one
 * parameterised UPDATE, closes the connection in finally, and then prints a completion line.
 */
using System;
using System.Data.OleDb;

namespace ObdaVel
{
    class Class_UpdateNewUser
    {
        /*****************************************************************************/
        /************ Declarations ***************************************************/
        private static OleDbConnection ConnectionAccess_NewUser = new OleDbConnection();

        /*****************************************************************************/
        /************ Public Methods *************************************************/
        public static void Update_NewUser()
        {
            string DataSource = @"c:\\Softwin3\\database\\card.mdb";
 
            Console.WriteLine("Gaan nou new user Update");

            // ConnectionString must be set while the connection is closed; each call closes it.
            ConnectionAccess_NewUser.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + DataSource + ";Persist Security Info=False";

            ConnectionAccess_NewUser.Open();
            try
            {
                // These lines print before the command runs, so they show the values even when the
                // update then fails.
                Console.WriteLine("Wat REFERENCE Update - " + Class_References.Update_Xref);
                Console.WriteLine("Wat is AG - " + Class_References.Update_ag);
                Console.WriteLine("Wat is status - " + Class_References.Update_stat);

                // Jet binds the eight ? markers by position, so the Add calls below must follow
                // the column order here, with the REFERENCE value last for the WHERE clause.
                string SQLUpdateCMD = "UPDATE CARD_DATA SET NAME = ?,FIRST_NAMES = ?,CARD_NUM = ?,AREA_GRP = ?,STATUS = ?,PHOTO = ?,PH_CELL = ? WHERE REFERENCE = ?";

                using (OleDbCommand script = new OleDbCommand(SQLUpdateCMD, ConnectionAccess_NewUser))
                {
                    script.Parameters.AddWithValue("?", (object)Class_References.Update_Name ?? "");
                    script.Parameters.AddWithValue("?", (object)Class_References.Update_firstname ?? "");
                    script.Parameters.AddWithValue("?", (object)Class_References.Update_CardNo ?? "");
                    script.Parameters.AddWithValue("?", (object)Class_References.Update_ag ?? "");
                    script.Parameters.AddWithValue("?", (object)Class_References.Update_stat ?? "");
                    // PHOTO takes Update_photoquality and PH_CELL takes Update_Spare, and any null
                    // becomes an empty string.
                    script.Parameters.AddWithValue("?", (object)Class_References.Update_photoquality ?? "");
                    script.Parameters.AddWithValue("?", (object)Class_References.Update_Spare ?? "");
                    script.Parameters.AddWithValue("?", (object)Class_References.Update_Xref ?? "");
                    script.ExecuteNonQuery();
                }
            }
            finally
            {
                ConnectionAccess_NewUser.Close();
            }

            // This line is reached only if Open and the update both succeed, because an exception
            // from either leaves the method first.
            Console.WriteLine("Update Done");
        }
    }
    /******************************************************************************/
    /************ Close Class_UpdateNewUser ***************************************/
}
