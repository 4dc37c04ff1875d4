using System;
using System.IO;
using System.Windows;

namespace FendaRio
{
    /// <summary>
    /// Interaction logic for Window_Help.xaml
    /// </summary>
    public partial class Window_Help : Window
    {
        public Window_Help()
        {
            InitializeComponent();
            string userDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // The folder of the program is tried first, and the fixed folder under
            // c:\seltalor3\help only when the file is not found there.
            if (File.Exists(userDirectory + "MisaVel.help.pdf"))
            {
                // The browser is first pointed at a blank page, and only then at the PDF path.
                pdfWebViewer.Navigate(new Uri("about:blank"));
                pdfWebViewer.Navigate(userDirectory + "MisaVel.help.pdf");
            }
            else if (File.Exists(@"c:\seltalor3\help\MisaVel.help.pdf"))
            {
                pdfWebViewer.Navigate(new Uri("about:blank"));
                pdfWebViewer.Navigate(@"c:\seltalor3\help\MisaVel.help.pdf");
            }
            else
            {
                MessageBox.Show("Can not find MisaVel.help.pdf\nMake sure the help file exists.","Help File Error",MessageBoxButton.OK,MessageBoxImage.Error);
            }                     
        }
    }
}
