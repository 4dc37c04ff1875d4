/*
 * Shows a startup window that resolves the typed host name to an IPv4 address and stores it in
 * Class_References.Host_IP. It then asks the main window to start loading through the static
 * Evn_StartLoading event. The window subscribes to MainWindow's static events so the main window
 * can report back: a finished start closes it, a server error or full connections restore the
 * host-entry controls with a message, and already-running shows a notice. Connecting starts from
 * the Connect button or, while Class_References.AutoStart is set, on each activation. Cancel sets
 * Startup_Cancel and raises Evn_CloseProcess.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;

namespace FendaRio
{
    /// <summary>
    /// Interaction logic for StartupScreen.xaml
    /// </summary>
    public partial class startUpScreen : Window
    {
        public static event EventHandler Evn_CloseProcess;
        public static event EventHandler Evn_StartLoading;

        public startUpScreen()
        {
            InitializeComponent();

            MainWindow.Evn_StartDone += new EventHandler(close_startup);
            MainWindow.Evn_AlreadyRunning += new EventHandler(close_Current);
            MainWindow.Evn_ServerError += new EventHandler(ServerError);
            MainWindow.Evn_ConnectionsFull += new EventHandler(ConnectionsFull);
            // Reset so that a new startup begins uncancelled.
            Class_References.Startup_Cancel = false;
            txt_Hostserver.Text = Class_References.Host_Name;

            PBar.IsIndeterminate = true;
        }

        private void Window_Activated(object sender, System.EventArgs e)
        {
            // Activated fires every time the window gains focus, so startup can repeat;
            // ConnectionError clears AutoStart so a failed attempt waits for the user instead.
            if (Class_References.AutoStart)
            {
                startup();
            }
            Topmost = false;            
        }    

        public void close_startup()
        {
            // Dispatcher.Invoke runs the close on the window's UI thread, so it works when the
            // event is raised from another thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.Close();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        public void ConnectionsFull()
        {
            ConnectionError("MisaVel server has no free connections" + "\n" + "Close FendaRio on another computer and try again");
        }

        public void close_Current()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                System.Windows.MessageBox.Show("running");
                lbl_Line2.Content = "SW3 Hikvision Server is already running!";
            }), System.Windows.Threading.DispatcherPriority.Background);
        }        

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Class_References.Startup_Cancel = true;
            Evn_CloseProcess();
        }

        private void btn_Connect_Click(object sender, RoutedEventArgs e)
        {
            startup();
        }        

        private void startup()
        {
            // The host-entry controls are swapped for the connecting panel before resolving the
            // name.
            lbl_Line.Visibility = Visibility.Hidden;
            stk_Host.Visibility = Visibility.Hidden;
            stk_Accept.Visibility = Visibility.Hidden;
            stk_connecting.Visibility = Visibility.Visible;

            Class_References.Host_IP = GetHost(txt_Hostserver.Text);

            // A null result means GetHost already showed the error and restored the controls, so
            // nothing is started.
            if (String.IsNullOrEmpty(Class_References.Host_IP))
                return;

            this.Cursor = Cursors.Wait;
            Evn_StartLoading();
            RegistryKey Reg_Save = Registry.CurrentUser.CreateSubKey("Software\\SC_Modules\\SC_HIKFacial");
            // The host name is stored under the HostName value in the same per-user key that the
            // dialogs use.
            Reg_Save.SetValue("HostName", txt_Hostserver.Text);
        }

        private void ServerError()
        {
            ConnectionError("Error connecting to MisaVel server" + "\n" + "Make sure MisaVel server is running on Host computer");
        }

        private void ConnectionError(string text)
        {
            // Puts the window back into its host-entry state and turns off AutoStart so the next
            // activation does not retry.
            this.Cursor = Cursors.Arrow;
            MessageBox.Show(text, "Connection Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            lbl_Line.Visibility = Visibility.Visible;
            stk_Host.Visibility = Visibility.Visible;
            stk_Accept.Visibility = Visibility.Visible;
            stk_connecting.Visibility = Visibility.Hidden;
            Class_References.AutoStart = false;
        }      

        public string GetHost(string hostname)
        {                  
            string ip = null;        
            this.Cursor = Cursors.Wait;
            try
            {
                IPAddress[] addresslist = Dns.GetHostAddresses(hostname);
                IPAddress ipv4Address = Array.Find(addresslist, a => a.AddressFamily == AddressFamily.InterNetwork);
                if (ipv4Address != null)
                {
                    ip = ipv4Address.ToString();
                    Console.WriteLine(string.Format("IPv4 address for {0}: {1}", hostname, ipv4Address));
                }
                else
                {
                    ip = hostname;
                    Console.WriteLine("No IPv4 address found for " + hostname + ".");
                }
            }
            catch (SocketException)
            {
                Console.WriteLine("Error resolving hostname: " + hostname);
                ConnectionError("Error connecting to host" + "\n" + "Make sure hostname is correct");
            }
            this.Cursor = Cursors.Arrow;
            return ip;
        }        
    }
}
