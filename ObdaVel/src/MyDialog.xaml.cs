/*
 * Lets the user pick a license file, decodes its first two Base64 lines, and writes their raw
 * decoded text into the FACESITE table of either a SQL Server or an Access database, chosen by
 * Class_References.DBType. The OK handler drives everything: it keeps decoded values in static
 * fields of Class_References, then calls the site-reference writer, the connection writer, or
 * both. When Class_References.SiteRef is "x" both rows are written; otherwise only the connection
 * row is written, and only if the stored site reference equals the new raw one. The connection
 * writers raise Evn_Update_lbl_values, show a confirmation and close the dialog, while failures
 * are only written to the console.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Data.SqlClient;
using System.Data;

namespace ObdaVel
{
    /// <summary>
    /// Interaction logic for MyDialog.xaml
    /// </summary>
    public partial class MyDialog : Window
    {

        /// <summary>
        /// Raised by both connection writers once their UPDATE has run; being static, subscribers
        /// hear it from every dialog instance.
        /// </summary>
        public static event EventHandler Evn_Update_lbl_values;

        System.Data.SqlClient.SqlConnection ConnectSQL_FACESITE = new System.Data.SqlClient.SqlConnection();
        System.Data.SqlClient.SqlDataAdapter AdapterSQL_FACESITE = new System.Data.SqlClient.SqlDataAdapter();
        System.Data.SqlClient.SqlCommandBuilder BuilderSQL_FACESITE = new System.Data.SqlClient.SqlCommandBuilder();

        /// <summary>
        /// Read_SiteRef replaces this connection, adapter and builder with new objects each time it
        /// runs.
        /// </summary>
        System.Data.OleDb.OleDbConnection OLEConnect_FACESITE = new System.Data.OleDb.OleDbConnection();
        System.Data.OleDb.OleDbDataAdapter Adapter_FACESITE = new System.Data.OleDb.OleDbDataAdapter();
        System.Data.OleDb.OleDbCommandBuilder Builder_FACESITE = new System.Data.OleDb.OleDbCommandBuilder();

        /// <summary>
        /// Filled by Read_SiteRef, which clears its rows first so repeated loads do not stack
        /// duplicate rows.
        /// </summary>
        DataTable TBL_FACESITE = new DataTable();
        public MyDialog()
        {
            InitializeComponent();
        }

        private void btn_Browse_Click(object sender, RoutedEventArgs e)
        {
            // A WinForms dialog used from WPF, so its result is compared with the WinForms
            // DialogResult enum.
            System.Windows.Forms.OpenFileDialog OpenFileDialog1 = new System.Windows.Forms.OpenFileDialog();

            OpenFileDialog1.Filter = "License File|*.lic";
            // Same folder tree that holds the Access database used by the Access writers.
            OpenFileDialog1.InitialDirectory = "c:\\softwin3";


            System.Windows.Forms.DialogResult DR = OpenFileDialog1.ShowDialog();
            if (DR == System.Windows.Forms.DialogResult.OK)
            {
                // btn_Ok_Click opens whatever path ends up in this box, whether browsed or typed.
                txt_SNkey.Text = OpenFileDialog1.FileName;
            }
        }

        private void btn_No_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            // Nothing in this handler catches errors, so an empty or missing path throws out of
            // the click handler.
            using (var streamReader = new System.IO.StreamReader(txt_SNkey.Text))
            {
                string Key_Decoded = "";
                string Line = null;

                int count = 0;
                while ((Line = streamReader.ReadLine()) != null)
                {
                    byte[] data = System.Convert.FromBase64String(Line);
                    Key_Decoded = System.Text.Encoding.UTF8.GetString(data);
                    count++;

                    //check if first line is site
                    if (count == 1)
                    {
                        // The decoded text is itself hex-encoded Base64; DecodeSite_Connections
                        // turns it into a number only for logging, while the raw text is what gets
                        // compared and stored.
                        Class_References.SiteRef_New = DecodeSite_Connections(Key_Decoded);
                        Class_References.SiteRef_New_raw = Key_Decoded;
                        Console.WriteLine("New key site = " + Class_References.SiteRef_New);
                        Console.WriteLine("Current site = " + Class_References.SiteRef);
                    }
                    //check second line for new connections
                    if (count == 2)
                    {
                        // The decoded count is logged only; the raw text is what the connection
                        // writers store.
                        Console.WriteLine("Decoded Count = " + DecodeSite_Current(Key_Decoded));
                        Console.WriteLine("RAW Count = " + Key_Decoded);
                        Class_References.Connections_new_raw = Key_Decoded;
                    }




                }
                Console.WriteLine("cur site ref-" + Class_References.SiteRef);
                Console.WriteLine("new site ref-" + Class_References.SiteRef_New_raw);
                // "x" means no site is registered yet, so both rows are written: REF 1 gets the
                // site and REF 2 gets the connections. The site writer must run first because the
                // connection writer closes the dialog.
                if (Class_References.SiteRef == "x")
                {
                    if (Class_References.DBType == "SQL")
                    {
                        Add_SiteREF_SQL();
                        Add_Connections_SQL();

                    }
                    else
                    {
                        Console.WriteLine(Class_References.Connections_new_raw);
                        Add_SiteREF_Access();
                        Add_Connections_Access();
                    }
                }
                else
                {
                    // The new file's raw site text must match the stored one exactly. If the file
                    // had fewer than two lines, the static fields keep values from an earlier run.
                    if (Class_References.SiteRef == Class_References.SiteRef_New_raw)
                    {
                        if (Class_References.DBType == "SQL")
                        {
                            Add_Connections_SQL();

                        }
                        else
                        {
                            Console.WriteLine(Class_References.Connections_new_raw);
                            Add_Connections_Access();
                        }
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Incorrect Site Reference", "Site Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    }
                }



            }
            

        }

        /// <summary>
        /// Loads FACESITE from the Access file and logs column 1 of the first row. The value stays
        /// local, and an empty table makes Rows[0] throw.
        /// </summary>
        private void Read_SiteRef()
        {
            #region Read FACESITE from SOLNOVAN DATABASE
            OLEConnect_FACESITE = new System.Data.OleDb.OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=c:\\softwin3\\database\\report.mdb;" + "Persist Security Info=False");
            OLEConnect_FACESITE.Open();
            TBL_FACESITE.Rows.Clear();
            //table
            Adapter_FACESITE = new System.Data.OleDb.OleDbDataAdapter("SELECT * FROM FACESITE", OLEConnect_FACESITE);
            // Attaching a command builder lets the adapter generate insert, update and delete
            // commands for this SELECT.
            Builder_FACESITE = new System.Data.OleDb.OleDbCommandBuilder(Adapter_FACESITE);
            Adapter_FACESITE.Fill(TBL_FACESITE);
            string SiteRef = TBL_FACESITE.Rows[0][1].ToString();
            Console.WriteLine("Siteref = " + SiteRef);
            #endregion
        }

        private void Add_Connections_Access()
        {
            try
            {
                #region set db file path
                string roaming = "c:\\softwin3\\database\\";
                var dbFile = System.IO.Path.Combine(roaming, "report.mdb");
                #endregion
                using (var OLEConnect_REGKEY = new System.Data.OleDb.OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=" + dbFile + ";" + "Persist Security Info=False"))
                {
                    OLEConnect_REGKEY.Open();
                    // OLE DB uses positional ? placeholders, so only parameter order matters, not
                    // its name. REF is compared as text here but as a number in the SQL version.
                    string sql = "UPDATE FACESITE SET [SITE] = ? WHERE REF = '2'";
                    using (var cmd = new System.Data.OleDb.OleDbCommand(sql, OLEConnect_REGKEY))
                    {
                        // A null value becomes an empty string, so the parameter always carries a
                        // value.
                        cmd.Parameters.AddWithValue("@SITE", Class_References.Connections_new_raw ?? string.Empty);
                        cmd.ExecuteNonQuery();
                    }

                    OLEConnect_REGKEY.Close();
                    // Subscribers are notified only after the update has run. The dialog then
                    // closes, and btn_Ok_Click has nothing left to do.
                    Evn_Update_lbl_values();//function with event update file
                    System.Windows.MessageBox.Show("Connection added successfully", "Connection", MessageBoxButton.OK, MessageBoxImage.Information);
                    this.Close();

                }
            }
            catch (Exception ex)
            {
                // Any failure here, whether in Open, the UPDATE or an event subscriber, is only
                // logged, and the dialog stays open without a message.
                Console.WriteLine(ex.ToString());
            }
        }
        private void Add_Connections_SQL()
        {
            Console.WriteLine("New Raw SiteRef-" + Class_References.Connections_new_raw);

            try
            {
                // The server comes from Class_References.InstanceName, and the 10-second timeout
                // caps how long Open blocks on an unreachable instance.
                string ConnectionString = "Server=" + Class_References.InstanceName + ";" + "Database=DB_SOLNOVAN_DATA;" + "Uid=SOLNOVAN;" + "Pwd=<password>;" + "Connect Timeout=10" + ";User Instance=false;";

                System.Data.SqlClient.SqlConnection connect = new System.Data.SqlClient.SqlConnection(ConnectionString);

                connect.Open();
                // Here the named @SITE placeholder is bound by the name used in AddWithValue.
                string sql = "UPDATE FACESITE SET [SITE] = @SITE WHERE REF = 2";
                using (var command = new SqlCommand(sql, connect))
                {
                    command.Parameters.AddWithValue("@SITE", Class_References.Connections_new_raw ?? string.Empty);
                    command.ExecuteNonQuery();
                }
                //close SQL connection
                connect.Close();
                Evn_Update_lbl_values();//function with event update file
                System.Windows.MessageBox.Show("Connection added successfully", "Connection", MessageBoxButton.OK, MessageBoxImage.Information);
                this.Close();

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

        }
        private void Add_SiteREF_Access()
        {
            Console.WriteLine("New Raw SiteRef-" + Class_References.SiteRef_New_raw);
            try
            {
                #region set db file path
                string roaming = "c:\\softwin3\\database\\";
                var dbFile = System.IO.Path.Combine(roaming, "report.mdb");
                #endregion
                using (var OLEConnect_REGKEY = new System.Data.OleDb.OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=" + dbFile + ";" + "Persist Security Info=False"))
                {
                    OLEConnect_REGKEY.Open();
                    string sql = "UPDATE FACESITE SET [SITE] = ? WHERE REF = '1'";
                    using (var cmd = new System.Data.OleDb.OleDbCommand(sql, OLEConnect_REGKEY))
                    {
                        cmd.Parameters.AddWithValue("@SITE", Class_References.SiteRef_New_raw ?? string.Empty);
                        cmd.ExecuteNonQuery();
                    }
                    OLEConnect_REGKEY.Close();
                    // SiteRef changes only after the write succeeds, so later keys are checked
                    // against the new site. If the write fails, SiteRef stays "x" and btn_Ok_Click
                    // still runs the connection writer.
                    Class_References.SiteRef = Class_References.SiteRef_New_raw;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
        private void Add_SiteREF_SQL()
        {
            Console.WriteLine("New Raw SiteRef-" + Class_References.SiteRef_New_raw);

            try
            {
                string ConnectionString = "Server=" + Class_References.InstanceName + ";" + "Database=DB_SOLNOVAN_DATA;" + "Uid=SOLNOVAN;" + "Pwd=<password>;" + "Connect Timeout=10" + ";User Instance=false;";

                System.Data.SqlClient.SqlConnection connect = new System.Data.SqlClient.SqlConnection(ConnectionString);

                connect.Open();
                string sql = "UPDATE FACESITE SET [SITE] = @SITE WHERE REF = 1";
                using (var command = new SqlCommand(sql, connect))
                {
                    command.Parameters.AddWithValue("@SITE", Class_References.SiteRef_New_raw ?? string.Empty);
                    command.ExecuteNonQuery();
                }
                //close SQL connection
                connect.Close();
                // Same rule as the Access version: the in-memory SiteRef follows the database only
                // after a successful update.
                Class_References.SiteRef = Class_References.SiteRef_New_raw;

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

        }

        /// <summary>
        /// Converts hex text to characters with HEX2ASCII, Base64-decodes them, XORs every byte
        /// with 236, and returns the numeric code of the first byte only. For example, a first byte
        /// of 5 after the XOR returns "5", and empty data makes data[0] throw.
        /// </summary>
        private string DecodeSite_Connections(string sitekey)
        {
            Console.WriteLine("decode site and connections");

            byte[] data = System.Convert.FromBase64String(HEX2ASCII(sitekey));

            int TConnections = 0;
            char character;

            for (int i = 0; i < data.Length; i++)
            {
                data[i] = (byte)(data[i] ^ 236);
            }

            character = (char)data[0];
            // Convert.ToInt32 on a char gives its code and does not parse a digit, so byte 65
            // yields "65".
            TConnections = System.Convert.ToInt32(character);
            return TConnections.ToString();
        }
        /// <summary>
        /// Follows the same pipeline with XOR 235, but reads the whole result as UTF-8 digits and
        /// parses them. Non-numeric text throws FormatException, which btn_Ok_Click does not catch.
        /// </summary>
        private string DecodeSite_Current(string sitekey)
        {
            byte[] data = System.Convert.FromBase64String(HEX2ASCII(sitekey));

            int TConnections;

            for (int i = 0; i < data.Length; i++)
            {
                data[i] = (byte)(data[i] ^ 235);
            }

            // The round trip through int drops leading zeros, so "007" comes back as "7".
            TConnections = Convert.ToInt32(System.Text.Encoding.UTF8.GetString(data));
            return TConnections.ToString();
        }




        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void Window_Closed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Does what DecodeSite_Current does without the integer parse, returning the XORed text
        /// as-is. Null or empty input returns null instead of throwing.
        /// </summary>
        private string Decode(string Addkey)
        {
            if (!string.IsNullOrEmpty(Addkey))
            {
                byte[] data = System.Convert.FromBase64String(HEX2ASCII(Addkey));

                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = (byte)(data[i] ^ 235);
                }
                var result = System.Text.Encoding.UTF8.GetString(data);

                return result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Turns each pair of hex digits into one character, so "4142" gives 0x41 and 0x42, which
        /// is "AB". An odd length or a non-hex pair throws inside the loop, and the empty catch
        /// returns what was built so far, so "414" gives "A".
        /// </summary>
        public static string HEX2ASCII(string hex)
        {
            string res = String.Empty;
            try
            {
                for (int i = 0; i < hex.Length; i += 2)
                {
                    // On an odd-length string the last Substring(i, 2) runs past the end, and that
                    // exception ends the loop.
                    string s = hex.Substring(i, 2);
                    int decval = Convert.ToInt32(s, 16);
                    char character = (char)decval;
                    res += character;
                }
            }
            catch { }

            return res;
        }


    }
}
