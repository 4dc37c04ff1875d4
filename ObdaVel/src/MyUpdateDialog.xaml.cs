/*
 * Shows whether an update is available and lets the user accept it or toggle automatic checking.
 * Yes raises the static Evn_TriggerUpdate event and then closes, so a handler must be attached
 * before that click. The checkbox writes its choice at once to a per-user registry key, which each
 * dialog instance opens when built and closes when the window closes.
 */
using System;
using System.Windows;
using Microsoft.Win32;

namespace ObdaVel
{
  public partial class MyUpdateDialog : Window
  {
    public static event EventHandler Evn_TriggerUpdate;

    /// <summary>
    /// CreateSubKey opens the key for writing, creating it if absent, so SetValue in the checkbox
    /// handler can store the choice.
    /// </summary>
    RegistryKey Reg_Save = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\SC_Modules\CALLAREL_HikFacial");

    public MyUpdateDialog()
    {
      InitializeComponent();
      Closed += delegate { Reg_Save.Close(); };

      // Update available
      if (Class_References.update_OK)
      {
        txt_dialogMessage.Text = "Update for MisaVel is available. Select Yes to upgade to the latest version.";
      }
      else
      {
        txt_dialogMessage.Text = "The latest version is currently installed.";
        // With no update, Yes is hidden and No becomes the sole OK button.
        btn_Yes_Message.Visibility = System.Windows.Visibility.Hidden;
        btn_No_Message.Content = "OK";
      }

      // Check for updates
      if (Class_References.UpdateChk)
      {
        chk_UpdateCheck.IsChecked = true;
        chk_UpdateCheck.Content = "Automatically check for updates";
      }
      else
      {
        chk_UpdateCheck.IsChecked = false;
        chk_UpdateCheck.Content = "Never check for auto updates";
      }
    } // End main

    // CUSTOM FORM - YES/NO ----------------
    // ---------------------------------------------
    // Button Yes
    private void btn_Yes_Message_Click(object sender, RoutedEventArgs e)
    {
      Evn_TriggerUpdate();
      Close();
    }
    // ---------------------------------------------

    // Button No
    private void btn_No_Message_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }
    // ---------------------------------------------

    // CheckBox
    private void chk_AutoUpdate_Click(object sender, RoutedEventArgs e)
    {
      // IsChecked is a nullable bool, so an indeterminate state counts as unchecked.
      if (chk_UpdateCheck.IsChecked == true)
      {
        // Stored as the strings true or false, not as a numeric value.
        Reg_Save.SetValue("UpdateCheck", "true");
        chk_UpdateCheck.Content = "Automatically check for updates";
      }
      else
      {
        Reg_Save.SetValue("UpdateCheck", "false");
        chk_UpdateCheck.Content = "Never check for updates";
      }
    }
    // ---------------------------------------------

  } // End class
} // End namespace
