/*
 * Writes a fixed block of bytes into the WAVETEMPLATE column of FP_CARDS for the rows whose
 * REFERENCE equals Class_References.BioTempToletUpdate. Insert_Templet sets the connection string
 * on a static connection, opens it, runs one parameterised UPDATE and closes the connection in a
 * finally block. Because every call shares that one connection object, calls must not run at the
 * same time.
 */
using System;
using System.Data.OleDb;
using System.Text;

namespace ObdaVel
{
    class Class_UpdateBioTemplets
    {
        /*****************************************************************************/
        /************ Declarations ***************************************************/
        private static OleDbConnection OLEConnection_SW3Bio = new OleDbConnection();

        /*****************************************************************************/
        /************ Public Methods *************************************************/
        public static void Insert_Templet()
        {
            string DataSource = @"c:\softwin3\database\card.mdb";

            // ConnectionString can only be set while the connection is closed; every call closes
            // it in its finally block.
            OLEConnection_SW3Bio.ConnectionString
            = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source="
            + DataSource
            + ";Persist Security Info=False";

            OLEConnection_SW3Bio.Open();
            try
            {
                string Column = "Hikvision Templet";

                // ASCII gives one byte per character, so the 17-character text becomes a 17-byte
                // array, which AddWithValue binds as binary data.
                byte[] BinBuffer = Encoding.ASCII.GetBytes(Column);

                string InsertStringSQLDB = "UPDATE FP_CARDS SET [WAVETEMPLATE] = ? WHERE REFERENCE = ?";

                using(OleDbCommand cmd = new OleDbCommand(InsertStringSQLDB, OLEConnection_SW3Bio))
                {
                    cmd.Parameters.AddWithValue("?", BinBuffer);
                    // A null reference binds as an empty string, so only rows with an empty
                    // REFERENCE would match, and the affected-row count from ExecuteNonQuery is
                    // not checked.
                    cmd.Parameters.AddWithValue("?", (object)Class_References.BioTempToletUpdate ?? "");
                    cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                OLEConnection_SW3Bio.Close();
            }
        }
    }
    /*********************************************************************************/
    /************* Close class Class_UpdateBioTemplets ******************************/
}
