/*
 * Keeps the local database\card.mdb in step with the card loaded in Class_References, linking a
 * card id (XREF) to a card number (CARDNUM) in HIKFACE_CARDS. Check_CardNumExist inserts a new
 * link or refreshes the date of an unchanged one. When the stored number differs, it writes
 * nothing and only reports the old number and raises UpdateLink_AutoDel_Old. UpdatewhenRemovaldone
 * then writes the new number into that link. Results flow back through the static
 * Class_References.UpdateLink_* fields, and the connections, adapters and builders are static
 * fields reused on every call.
 */
namespace FendaRio
{
    using System;
    using System.Collections.Concurrent;
    using System.Data;
    using System.Data.OleDb;
    using System.IO;
    using System.Linq;
    using System.Net.Http;

    internal class Class_CheckUserNum
    {
        private static OleDbConnection ConnectionAccess_User = new OleDbConnection();
        private static OleDbDataAdapter AdapterAccess_User = new OleDbDataAdapter();
        private static OleDbCommandBuilder BuilderAccess_User = new OleDbCommandBuilder();
        private static OleDbConnection ConnectionAccess_UpdateNo = new OleDbConnection();
        private static OleDbConnection ConnectionAccess_UserExist = new OleDbConnection();
        private static OleDbDataAdapter AdapterAccess_UserExist = new OleDbDataAdapter();
        private static OleDbCommandBuilder BuilderAccess_UserExist = new OleDbCommandBuilder();
        private static DataTable TBL_UserExist = new DataTable();
        private static bool Num_Exists = false;

