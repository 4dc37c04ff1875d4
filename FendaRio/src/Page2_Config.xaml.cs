/*
 * Backs a WPF settings page that shows and edits the module's stored configuration. The
 * constructor reads the database type, paths, reader index and port from a current-user registry
 * key into the static Class_References. It fills the controls from those and other
 * Class_References values, then calls Load_Readers, which queries READER_STATUS from either a SQL
 * Server instance or an Access file and fills the reader combo box. Afterwards each handler writes
 * its control's value both to the registry key and to the matching Class_References member, so the
 * running program and the next start see the same setting. Checkbox clicks write at once, while
 * text boxes raise a shared change flag and most of their LostFocus handlers write the text out.
 */
using System.Net.Http.Headers;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Data;
using System;
using System.IO;
using static System.Net.Mime.MediaTypeNames;
using System.Net.Http;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Management.Instrumentation;

namespace FendaRio
{
    /// <summary>
    /// Interaction logic for Page2_Config.xaml
    /// </summary>
    public partial class Page2_Config : System.Windows.Controls.Page
    {
        /// <summary>
        /// Connection, adapter and builder for the Access path; Load_Readers replaces the adapter
        /// and builder on each call but keeps this connection object, setting its connection string
        /// before each Open.
        /// </summary>
        OleDbConnection OLEConnection_Reader = new OleDbConnection();
        OleDbDataAdapter Adapter_Reader = new OleDbDataAdapter();
        OleDbCommandBuilder Builder_Reader = new OleDbCommandBuilder();

        /// <summary>
        /// The same trio for the SQL Server path, handled the same way by Load_Readers.
        /// </summary>
        SqlConnection ConnectionSQL_Reader = new SqlConnection();
        SqlDataAdapter AdapterSQL_Reader = new SqlDataAdapter();
        SqlCommandBuilder BuilderSQL_Reader = new SqlCommandBuilder();

        /// <summary>
        /// One result table serves both database paths and stays bound as the combo box's
        /// ItemsSource, which is why Load_Readers clears its rows before refilling rather than
        /// creating a new table.
        /// </summary>
        DataTable TBL_Reader = new DataTable();

        /// <summary>
        /// Declared before Reg_Get because field initializers run in declaration order:
        /// CreateSubKey makes the key if it is absent, so the OpenSubKey below finds it instead of
        /// returning null. Reg_Save is writable; Reg_Get is opened read-only and is only read from.
        /// </summary>
        Microsoft.Win32.RegistryKey Reg_Save = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\SC_Modules\SC_HIKFacial");
        Microsoft.Win32.RegistryKey Reg_Get = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\SC_Modules\SC_HIKFacial");

        /// <summary>
        /// Set by every text box's TextChanged handler and cleared by the LostFocus handler that
        /// writes its box out; because one flag serves all boxes, a LostFocus saves its own box
        /// whenever any box has been edited since the last save.
        /// </summary>
        bool change = false;

