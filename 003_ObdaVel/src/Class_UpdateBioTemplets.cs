using System;
using System.Data.OleDb;
using System.Text;

namespace ObdaVel
{
    /// <summary>
    /// Writes a marker into FP_CARDS.WAVETEMPLATE for the card whose REFERENCE is
    /// Class_References.BioTempToletUpdate; it opens and closes the shared static connection on
    /// every call.
    /// </summary>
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
            string Column = "";

            // ConnectionString can only be set while the connection is closed, so this relies on
            // the previous call having reached Close.
            OLEConnection_SW3Bio.ConnectionString
            = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source="
            + DataSource
            + ";Persist Security Info=False";

            OLEConnection_SW3Bio.Open();

            string TempletPath = AppDomain.CurrentDomain.BaseDirectory + @"HIKtemplet.tmp";
            Column = "Hikvision Templet";

            byte[] BinBuffer = Encoding.ASCII.GetBytes(Column);

            string InsertStringSQLDB = "UPDATE FP_CARDS SET [WAVETEMPLATE] = '"
                + BinBuffer+ "' WHERE REFERENCE = ?";

            using(OleDbCommand cmd37 = new OleDbCommand(InsertStringSQLDB, OLEConnection_SW3Bio))
            {
                // A null reference is sent as an empty string, so the WHERE then matches only rows
                // whose REFERENCE is empty.
                cmd37.Parameters.AddWithValue("?", (object)Class_References.BioTempToletUpdate ?? "");
                cmd37.ExecuteNonQuery();
            }

            // Close is skipped if ExecuteNonQuery throws, which leaves the static connection open
            // for the next call.
            OLEConnection_SW3Bio.Close();
        }
    }
    /*********************************************************************************/
    /************* Close class Class_UpdateBioTemplets ******************************/
}
