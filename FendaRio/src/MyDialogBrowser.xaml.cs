/*
 * Lets the user pick a picture file and remembers the folder it came from under a per-user
 * registry key. The constructor reads the last folder from the registry, seeding a default on
 * first run. A successful browse writes the new folder and the image path back to the registry. It
 * also stores the path in Class_References.Picture_NamePath, raises the static Evn_LoadPicture
 * event and closes the window.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
namespace FendaRio
{
    /// <summary>
    /// Interaction logic for MyDialogBrowser.xaml
    /// </summary>
    public partial class MyDialogBrowser : Window
    {
        public static event EventHandler Evn_LoadPicture;

        /// <summary>
        /// Field initializers run in textual order, so CreateSubKey makes sure the subkey exists
        /// before the read-only OpenSubKey below opens the same path.
        /// </summary>
        RegistryKey Reg_Save = Registry.CurrentUser.CreateSubKey("Software\\SC_Modules\\SC_HIKFacial");
        RegistryKey Reg_Get = Registry.CurrentUser.OpenSubKey("Software\\SC_Modules\\SC_HIKFacial");
        String InitialBrowsePath;

        public MyDialogBrowser()
        {
            InitializeComponent();
            txt_Message.Text = "Browse for picture that contains image to capture";
            GetReg();          
        }
        private void GetReg()
        {
            // With no browsePath value yet, the default folder is both written and used, so later
            // opens find a value.
            if (Reg_Get.GetValue("browsePath") == null)
            {
                Reg_Save.SetValue("browsePath", @"c:\softwin3");
                InitialBrowsePath = @"c:\softwin3";
            }
            else
            {
                InitialBrowsePath = Reg_Get.GetValue("browsePath").ToString();
            }
        }
       

        private void btn_Browse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.Filter = "Picture File|*.bmp;*.jpg;*.png";
            
            openFileDialog.InitialDirectory = InitialBrowsePath;

            if (openFileDialog.ShowDialog() == true)
            {
                txt_filepath.Text = openFileDialog.FileName;
                Class_References.Picture_NamePath = openFileDialog.FileName;
                // The chosen file's folder becomes the next starting folder; for example, picking
                // c:\pics\a.png stores c:\pics.
                String s = Path.GetDirectoryName(txt_filepath.Text);

                Reg_Save.SetValue("browsePath", s);

                // The image path is saved and the event raised only for an existing file;
                // otherwise an error is shown and the dialog stays open for another choice.
                if (File.Exists(Class_References.Picture_NamePath))
                {
                    Reg_Save.SetValue("ImagetoLoad", Class_References.Picture_NamePath);
                    // Handlers run after Picture_NamePath is set, so they can read the new path
                    // from Class_References.
                    Evn_LoadPicture();
                    this.Close();
                }
                else
                {
                    MessageBox.Show("Image file error. Select new file", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void btn_Ok_Click(object sender, RoutedEventArgs e)
        {
        }        

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
