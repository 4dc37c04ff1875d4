/*
 * Edits the device linked to one reader, exchanging values with Window_AddFaceReader through
 * Class_References and three static events. It prefills name, IP and type from the shared values.
 * Save writes the fields back before raising Event_TrigNewSave, so the handler reads the new
 * values, while Cancel and Remove blank New_IP and New_BioName first. Each button closes the
 * window after its event returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ObdaVel
{
  public partial class Window_AddFaceInfo : Window
  {
    public static event EventHandler Event_TrigNewSave;
    public static event EventHandler Event_TrigNewCancel;
    public static event EventHandler Event_TrigNewRemove;

    public Window_AddFaceInfo()
    {
      InitializeComponent();
      // Item order fixes the index carried by New_BioType, which Window_AddFaceReader maps back to
      // a TYPE code.
      cmb_BioType.Items.Add("Other");
      cmb_BioType.Items.Add("HIKvision");
      cmb_BioType.Items.Add("HIDface");

      if (Class_References.NewReaderType == "HIKvision")
      {
        cmb_BioType.SelectedIndex = 1;
      }
      else if (Class_References.NewReaderType == "HIDface")
      {
        cmb_BioType.SelectedIndex = 2;
      }
      else
      {
        // Any other type, including an empty one for a reader with no device yet, selects index 0.
        cmb_BioType.SelectedIndex = 0;
      }

      txt_BioName.Text = Class_References.NewReaderName;
      txt_IP.Text = Class_References.New_IP;
    } // End main

    // Button - SAVE
    private void btn_Save_Click(object sender, RoutedEventArgs e)
    {
      Class_References.New_IP = txt_IP.Text;
      Class_References.New_BioName = txt_BioName.Text;
      Class_References.New_BioType = cmb_BioType.SelectedIndex;
      Event_TrigNewSave();
      Close();
    }

    // Button - CANCEL
    private void btn_Cancel_Click(object sender, RoutedEventArgs e)
    {
      Class_References.New_IP = "";
      Class_References.New_BioName = "";
      Event_TrigNewCancel();
      Close();
    }

    // Button - REMOVE
    private void btn_Remove_Click(object sender, RoutedEventArgs e)
    {
      Class_References.New_IP = "";
      Class_References.New_BioName = "";
      Event_TrigNewRemove();
      Close();
    }

    // ComboBox
    private void cmb_BioType_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }

  } // End Class
} // End namespace
