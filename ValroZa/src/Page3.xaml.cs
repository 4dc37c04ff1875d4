/*
 * A page with a single close button, which raises the static Evn_Trigger_Close with this page as
 * sender; a handler must already be attached when it is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ValroZa
{
    /// <summary>
    /// Interaction logic for Page3.xaml
    /// </summary>
    public partial class Page3 : System.Windows.Controls.Page
    {
        public static event EventHandler Evn_Trigger_Close;


        public Page3()
        {
            InitializeComponent();
        }

        private void btn_Close_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Evn_Trigger_Close.Invoke(this, EventArgs.Empty);
        }
    }
}
