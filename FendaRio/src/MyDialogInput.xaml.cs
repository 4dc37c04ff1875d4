/*
 * Edits one trigger value kept in the per-user registry under the name held in
 * Class_References.SW3IPNo_Trigger. Loading fills the text box, creating an empty value if none
 * exists. Saving writes the box back to the registry, copies it to
 * Class_References.SaveTrig_in_mnuHeader, raises the static Evn_SaveTriggerValue event and closes.
 */
using Microsoft.Win32;
using System;
using System.Windows;

namespace FendaRio
{
    /// <summary>
    /// Interaction logic for MyDialogInput.xaml
    /// </summary>
    public partial class MyDialogInput : Window
    {
        public static event EventHandler Evn_SaveTriggerValue;

        RegistryKey Reg_Save = Registry.CurrentUser.CreateSubKey("Software\\SC_Modules\\SC_HIKFacial");
        RegistryKey Reg_Get = Registry.CurrentUser.OpenSubKey("Software\\SC_Modules\\SC_HIKFacial");       

        public MyDialogInput()
        {
            InitializeComponent();
            LoadRegistry();
        }


        private void LoadRegistry()
        {
            if (Reg_Get.GetValue(Class_References.SW3IPNo_Trigger) == null)
            {
                Reg_Save.SetValue(Class_References.SW3IPNo_Trigger, "");
                txt_trigger.Text = "";
            }
            else
            {
                txt_trigger.Text = Reg_Get.GetValue(Class_References.SW3IPNo_Trigger).ToString();
            }
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            // Closing without saving leaves the registry value as it was.
            this.Close();
        }

        private void btn_Save_Click(object sender, RoutedEventArgs e)
        {
            Reg_Save.SetValue(Class_References.SW3IPNo_Trigger, txt_trigger.Text);
            // The copy is set before the event is raised so handlers see the new text.
            Class_References.SaveTrig_in_mnuHeader = txt_trigger.Text;
            Evn_SaveTriggerValue();
            this.Close();
        }
    }
}
