/*
 * Lets the user choose a server or a client setup with two check boxes that behave as one choice.
 * Each click handler sets the other box to the opposite state and writes
 * Class_References.Config_Type. The constructor starts on "server". For a server, OK copies a
 * shortcut from the Programs folder to the desktop and raises Evn_Trigger_Page0; for a client, it
 * raises Evn_Trigger_Page3.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace ValroZa
{
    /// <summary>
    /// Interaction logic for Page_ConfigType.xaml
    /// </summary>
    public partial class Page_ConfigType : System.Windows.Controls.Page
    {

        public static event EventHandler Evn_Trigger_Page0;
        public static event EventHandler Evn_Trigger_Close;
        public static event EventHandler Evn_Trigger_Page3;

        public Page_ConfigType()
        {
            InitializeComponent();
            chk_Server.IsChecked = true;
            Class_References.Config_Type = "server";
        }

        /// <summary>
        /// Unticking a box re-ticks the other one, so exactly one box stays ticked and Config_Type
        /// always matches it.
        /// </summary>
        private void chk_Client_Click(object sender, RoutedEventArgs e)
        {
            if (chk_Client.IsChecked.Value)
            {
                chk_Server.IsChecked = false;
                Class_References.Config_Type = "client";
            }
            else
            {
                chk_Server.IsChecked = true;
                Class_References.Config_Type = "server";
            }
        }

        private void chk_Server_Click(object sender, RoutedEventArgs e)
        {
            if (chk_Server.IsChecked.Value)
            {
                chk_Client.IsChecked = false;
                Class_References.Config_Type = "server";
            }
            else
            {
                chk_Client.IsChecked = true;
                Class_References.Config_Type = "client";
            }
        }

        private void btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            if (Class_References.Config_Type == "server")
            {
                try
                {
                    string path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) +
                        @"\ObdaVel.lnk";
                    string pathsource = Environment.GetFolderPath(Environment.SpecialFolder.Programs) +
                        @"\ObdaVel.lnk";
                    // Passing true overwrites an existing desktop shortcut. Any failure, such as a
                    // missing source file, is swallowed by the catch below, so the page still
                    // moves on.
                    File.Copy(pathsource, path, true);
                }
                catch
                {
                    // Do nothing.
                }

                Evn_Trigger_Page0.Invoke(this, EventArgs.Empty);
            }
            else
            {
                // The client path goes on to the client-computer list, which is raised through the
                // Page3 trigger.
                Evn_Trigger_Page3.Invoke(this, EventArgs.Empty);
            }
        }

        private void btn_Ok_Close(object sender, RoutedEventArgs e)
        {
            // Raised with Invoke, so the host must have attached a handler before Close is
            // clicked.
            Evn_Trigger_Close.Invoke(this, EventArgs.Empty);
        }

        private void chk_Server_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void chk_Server_Click_1(object sender, RoutedEventArgs e)
        {

        }
    }
}
