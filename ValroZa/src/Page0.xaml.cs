/*
 * The first installer page lets the user choose between an Access file and a SQL Server database.
 * It stores that choice and the connection details under one current-user registry key, then
 * either runs the install steps or moves on. The constructor sets Class_References.DB_Type from
 * the registry, Page_Loaded shows the matching controls and writes the values back, and the two
 * checkbox handlers keep SQL and Access mutually exclusive. The page navigates only by raising its
 * static events, for whatever code subscribes to them.
 */
using Microsoft.Win32;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace ValroZa
{
    public partial class Page0 : Page
    {
        private bool Ref30_Exists = false;
        private bool Make_Exists = false;

        /// <summary>
        /// The call sites raise these events without a null check, so each event needs a subscriber
        /// before btn_Ok_Click or btn_Ok_Close raises it.
        /// </summary>
        public static event EventHandler Evn_Trigger_Page1;

        public static event EventHandler Evn_Trigger_Close;

        public static event EventHandler Evn_Create_Shortcut;

        public static event EventHandler Evn_Trigger_Page3;

        string txtToDisplay;

        /// <summary>
        /// This help text replaces txt_DisplayInfo whenever the database type changes.
        /// </summary>
        string DisplayAccess = "Install must be done only on computer where the Solnovan Server program run. \r\nSelect next to continue";
        string DisplaySQL = "Enter SQL Server Name, Login Name and Password to install HIKvision protocols.";

        /// <summary>
        /// Field initializers run in order, so CreateSubKey creates the key before OpenSubKey reads
        /// it. In the reverse order, Reg_Get would be null on a first run and every GetValue call
        /// would throw. Reg_Get is read-only, so all writes go through Reg_Save.
        /// </summary>
        RegistryKey Reg_Save = Registry.CurrentUser.CreateSubKey(@"Software\SC_Modules\SC_HIKFacial");
        RegistryKey Reg_Get = Registry.CurrentUser.OpenSubKey(@"Software\SC_Modules\SC_HIKFacial");

        public Page0()
        {
            InitializeComponent();

            // A missing DBType value marks the first run. Defaults are written so that later reads
            // find them, and DB_Type starts as Access.
            if (Reg_Get.GetValue("DBType") == null) //First time Run
            {
                Reg_Save.SetValue("DBType", "Access"); //Default Value
                Reg_Save.SetValue("InstancePath", @"C:\Softwin3");
                Class_References.DB_Type = "Access";
            }
            else
            {
                // Any stored value other than SQL is treated as Access everywhere DB_Type is
                // compared.
                Class_References.DB_Type = Convert.ToString(Reg_Get.GetValue("DBType"));

            }

        }

        /// <summary>
        /// Shows the controls for the stored database type and fills txt_TypeInfo from the
        /// registry. It then calls Install_REGinfo so the registry matches what is displayed.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (Class_References.DB_Type == "SQL")
            {
                chk_SQL.IsChecked = true;
                txtToDisplay = DisplaySQL;
                txt_TypeInfo.Visibility = Visibility.Visible;
                txt_SQLLogin.Visibility = Visibility.Visible;
                txt_SQLPassword.Visibility = Visibility.Visible;
                img_ShowPW.Visibility = Visibility.Visible;
                btn_Ok.ToolTip = "Enter SQL instance name for Softwin3 databases, default SQL password will be used";

                // Without a stored InstancePath, the field shows a placeholder label, which is
                // non-empty text.
                if (Reg_Get.GetValue("InstancePath") == null)
                {
                    txt_TypeInfo.Text = "SQL Server Name";
                }
                else
                {
                    txt_TypeInfo.Text = Reg_Get.GetValue("InstancePath").ToString();
                }
            }
            else
            {
                chk_ACCESS.IsChecked = true;
                txtToDisplay = DisplayAccess;
                txt_TypeInfo.Visibility = Visibility.Hidden;
                txt_SQLLogin.Visibility = Visibility.Collapsed;
                txt_SQLPassword.Visibility = Visibility.Collapsed;
                img_ShowPW.Visibility = Visibility.Collapsed;
                btn_Ok.ToolTip = "Install only on computer where Solnovan server program is installed.\nIf running, re-start Softwin3 Client and Server programs after install";

                if (Reg_Get.GetValue("Softwin3Path") == null)
                {
                    txt_TypeInfo.Text = "C:\\Softwin3";
                }
                else
                {
                    txt_TypeInfo.Text = Reg_Get.GetValue("Softwin3Path").ToString();
                }

            }

            txt_DisplayInfo.Text = txtToDisplay;
            Install_REGinfo();
        }

        /// <summary>
        /// Writes the current text box to registry values that depend on DB_Type: SQL fills
        /// SQLInstanceName and InstancePath, and Access fills InstancePath and Softwin3Path. Each
        /// call also rewrites DBType and sets HideConfig to false.
        /// </summary>
        private void Install_REGinfo()
        {
            // Opens its own writable handle instead of Reg_Save; CreateSubKey opens the key if it
            // already exists.
            RegistryKey Reg_Key = Registry.CurrentUser.CreateSubKey(@"Software\SC_Modules\SC_HIKFacial");

            if (Class_References.DB_Type == "SQL")
            {
                Reg_Key.SetValue("SQLInstanceName", txt_TypeInfo.Text);
                Reg_Key.SetValue("InstancePath", txt_TypeInfo.Text);
            }
            else
            {
                Reg_Key.SetValue("InstancePath", txt_TypeInfo.Text);
                Reg_Key.SetValue("Softwin3Path", txt_TypeInfo.Text);
            }

            Reg_Key.SetValue("DBType", Class_References.DB_Type);
            Reg_Key.SetValue("HideConfig", "false");


        }
        /// <summary>
        /// The clicked box decides DB_Type and sets the other box to the opposite state. After any
        /// click exactly one box is checked, and the registry DBType matches it.
        /// </summary>
        private void chk_SQL_Click(object sender, RoutedEventArgs e)
        {
            if (chk_SQL.IsChecked.Value)
            {
                Reg_Save.SetValue("DBType", "SQL");
                Class_References.DB_Type = "SQL";
                chk_ACCESS.IsChecked = false;
                txt_TypeInfo.Visibility = Visibility.Visible;
                txt_SQLLogin.Visibility = Visibility.Visible;
                txt_SQLPassword.Visibility = Visibility.Visible;
                img_ShowPW.Visibility = Visibility.Visible;
                btn_Ok.ToolTip = "Enter SQL Server name, Login and Password for Softwin3 databases, default SQL password will be used";

                if (Reg_Get.GetValue("SQLInstanceName") == null)
                {
                    txt_TypeInfo.Text = "SQL Server Name";
                }
                else
                {
                    txt_TypeInfo.Text = Reg_Get.GetValue("SQLInstanceName").ToString();
                }
                txt_DisplayInfo.Text = DisplaySQL;
            }
            else
            {
                Reg_Save.SetValue("DBType", "Access");
                Class_References.DB_Type = "Access";
                txt_TypeInfo.Visibility = Visibility.Hidden;
                txt_SQLLogin.Visibility = Visibility.Collapsed;
                txt_SQLPassword.Visibility = Visibility.Collapsed;
                img_ShowPW.Visibility = Visibility.Collapsed;

                chk_ACCESS.IsChecked = true;
                // An empty field makes btn_Ok_Click refuse to continue until text is present.
                if (Reg_Get.GetValue("Softwin3Path") == null)
                {
                    txt_TypeInfo.Text = "";
                }
                else
                {
                    txt_TypeInfo.Text = Reg_Get.GetValue("Softwin3Path").ToString();
                }


                txt_DisplayInfo.Text = DisplayAccess;

            }
        }

        /// <summary>
        /// Mirrors chk_SQL_Click with the roles swapped: unchecking Access switches to SQL.
        /// </summary>
        private void chk_ACCESS_Click(object sender, RoutedEventArgs e)
        {
            if (chk_ACCESS.IsChecked.Value)
            {
                Reg_Save.SetValue("DBType", "Access");
                Class_References.DB_Type = "Access";
                chk_SQL.IsChecked = false;
                txt_TypeInfo.Visibility = Visibility.Hidden;
                txt_SQLLogin.Visibility = Visibility.Collapsed;
                txt_SQLPassword.Visibility = Visibility.Collapsed;
                img_ShowPW.Visibility = Visibility.Collapsed;
                btn_Ok.ToolTip = "Install only on computer where Solnovan server program is installed.\nIf running, re-start Softwin3 Client and Server programs after install";

                if (Reg_Get.GetValue("Softwin3Path") == null)
                {
                    txt_TypeInfo.Text = "";
                }
                else
                {
                    txt_TypeInfo.Text = Reg_Get.GetValue("Softwin3Path").ToString();
                }

                txt_DisplayInfo.Text = DisplayAccess;
            }
            else
            {
                Reg_Save.SetValue("DBType", "SQL");
                Class_References.DB_Type = "SQL";
                txt_TypeInfo.Visibility = Visibility.Visible;
                txt_SQLLogin.Visibility = Visibility.Visible;
                txt_SQLPassword.Visibility = Visibility.Visible;
                img_ShowPW.Visibility = Visibility.Visible;
                chk_SQL.IsChecked = true;

                if (Reg_Get.GetValue("InstancePath") == null)
                {
                    txt_TypeInfo.Text = "";
                }
                else
                {
                    txt_TypeInfo.Text = Reg_Get.GetValue("InstancePath").ToString();
                }

                txt_DisplayInfo.Text = DisplaySQL;
            }
        }

        

        /// <summary>
        /// Saves the chosen settings, then picks the next step from Install_Config. An empty
        /// txt_TypeInfo stops here with an error, and nothing is saved.
        /// </summary>
        private void btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txt_TypeInfo.Text))
            {
                MessageBox.Show("Complete required information to continue", "Install Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            else
            {
                if (Class_References.DB_Type == "SQL")
                {
                    // SQL details go both to the registry for later runs and to Class_References,
                    // which the database classes read when they build connection strings.
                    Reg_Save.SetValue("InstancePath", txt_TypeInfo.Text);
                    Reg_Save.SetValue("SQL_Login", txt_SQLLogin.Text);
                    // Kept encrypted for this Windows user only (DPAPI)
                    Reg_Save.SetValue("SQL_PW", Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(txt_SQLPassword.Password), null, DataProtectionScope.CurrentUser)));

                   
                    Class_References.SQL_Login = txt_SQLLogin.Text;
                    Class_References.SQL_PW = txt_SQLPassword.Password;
                    Class_References.DB_SQLInstanceName = txt_TypeInfo.Text;
                    Class_References.DB_Info_String = txt_TypeInfo.Text;
                    Class_References.DB_Type = "SQL";

                    Reg_Save.SetValue("DBType", "SQL");

                }
                else
                {
                    Reg_Save.SetValue("InstancePath", txt_TypeInfo.Text);
                    Class_References.DB_Type = "Access";
                    Reg_Save.SetValue("DBType", "Access");
                }

                // A missing Install_Config value means setup has not finished, so it is created as
                // Install. Any other stored value skips the install steps and goes to page 1.
                if (Reg_Get.GetValue("Install_Config") == null) //First time Run or Install not done
                {
                    Reg_Save.SetValue("Install_Config", "Install");
                    Class_References.Install_Config = "Install";
                }
                else
                {
                    Class_References.Install_Config = Convert.ToString(Reg_Get.GetValue("Install_Config"));

                }

                if (Class_References.Install_Config == "Install")
                {
                    // The install calls run on the UI thread, so the wait cursor is set around
                    // them. If one throws, the cursor is not restored and no event is raised.
                    this.Cursor = Cursors.Wait;
                    if (Class_References.DB_Type == "SQL")
                    {
                        // The SQL and Access sequences differ. Access also calls
                        // Create_TBL_SerialNo and Insert_Start_Program, and it creates its tables
                        // before the config table rather than after.
                        Class_DataUpdate.Load_SW3_Report_SQL();
                        Class_DataUpdate.Load_SW3_Database_All(); //Load Sw3 Kesytoke Templet
                        Class_DataUpdate.Insert_Templet_SQL();
                        Class_DataUpdate.Create_table_Config(); //Create Install Location
                        Class_DataUpdate.Create_TBL_SQL(); //Create HIKFACIAL config tables
                        // Install_Config is written as Install again here, so within this page the
                        // stored value stays Install after a completed run.
                        Reg_Save.SetValue("Install_Config", "Install");
                    }
                    else
                    {
                        Class_DataUpdate.Load_SW3_Report_Access();
                        Class_DataUpdate.Load_SW3_Database_All(); ////Load Sw3 Keystoke Templet
                        Class_DataUpdate.Insert_Templet_ACCESS();
                        Class_DataUpdate.Create_TBL_Access();
                        Class_DataUpdate.Create_table_Config(); //Create Install Location
                        Class_DataUpdate.Create_TBL_SerialNo();
                        Class_DataUpdate.Insert_Start_Program();
                        Reg_Save.SetValue("Install_Config", "Install");

                    }
                    this.Cursor = Cursors.Arrow;
                    // Shortcut creation is raised before the page change, and both handlers run
                    // synchronously in that order.
                    Evn_Create_Shortcut(this, null);
                    Evn_Trigger_Page3(this, null); //Close page after Save Key and go to Page3
                }
                else
                {
                    Evn_Trigger_Page1(this, null); //Close page after Save Key and go to Page1
                }
            }
        }


        private void btn_No_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Keeps DB_Info_String in step with the text box for both database types, since
        /// btn_Ok_Click sets it only on the SQL path.
        /// </summary>
        private void txt_TypeInfo_LostFocus(object sender, RoutedEventArgs e)
        {
            Class_References.DB_Info_String = txt_TypeInfo.Text;
        }

        /// <summary>
        /// Closing the page is left to the subscriber of Evn_Trigger_Close.
        /// </summary>
        private void btn_Ok_Close(object sender, RoutedEventArgs e)
        {
            Evn_Trigger_Close(this, null);
        }

        private void txt_SQLLogin_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txt_SQLPassword_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void ShowPW_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// While the right button is held, the password shows as plain text in txt_ShowPW in place
        /// of the collapsed password box.
        /// </summary>
        private void ShowPW_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            txt_ShowPW.Text = txt_SQLPassword.Password;
            txt_SQLPassword.Visibility = Visibility.Collapsed;
            txt_ShowPW.Visibility = Visibility.Visible;
            img_ShowPW.Source = new BitmapImage(new Uri("pack://application:,,,/ValroZa;component/Resources/EyeShow.png"));
        }

        private void ShowPW_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Copying the text back on release keeps any edit made in the visible box, and the eye
            // icon is reloaded from the application's resources.
            txt_SQLPassword.Password = txt_ShowPW.Text;
            txt_ShowPW.Visibility = Visibility.Collapsed;
            txt_SQLPassword.Visibility = Visibility.Visible;
            img_ShowPW.Source = new BitmapImage(new Uri("pack://application:,,,/ValroZa;component/Resources/EyeHide.png"));
        }
    }
}
