using System.Windows;

namespace FendaRio
{
    /// <summary>
    /// Shows dialog_Message, either with a box for the key of a reader's serial number (stk_Key) or
    /// with an OK (stk_message). The key is only carried to SN_Key; the caller checks it.
    /// </summary>
    public partial class MyDialog : Window
    {
        public static event EventHandler Evn_NewSNadded_Access;
        public static event EventHandler Evn_BioReaders_SQL;

        public MyDialog()
        {
            InitializeComponent();
            txt_dialogMessage.Text = Class_References.dialog_Message;
        }

        private void btn_Key_Click(object sender, RoutedEventArgs e)
        {
            Class_References.SN_Key = txt_Key.Text;
            DialogResult = true;
        }

        private void btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