        public Page2_Config()
        {
            InitializeComponent();

            // Convert.ToString of a missing value (null) gives an empty string and Convert.ToInt32
            // gives 0, so an unset key leaves DB_Type empty and the stored reader index at 0.
            Class_References.DB_Type = Convert.ToString(Reg_Get.GetValue("DBType"));
            Class_References.DB_HostPCName = Convert.ToString(Reg_Get.GetValue("HostPCName"));
            Class_References.DB_SQLInstanceName = Convert.ToString(Reg_Get.GetValue("InstancePath"));
            Class_References.DB_Softwin3Path = Convert.ToString(Reg_Get.GetValue("Softwin3Path"));
            Class_References.Virtual_ReaderRef = Convert.ToInt32(Reg_Get.GetValue("VirtualReader"));
            Class_References.hik_port = Convert.ToString(Reg_Get.GetValue("hik_port"));

            // Only the exact, case-sensitive strings Access and SQL are recognised; anything else,
            // a missing value included, shows the warning and returns, so the remaining controls
            // are not set by this constructor and Load_Readers is not called.
            if (Class_References.DB_Type == "Access")
            {
                lbl_DBinfo.Content = "Softwin3 folder path";
                // Collapsed takes the button out of the layout, while the SQL branch uses Hidden,
                // which keeps its space.
                btn_Browse.Visibility = Visibility.Collapsed;
                chk_ACCESS.IsChecked = true;
            }
            else if (Class_References.DB_Type == "SQL")
            {
                lbl_DBinfo.Content = "SQL Instance Name";
                btn_Browse.Visibility = Visibility.Hidden;
                chk_SQL.IsChecked = true;
            }
            else
            {
                MessageBox.Show("Database Type not set\nPlease Select Data[base Type to contunue", "Database Type Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // These settings are taken from Class_References as they stand when the page is built;
            // this constructor does not read them from the registry.
            if (Class_References.AutoStart == false)
            {
                chk_AutoStart.IsChecked = false;
            }
            else
            {
                chk_AutoStart.IsChecked = true;
            }

            // One text box shows either the SQL instance name or the folder path, chosen by the
            // database type; txt_Instance_LostFocus writes it back under the same rule.
            if (Class_References.DB_Type == "SQL")
            {
               txt_InstancePath.Text = Class_References.DB_SQLInstanceName;
            }
            else
            {
                txt_InstancePath.Text = Class_References.DB_Softwin3Path;
            }
            
            if (Class_References.HideOnStartup == true)
            {
                chk_AppHide.IsChecked = true;
            }
            else
            {
                chk_AppHide.IsChecked = false;
            }

            if (Class_References.AutoSendImage == true)
            {
                chk_AutoSend.IsChecked = true;
            }
            else
            {
                chk_AutoSend.IsChecked = false;
            }
            
            txt_hik_Port.Text = Class_References.hik_port;
            // SW3 Exlink Settings
            txt_Exlink_Port.Text =    Class_References.ListenToSW3Exlink_Port;
            txt_Exlink_IP.Text =      Class_References.ListenToSW3Exlink_IP;
            txt_SendExlink_IP.Text =  Class_References.SendToSW3Exlink_IP;
            txt_SendExlink_Port.Text =Class_References.SendToSW3Exlink_Port;

            // The two bit-length boxes mirror one flag: 34-bit checked means Use34BitCards is
            // true, otherwise 26-bit is checked.
            if (Class_References.Use34BitCards == true)
            {
                chk_34Bit.IsChecked = true;
                chk_26Bit.IsChecked = false;
            }
            else
            {
                chk_34Bit.IsChecked = false;
                chk_26Bit.IsChecked = true;
            }

            // Runs last because it picks the data source from DB_Type and the path values loaded
            // above.
            Load_Readers();
        }

        /// <summary>
        /// Uses SQL Server when DB_Type is SQL and the Access file otherwise, runs the same
        /// DISTINCT REFERENCE, NAME query into TBL_Reader, binds it to cmb_VirtualReaders, restores
        /// the stored row index and copies the resulting index and name into Class_References.
        /// </summary>
        private void Load_Readers()
        {
            if (Class_References.DB_Type == "SQL")
            {
                 
                // Connect Timeout=10 limits the wait for the server to ten seconds before Open
                // throws.
                string ConStr = "Server=" + Class_References.DB_SQLInstanceName + ";Database=DB_SOLNOVAN_DATA;Uid=SOLNOVAN;Pwd=<password>;Connect Timeout=10;User Instance=false;";
                ConnectionSQL_Reader.ConnectionString = ConStr;
                // Open runs before the try, so the finally closes only a connection that did open;
                // an Open failure propagates out of Load_Readers to its caller.
                ConnectionSQL_Reader.Open();
                try
                {
                    // Clear drops the earlier rows but keeps the columns, so a repeated call does
                    // not pile new rows onto the old ones.
                    TBL_Reader.Clear();

                    AdapterSQL_Reader = new SqlDataAdapter("SELECT DISTINCT REFERENCE, NAME FROM READER_STATUS", ConnectionSQL_Reader);
                    BuilderSQL_Reader = new SqlCommandBuilder(AdapterSQL_Reader);

                    AdapterSQL_Reader.Fill(TBL_Reader);

                    cmb_VirtualReaders.ItemsSource = TBL_Reader.DefaultView;
                    // Columns[1] is NAME, the second column of the SELECT, so both the shown text
                    // and SelectedValue are the reader name; REFERENCE is fetched but not bound.
                    cmb_VirtualReaders.DisplayMemberPath = TBL_Reader.Columns[1].ToString();
                    cmb_VirtualReaders.SelectedValuePath = TBL_Reader.Columns[1].ToString();
                    
                    // The stored value is a row index into this query's result, not a REFERENCE. If
                    // the rows change order, the saved index may point at another reader; one out of
                    // range selects the first row.
                    if (Class_References.Virtual_ReaderRef != 0 && Class_References.Virtual_ReaderRef < TBL_Reader.Rows.Count)
                    {
                        cmb_VirtualReaders.SelectedIndex = Class_References.Virtual_ReaderRef;
                    }
                    else
                    {
                        cmb_VirtualReaders.SelectedIndex = 0;
                    }

                    // Copies back the index actually selected, so an out-of-range stored value
                    // becomes 0 in memory; this method itself writes nothing to the registry.
                    Class_References.Virtual_ReaderRef = cmb_VirtualReaders.SelectedIndex;
                    // SelectedValue is null when the table has no rows, which gives an empty name.
                    Class_References.Virtual_Readername = Convert.ToString(cmb_VirtualReaders.SelectedValue);
                }
                finally
                {
                    ConnectionSQL_Reader.Close();
                }
            }
            else
            {
                // Appends a fixed relative location to the stored folder; for the folder D:\Data
                // the file checked is D:\Data\database\access.mdb.
                string szsw3Path = Class_References.DB_Softwin3Path + @"\database\access.mdb";

                // A missing file shows an error and leaves the combo box unfilled instead of
                // letting Open throw.
                if (File.Exists(szsw3Path) == true)
                {
                    OLEConnection_Reader.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + szsw3Path + ";Persist Security Info=False";
                    OLEConnection_Reader.Open();
                    try
                    {
                        TBL_Reader.Clear();
                        Adapter_Reader = new OleDbDataAdapter("SELECT DISTINCT REFERENCE, NAME FROM READER_STATUS", OLEConnection_Reader);
                        Builder_Reader = new OleDbCommandBuilder(Adapter_Reader);

                        Adapter_Reader.Fill(TBL_Reader);

                        cmb_VirtualReaders.ItemsSource = TBL_Reader.DefaultView;
                        cmb_VirtualReaders.DisplayMemberPath = TBL_Reader.Columns[1].ToString();
                        cmb_VirtualReaders.SelectedValuePath = TBL_Reader.Columns[1].ToString();

                        // Same restoring rule as the SQL branch: stored 2 with 5 rows selects row
                        // 2, while stored 5 with 5 rows falls back to row 0.
                        if (Class_References.Virtual_ReaderRef != 0 && Class_References.Virtual_ReaderRef < TBL_Reader.Rows.Count)
                        {
                            cmb_VirtualReaders.SelectedIndex = Class_References.Virtual_ReaderRef;
                        }
                        else
                        {
                            cmb_VirtualReaders.SelectedIndex = 0;
                        }
                    
                        Class_References.Virtual_ReaderRef = cmb_VirtualReaders.SelectedIndex;
                        Class_References.Virtual_Readername = Convert.ToString(cmb_VirtualReaders.SelectedValue);
                    }
                    finally
                    {
                        OLEConnection_Reader.Close();
                    }
                }
                else
                {
                    MessageBox.Show("Can not connect to Softwin3 Access database\nDatabase missing or corrupt", "Error loading Database", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Every chosen row is stored; an empty selection (-1) changes nothing.
        /// </summary>
        private void cmb_VirualReaders_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the index is written, as a DWORD that matches the Convert.ToInt32 read in the
            // constructor; the name stays in memory and is derived again from the query on the
            // next load.
            if (cmb_VirtualReaders.SelectedIndex >= 0)
            {
                Class_References.Virtual_ReaderRef = cmb_VirtualReaders.SelectedIndex;
                Class_References.Virtual_Readername = cmb_VirtualReaders.SelectedValue.ToString();

                Reg_Save.SetValue("VirtualReader", Class_References.Virtual_ReaderRef);
            }     
        }

        /// <summary>
        /// The Access and SQL boxes act as a pair: a click on either sets the other to the opposite
        /// state, so unchecking Access selects SQL. The type is written at once, and the text box
        /// is reloaded from the registry value for the new type, or cleared when that value is
        /// absent.
        /// </summary>
        private void chk_ACCESS_Click(object sender, RoutedEventArgs e)
        {
            if (chk_ACCESS.IsChecked.Value)
            {
                lbl_DBinfo.Content = "Softwin3 folder path";
                Reg_Save.SetValue("DBType", "Access");
                Class_References.DB_Type = "Access";

                btn_Browse.Visibility = Visibility.Visible;

                chk_SQL.IsChecked = false;

                if (Reg_Get.GetValue("Softwin3Path") == null)
                {

                    txt_InstancePath.Text = "";
                }
                else
                {
                    txt_InstancePath.Text = Reg_Get.GetValue("Softwin3Path").ToString();
                }
            }
            else
            {
                lbl_DBinfo.Content = "SQL Instance Name";
                Reg_Save.SetValue("DBType", "SQL");
                Class_References.DB_Type = "SQL";

                btn_Browse.Visibility = Visibility.Hidden;
               

                chk_SQL.IsChecked = true;

                if (Reg_Get.GetValue("InstancePath") == null)
                {

                    txt_InstancePath.Text = "";
                }
                else
                {
                    txt_InstancePath.Text = Reg_Get.GetValue("InstancePath").ToString();
                }
            }
        }

        /// <summary>
        /// Mirror of chk_ACCESS_Click with the roles swapped; the two must stay in step, since each
        /// writes DBType and sets the other box.
        /// </summary>
        private void chk_SQL_Click(object sender, RoutedEventArgs e)
        {
            if (chk_SQL.IsChecked.Value)
            {
                lbl_DBinfo.Content = "SQL Instance Name";
                Reg_Save.SetValue("DBType", "SQL");
                Class_References.DB_Type = "SQL";

                btn_Browse.Visibility = Visibility.Hidden;

                chk_ACCESS.IsChecked = false;

                if (Reg_Get.GetValue("InstancePath") == null)
                {

                    txt_InstancePath.Text = "";
                }
                else
                {
                    txt_InstancePath.Text = Reg_Get.GetValue("InstancePath").ToString();
                }
            }
            else
            {
                lbl_DBinfo.Content = "Softwin3 folder path";
                Reg_Save.SetValue("DBType", "Access");
                Class_References.DB_Type = "Access";

                btn_Browse.Visibility = Visibility.Visible;

                chk_ACCESS.IsChecked = true;

                if (Reg_Get.GetValue("Softwin3Path") == null)
                {

                    txt_InstancePath.Text = "";
                }
                else
                {
                    txt_InstancePath.Text = Reg_Get.GetValue("Softwin3Path").ToString();
                }
            }
        }

        private void txt_HostPC_TextChanged(object sender, TextChangedEventArgs e)
        {
            change = true;
        }

        private void txt_HostPC_LostFocus(object sender, RoutedEventArgs e)
        {
            if (change == true)
            {
            }
        }

        private void txt_Instance_TextChanged(object sender, TextChangedEventArgs e)
        {
            change = true;
        }

        /// <summary>
        /// Saves to the key that matches the current DB_Type, so the same box stores InstancePath
        /// in SQL mode and Softwin3Path in Access mode.
        /// </summary>
        private void txt_Instance_LostFocus(object sender, RoutedEventArgs e)
        {
            if (change == true)
            {
                if (Class_References.DB_Type == "SQL")
                {
                    Reg_Save.SetValue("InstancePath", txt_InstancePath.Text);
                    Class_References.DB_SQLInstanceName = txt_InstancePath.Text;
                    change = false;
                }
                else
                {
                    Reg_Save.SetValue("Softwin3Path", txt_InstancePath.Text);
                    Class_References.DB_Softwin3Path = txt_InstancePath.Text;
                    change = false;
                }
            }
        }

        private void txt_hik_Port_TextChanged(object sender, TextChangedEventArgs e)
        {
            change = true;
        }

        private void txt_hik_Port_LostFocus(object sender, RoutedEventArgs e)
        {
            // The port is kept as unparsed text, both in the registry and in
            // Class_References.hik_port.
            if (change == true)
            {
                Reg_Save.SetValue("hik_port", txt_hik_Port.Text);
                Class_References.hik_port = txt_hik_Port.Text;
                change = false;
            }
        }

        private void txt_Exlink_IP_TextChanged(object sender, TextChangedEventArgs e)
        {
            change = true;
        }

        private void txt_Exlink_IP_LostFocus(object sender, RoutedEventArgs e)
        {
            if (change == true)
            {
                // The registry names written by this and the next three handlers
                // (SW3_ExtListen_IP, SW3_ExtListen_Port, SW3_ExtSend_IP, SW3_ExtSend_Port) differ
                // from the Class_References member names, so code that reads them back must use
                // these keys.
                Reg_Save.SetValue("SW3_ExtListen_IP", txt_Exlink_IP.Text);
                Class_References.ListenToSW3Exlink_IP = txt_Exlink_IP.Text;
                change = false;
            }
        }

        private void txt_Exlink_Port_TextChanged(object sender, TextChangedEventArgs e)
        {
            change = true;
        }

        private void txt_Exlink_Port_LostFocus(object sender, RoutedEventArgs e)
        {
            if (change == true)
            {
                Reg_Save.SetValue("SW3_ExtListen_Port", txt_Exlink_Port.Text);
                Class_References.ListenToSW3Exlink_Port = txt_Exlink_Port.Text;
                change = false;
            }
        }

        private void txt_SendExlink_IP_TextChanged(object sender, TextChangedEventArgs e)
        {
            change = true;
        }

        private void txt_SendExlink_IP_LostFocus(object sender, RoutedEventArgs e)
        {
            if (change == true)
            {
                Reg_Save.SetValue("SW3_ExtSend_IP", txt_SendExlink_IP.Text);
                Class_References.SendToSW3Exlink_IP = txt_SendExlink_IP.Text;
                change = false;
            }
        }

        private void txt_SendExlink_Port_TextChanged(object sender, TextChangedEventArgs e)
        {
            change = true;
        }

        private void txt_SendExlink_Port_LostFocus(object sender, RoutedEventArgs e)
        {
            if (change == true)
            {
                Reg_Save.SetValue("SW3_ExtSend_Port", txt_SendExlink_Port.Text);
                Class_References.SendToSW3Exlink_Port = txt_SendExlink_Port.Text;
                change = false;
            }
        }

        /// <summary>
        /// Writes the chosen folder straight away instead of going through the change flag, and
        /// only when the dialog returns Ok; cancelling leaves the stored path as it was. With
        /// IsFolderPicker set, FileName holds the selected folder's path.
        /// </summary>
        private void btn_Browse_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();

            dialog.Title = "Select Softwin3 Folder";
            dialog.DefaultDirectory = @"C:\Softwin3";
            dialog.InitialDirectory = @"C:\Softwin3";
            dialog.IsFolderPicker = true;
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {

                txt_InstancePath.Text = dialog.FileName;
                Reg_Save.SetValue("Softwin3Path", txt_InstancePath.Text);
                Class_References.DB_Softwin3Path = txt_InstancePath.Text;

            }
        }

        /// <summary>
        /// The setting is stored as the string true or false rather than a number, as are
        /// AutoSendImage, Use34BitCards and AutoStart; a null IsChecked fails the == true test and
        /// stores false.
        /// </summary>
        private void chk_HideOnStart_Click(object sender, RoutedEventArgs e)
        {
            if (chk_AppHide.IsChecked == true)
            {
                Reg_Save.SetValue("HideStartup", "true");
                Class_References.HideOnStartup = true;
            }
            else
            {
                Reg_Save.SetValue("HideStartup", "false");
                Class_References.HideOnStartup = false;
            }
        }

        /// <summary>
        /// Only the checked state acts, clearing chk_AppHide and storing false; unchecking this box
        /// changes nothing.
        /// </summary>
        private void chk_ShowOnStart_Click(object sender, RoutedEventArgs e)
        {
            if (chk_AppShow.IsChecked == true)
            {
                chk_AppHide.IsChecked = false;
                Reg_Save.SetValue("HideStartup", "false");
                Class_References.HideOnStartup = false;
            }
        }
        
        private void chk_AutoSend_Click(object sender, RoutedEventArgs e)
        {
            if (chk_AutoSend.IsChecked == true)
            {
                Reg_Save.SetValue("AutoSendImage", "true");
                Class_References.AutoSendImage = true;
            }
            else
            {
                Reg_Save.SetValue("AutoSendImage", "false");
                Class_References.AutoSendImage = false;
            }
        }

        /// <summary>
        /// Same pairing as the database boxes: unchecking 26-bit checks 34-bit and stores true, so
        /// exactly one of the two is checked after a click on either.
        /// </summary>
        private void chk_Use26Bit_Click(object sender, RoutedEventArgs e)
        {
            if (chk_26Bit.IsChecked == true)
            {
                chk_34Bit.IsChecked = false;
                Reg_Save.SetValue("Use34BitCards", "false");
                Class_References.Use34BitCards = false;
            }
            else
            {
                chk_34Bit.IsChecked = true;
                Reg_Save.SetValue("Use34BitCards", "true");
                Class_References.Use34BitCards = true;
            }
        }

        /// <summary>
        /// Mirror of chk_Use26Bit_Click; Use34BitCards is the only stored value, and 26-bit is its
        /// negation.
        /// </summary>
        private void chk_Use34Bit_Click(object sender, RoutedEventArgs e)
        {
            if (chk_34Bit.IsChecked == true)
            {
                chk_26Bit.IsChecked = false;
                Reg_Save.SetValue("Use34BitCards", "true");
                Class_References.Use34BitCards = true;
            }
            else
            {
                chk_26Bit.IsChecked = true;
                Reg_Save.SetValue("Use34BitCards", "false");
                Class_References.Use34BitCards = false;
            }
        }
        /// <summary>
        /// Saves under the registry value Device and in Class_References.DevicePW, gated by the
        /// shared change flag like the other text boxes.
        /// </summary>
        private void txt_hikPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            if (change == true)
            {
                Reg_Save.SetValue("Device", txt_hikPassword.Text);
                Class_References.DevicePW = txt_hikPassword.Text;
                change = false;
            }
        }

        private void txt_hikPassword_TextChanged(object sender, TextChangedEventArgs e)
        {
            change = true;
        }

        private void chk_AutoStart_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is compared with false, so a null state fails the test, falls to the else
            // branch and turns auto start on, unlike the handlers that test == true.
            if (chk_AutoStart.IsChecked == false)
            {
                Class_References.AutoStart = false;
                Reg_Save.SetValue("AutoStart", "false");
            }
            else
            {
                Class_References.AutoStart = true;
                Reg_Save.SetValue("AutoStart", "true");
            }
        }
    }
}