        public static void Check_CardNumExist()
        {
            // Both flags are reset first, so a missing database file leaves them false and changes
            // nothing else.
            Num_Exists = false;
            Class_References.UpdateLink_AutoDel_Old = false;

            string currentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string filePath = currentDirectory + "\\database\\card.mdb";
            if (File.Exists(filePath))
            {
                // The Jet 4.0 OLE DB provider that opens the .mdb file is available only to 32-bit
                // processes.
                ConnectionAccess_User.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filePath + ";Persist Security Info=False";
                ConnectionAccess_User.Open();
                try
                {
                    var CardNoData = new DataTable();
                    CardNoData.Clear();
                    // A failed query is swallowed and leaves CardNoData empty. Any then finds no
                    // row, so the card is treated as new and the insert branch runs.
                    try
                    {

                        AdapterAccess_User = new OleDbDataAdapter("SELECT * FROM HIKFACE_CARDS", ConnectionAccess_User);
                        BuilderAccess_User = new OleDbCommandBuilder(AdapterAccess_User);
                        AdapterAccess_User.Fill(CardNoData);
                    }
                    catch
                    {

                    }

                    // Field<int> throws on a null XREF, or on an XREF column of another type, in
                    // any row it checks before a match; Any stops at the first match.
                    Num_Exists = CardNoData.AsEnumerable().Any(row => row.Field<int>("XREF") == Class_References.load_cardID);

                    if (Num_Exists == false)
                    {
                        //Insert Into table
                        Console.WriteLine("Update new record");

                        // For a new link the old number is simply the new one, and
                        // UpdateLink_Value "I" marks the insert.
                        Class_References.UpdateLink_OldCardNum = Class_References.load_cardNumber;
                        Class_References.UpdateLink_Value = "I";

                        DateTime myDateTime = DateTime.Now;

                        // OLE DB binds the ? markers by position, not by the @ names, so DATE and
                        // CARDNUM must be added in this order. The card id is written into the SQL
                        // text itself.
                        string value = "INSERT INTO HIKFACE_CARDS([DATE],XREF,CARDNUM) VALUES(?,'" + Class_References.load_cardID + "',?)";
                        using (var cmd = new OleDbCommand(value, ConnectionAccess_User))
                        {
                            cmd.Parameters.Add("@DATE", OleDbType.Date).Value = DateTime.Now;
                            cmd.Parameters.AddWithValue("@CARDNUM", Class_References.load_cardNumber ?? "");
                            int nRet = cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {

                        ConnectionAccess_UserExist.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filePath + ";Persist Security Info=False";
                        ConnectionAccess_UserExist.Open();

                        TBL_UserExist.Clear();
                        // Only the rows for this card id are read again, on a second connection,
                        // and only the first of them is compared below.
                        AdapterAccess_UserExist = new OleDbDataAdapter("SELECT * FROM HIKFACE_CARDS WHERE XREF = " + Class_References.load_cardID, ConnectionAccess_UserExist);
                        BuilderAccess_UserExist = new OleDbCommandBuilder(AdapterAccess_UserExist);
                        AdapterAccess_UserExist.Fill(TBL_UserExist);

                        int rowCount = TBL_UserExist.Rows.Count;
                        if (rowCount > 0)
                        {
                            //Check if you need to update to new card
                            if (TBL_UserExist.Rows[0]["CARDNUM"].ToString() == Class_References.load_cardNumber)
                            {
                                //Same number. Carry on
                                Console.WriteLine("Update net die datum");

                                // Number unchanged: only the DATE column is refreshed, and
                                // UpdateLink_Value becomes "U".
                                Class_References.UpdateLink_OldCardNum = TBL_UserExist.Rows[0]["CARDNUM"].ToString();
                                Class_References.UpdateLink_AutoDel_Old = false;
                                Class_References.UpdateLink_Value = "U";

                                //update link with lai date
                                string sql2 = "UPDATE HIKFACE_CARDS SET [DATE] = ? WHERE XREF = " + Class_References.load_cardID;
                                using (var cmd = new OleDbCommand(sql2, ConnectionAccess_UserExist))
                                {
                                    cmd.Parameters.Add("@DATE", OleDbType.Date).Value = DateTime.Now;
                                    int nRet = cmd.ExecuteNonQuery();
                                }
                            }
                            else
                            {
                                //New Number.
                                Console.WriteLine("Moet nou nommer update" + Class_References.load_cardNumber);
                                // Number changed: no row is written here and UpdateLink_Value
                                // keeps its earlier value. The stored number goes out in
                                // UpdateLink_OldCardNum, and UpdatewhenRemovaldone is the method
                                // that later writes the new number into this row.
                                Class_References.UpdateLink_AutoDel_Old = true;
                                Class_References.UpdateLink_OldCardNum = TBL_UserExist.Rows[0]["CARDNUM"].ToString();
                            }
                        }
                    }
                }
                finally
                {
                    // Closing a connection that was never opened does nothing, so both closes run
                    // whichever branch was taken.
                    ConnectionAccess_User.Close();
                    ConnectionAccess_UserExist.Close();
                }
            }
        }

        /// <summary>
        /// Unlike Check_CardNumExist, this method does not check that card.mdb exists, so Open
        /// throws if the file cannot be reached. When no row has this XREF, ExecuteNonQuery returns
        /// 0 and nothing changes, yet the message is still printed.
        /// </summary>
        public static void UpdatewhenRemovaldone()
        {
            string currentDirectory = System.AppDomain.CurrentDomain.BaseDirectory;

            string filePath = currentDirectory + "\\database\\card.mdb";

            ConnectionAccess_UpdateNo.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filePath + ";Persist Security Info=False";
            ConnectionAccess_UpdateNo.Open();
            try
            {
                Class_References.UpdateLink_Value = "U";

                // The parameters bind by position: DATE first, then CARDNUM, matching the order in
                // which they are added below.
                string sql2 = "UPDATE HIKFACE_CARDS SET [DATE] = ?,CARDNUM = ? WHERE XREF = " + Class_References.load_cardID;
                using (var cmd = new OleDbCommand(sql2, ConnectionAccess_UpdateNo))
                {
                    cmd.Parameters.Add("@DATE", OleDbType.Date).Value = DateTime.Now;
                    cmd.Parameters.AddWithValue("@CARDNUM", Class_References.load_cardNumber ?? "");
                    int nRet = cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                ConnectionAccess_UpdateNo.Close();
            }

            Console.WriteLine("Update Done on " + Class_References.load_cardNumber);
        }
    }
}
