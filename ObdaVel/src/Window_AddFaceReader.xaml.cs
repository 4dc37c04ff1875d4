/*
 * Lists each reader from READER_STATUS in an Access database, joined in memory to the FP_READER
 * device row whose READER column names it, and lets the user link, edit or unlink that device.
 * Selecting an unflagged row flags it, records its index in Class_References and opens
 * Window_AddFaceInfo. That window's static Save, Cancel and Remove events come back to
 * LVapps_SaveList, LVapps_CancelList and LVapps_RemoveList, which act on the recorded index.
 * Save_Bio and Remove_Bio each open their own connection, reload FP_READER and write through it.
 * Every list item wraps one Class_AppOptions in a list.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Data;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;

namespace ObdaVel
{
  public partial class Window_AddFaceReader : Window
  {
    /// <summary>
    /// Filled from the row's Reference before Remove_Bio, which finds the FP_READER row whose READER
    /// it is.
    /// </summary>
    private int RemoveRef = 0; //placeholder to record id of bio removed

    /// <summary>
    /// Load_AccessDB and Load_AccessBio replace the connection, adapter and builder objects held
    /// here; the two DataTables are filled in place and are what Load_Reader_Names reads.
    /// </summary>
    private OleDbConnection OLEConnection_AccessDB = new OleDbConnection();
    private DataTable TBL_AccessDB = new DataTable();
    private OleDbDataAdapter Adapter_AccessDB = new OleDbDataAdapter();
    private OleDbCommandBuilder Builder_AccessDB = new OleDbCommandBuilder();
    private OleDbConnection OLEConnection_AccessBio = new OleDbConnection();
    private DataTable TBL_AccessBio = new DataTable();
    private OleDbDataAdapter Adapter_AccessBio = new OleDbDataAdapter();
    private OleDbCommandBuilder Builder_AccessBio = new OleDbCommandBuilder();

    public Window_AddFaceReader()
    {
      // These are static events, so each instance of this window removes its handlers when it closes.
      Window_AddFaceInfo.Event_TrigNewSave += new EventHandler(LVapps_SaveList);
      Window_AddFaceInfo.Event_TrigNewCancel += new EventHandler(LVapps_CancelList);
      Window_AddFaceInfo.Event_TrigNewRemove += new EventHandler(LVapps_RemoveList);
      Closed += delegate
      {
        Window_AddFaceInfo.Event_TrigNewSave -= LVapps_SaveList;
        Window_AddFaceInfo.Event_TrigNewCancel -= LVapps_CancelList;
        Window_AddFaceInfo.Event_TrigNewRemove -= LVapps_RemoveList;
      };

      InitializeComponent();

      // Both tables must be filled before Load_Reader_Names, which matches them in memory without
      // querying the database.
      Load_AccessDB();
      Load_AccessBio();
      Load_Reader_Names();

      lbl_Add_Description.Content = "Select a reader from the list of Softwin3 readers below\nto link a new Hikvision device to the selected reader.\nIP Address and Biometric reader name will be requested.";
      LVapps.SelectedIndex = -1;
    } // End main

    // Load access.mdb
    private void Load_AccessDB()
    {
      string AccessPath = "c:\\softwin3\\database\\Access.mdb";
      OLEConnection_AccessDB = new OleDbConnection(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + AccessPath + ";Persist Security Info=False");
      // The connection stays open only for the Fill and is closed right after, leaving the rows in
      // TBL_AccessDB.
      OLEConnection_AccessDB.Open();

      TBL_AccessDB.Clear();
      // DISTINCT drops repeated (REFERENCE, NAME) pairs, so a reader listed under two names still
      // yields two rows; references of 0 or below are left out.
      Adapter_AccessDB = new OleDbDataAdapter("SELECT DISTINCT REFERENCE, NAME FROM READER_STATUS WHERE REFERENCE > 0",OLEConnection_AccessDB);
      Builder_AccessDB = new OleDbCommandBuilder(Adapter_AccessDB);
      Adapter_AccessDB.Fill(TBL_AccessDB);
      OLEConnection_AccessDB.Close();
    } // ED Load_AccessDB

    // Load access.mdb
    private void Load_AccessBio()
    {
      string AccessPath = "c:\\softwin3\\database\\Access.mdb";
      OLEConnection_AccessBio = new OleDbConnection(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + AccessPath + ";Persist Security Info=False");
      OLEConnection_AccessBio.Open();

      TBL_AccessBio.Clear();
      // READER is the link back to READER_STATUS.REFERENCE that Load_Reader_Names filters on.
      Adapter_AccessBio = new OleDbDataAdapter("SELECT DISTINCT REFERENCE, NAME, IP_ADDR, TYPE, READER FROM FP_READER WHERE REFERENCE > 0", OLEConnection_AccessBio);
      Builder_AccessBio = new OleDbCommandBuilder(Adapter_AccessBio);
      Adapter_AccessBio.Fill(TBL_AccessBio);
      OLEConnection_AccessBio.Close();
    } // ED Load_AccessBio

    // Create a list of readers
    public void Load_Reader_Names()
    {
      foreach (DataRow loop in TBL_AccessDB.Rows)
      {
        // A new one-element list per reader is why every handler reads rows[0].
        List<Class_AppOptions> options = new List<Class_AppOptions>();

        // Columns are read by position in the SELECT's order: 0 is REFERENCE, 1 is NAME.
        string reader_name = loop[1].ToString();
        string reader_reference = loop[0].ToString();

        int datasource_DbNum = 0;
        string datasource_BioType = "";
        string datasource_ip = "";
        string datasource_bioname = "";

        // Example: reader REFERENCE 4 picks FP_READER rows with READER = 4; when several match,
        // only the first supplies IP, name and type.
        DataRow[] resultsBio = TBL_AccessBio.Select("READER = " + loop[0].ToString());
        if (resultsBio.Length != 0)
        {
          DataRow rw = resultsBio[0];
          datasource_ip = rw["IP_ADDR"].ToString();
          datasource_bioname = rw["NAME"].ToString();

          // TYPE 30 and 31 become the labels at combo indexes 1 and 2 of Window_AddFaceInfo; any
          // other code, including the 3 that Remove_Bio writes, shows as Other.
          if (rw["TYPE"].ToString() == "30")
          {
            datasource_BioType = "HIKvision";
          }
          else if (rw["TYPE"].ToString() == "31")
          {
            datasource_BioType = "HIDface";
          }
          else
          {
            datasource_BioType = "Other";
          }
        }
        // A reader with no device row keeps empty IP, name and type, and the selection handler
        // later gives it a default name.
        options.Add(new Class_AppOptions {
          Yes_Bool = false,
          Reference = reader_reference,
          str_name = reader_name,
          IP = datasource_ip,
          bio_name = datasource_bioname,
          bio_type = datasource_BioType
        });

        // Items are added directly, not bound, so handlers that change a row's fields call
        // Items.Refresh to redraw it.
        LVapps.Items.Add(options);
      }

    } // ED Load_Reader_Names

    // Selection of reader change -------------------
    // ----------------------------------------------
    private void LVapps_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      Console.WriteLine("Change to index " + LVapps.SelectedIndex.ToString());
      // Placeholder name. The loop replaces it when the selected row is found, so it survives only
      // when the index is -1 and no row matches.
      Class_References.NewReaderName = "Biometric " + LVapps.SelectedIndex.ToString();

      Console.WriteLine("Selection change " + LVapps.SelectedIndex.ToString());
      int row_ID = LVapps.SelectedIndex;
      var columns_int = LVapps.Items.Count;

      // Saved because the info window's events arrive after this handler returns, and by then the
      // selection may have been cleared.
      Class_References.New_selectedListIndex = LVapps.SelectedIndex;
      Class_References.New_columnsCount = LVapps.Items.Count;

      for (int r = 0; r < columns_int; r++)
      {
        var item = LVapps.Items[r];
        List<Class_AppOptions> rows = item as List<Class_AppOptions>;

        // Choose new record **
        if (r == row_ID)
        {
          // An unflagged row opens the editor. A flagged one, opened before and not yet saved,
          // cancelled or removed, asks to clear it instead.
          if (rows[0].Yes_Bool == false)
          {
            // Example: reader Door 1 with no device gets the default name Bio - Door 1; a reader
            // with a device keeps its stored name.
            if (string.IsNullOrEmpty(rows[0].bio_name.ToString()))
            {
              Class_References.NewReaderName = "Bio - " + rows[0].str_name.ToString();
            }
            else
            {
              Class_References.NewReaderName = rows[0].bio_name.ToString();
            }

            Class_References.NewReaderType = rows[0].bio_type.ToString();
            Class_References.New_IP = rows[0].IP.ToString();
            // Show is modeless, so this handler returns at once; the outcome comes back through
            // the static events wired in the constructor.
            Window_AddFaceInfo AddFaceInfo = new Window_AddFaceInfo() { Owner = this };
            AddFaceInfo.Show();

            // Set after the window opens; the save and remove paths write to the database only
            // while it is true.
            rows[0].Yes_Bool = true;
          }
          // Remove existing row **
          else
          {
                MessageBoxResult result = MessageBox.Show("Are you sure you want to remove the configuration?", "Remove", MessageBoxButton.YesNo, MessageBoxImage.Question);
            // Yes only clears the row in memory; the database is not touched on this path.
            if (result == MessageBoxResult.Yes)
            {
              rows[0].Yes_Bool = false;
              rows[0].IP = "";
              rows[0].bio_name = "";
            }

            // Unselecting raises SelectionChanged again with index -1, which records -1 as the
            // selected index and matches no row.
            LVapps.UnselectAll();
          }
        }

        LVapps.Items.Refresh();
      }

      LVapps.Items.Refresh();
    } // End
    // ----------------------------------------------

    // Save MODIFIED list -------------------
    // ----------------------------------------------
    private void LVapps_SaveList()
    {
      // Uses the index recorded at selection time, not LVapps.SelectedIndex.
      int row_ID = Class_References.New_selectedListIndex;
      var columns_int = Class_References.New_columnsCount;

      for (int r = 0; r < columns_int; r++)
      {
        var item = LVapps.Items[r];
        List<Class_AppOptions> rows = item as List<Class_AppOptions>;

        // Choose new record **
        if (r == row_ID)
        {
          // Values from the info window are copied only into a flagged row. Save_Bio is still
          // called, but it writes only for a flagged row.
          if (rows[0].Yes_Bool == true)
          {
            rows[0].Yes_Bool = true;
            rows[0].IP = Class_References.New_IP;
            rows[0].bio_name = Class_References.New_BioName;

            // Maps the combo index to a label and TYPE code: 1 gives 30, 2 gives 31, anything else
            // gives 3.
            if (Class_References.New_BioType == 1)
            {
              rows[0].bio_type = "HIKvision";
              Class_References.BioType_Loaded = 30;
            }
            else if (Class_References.New_BioType == 2)
            {
                rows[0].bio_type = "HIDface";
                Class_References.BioType_Loaded = 31;
            }
            else
            {
                rows[0].bio_type = "Other";
                Class_References.BioType_Loaded = 3;
            }
          }

          // Must run before the flag is cleared on the next line, since Save_Bio checks it.
          Save_Bio();
          // Clearing the flag lets the next selection of this row open the editor again.
          rows[0].Yes_Bool = false;
        }

        LVapps.Items.Refresh();
      }
    } // End
    // ----------------------------------------------

    // Remove EXISTING list -------------------
    // ----------------------------------------------
    private void LVapps_RemoveList()
    {
      int row_ID = Class_References.New_selectedListIndex;
      var columns_int = Class_References.New_columnsCount;

      var item = LVapps.Items[row_ID];
      List<Class_AppOptions> rows = item as List<Class_AppOptions>;

      // By now Window_AddFaceInfo has blanked New_IP and New_BioName, so copying them empties the
      // row's IP and name.
      if (rows[0].Yes_Bool == true)
      {
        RemoveRef = Convert.ToInt32(rows[0].Reference); // ** placeholder for biometric id being removed. e.g. 1
        rows[0].Yes_Bool = true;
        rows[0].IP = Class_References.New_IP;
        rows[0].bio_name = Class_References.New_BioName;
        rows[0].bio_type = "Other";
      }

      // Remove_Bio reads RemoveRef and the flag, so it must run before the flag is cleared.
      Remove_Bio();
      rows[0].Yes_Bool = false;
      LVapps.Items.Refresh();
    } // End

    // Cancel EDITED list -------------------
    // ----------------------------------------------
    private void LVapps_CancelList()
    {
      int row_ID = Class_References.New_selectedListIndex;
      var columns_int = Class_References.New_columnsCount;

      for (int r = 0; r < columns_int; r++)
      {
        var item = LVapps.Items[r];
        List<Class_AppOptions> rows = item as List<Class_AppOptions>;

        // Choose new record **
        if (r == row_ID)
        {
          if (rows[0].Yes_Bool == true)
          {
            // Clearing the flag leaves the database untouched.
            rows[0].Yes_Bool = false;
          }
        }

        LVapps.Items.Refresh();
      }

      // SelectionChanged fires only when the selection changes, so unselecting lets the same row
      // be picked again.
      LVapps.UnselectAll();
      LVapps.Items.Refresh();
    } // End
    // ----------------------------------------------

    // Button Cancel
    private void btn_Cancel_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }
    // ----------------------------------------------

    // Button Save
    private void btn_Save_Click(object sender, RoutedEventArgs e)
    {
      // Get data...
      DataTable TBL_AccessBIO = new DataTable();
      var AccessPath = "c:\\softwin3\\database\\Access.mdb";

      OleDbConnection AccessConnect = new OleDbConnection(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + AccessPath + ";Persist Security Info=False");
      // One connection serves both the reload and every UPDATE in the loop below, and is closed
      // only after the loop.
      AccessConnect.Open();
      OleDbDataAdapter AccessAdapt = new OleDbDataAdapter("SELECT DISTINCT REFERENCE, NAME, IP_ADDR, TYPE, READER FROM FP_READER WHERE REFERENCE > 0", AccessConnect);
      OleDbCommandBuilder AccessBuilder = new OleDbCommandBuilder(AccessAdapt);
      AccessAdapt.Fill(TBL_AccessBIO);

      // Writes every flagged row and sets TYPE to 30 for each. Readers with no FP_READER row are
      // skipped, since only UPDATE is issued here.
      foreach (var item in LVapps.Items)
      {
        List<Class_AppOptions> rows = item as List<Class_AppOptions>;

        // Update new readers **
        if (rows[0].Yes_Bool == true)
        {
          Console.WriteLine(rows[0].Reference.ToString() + " - " + rows[0].str_name.ToString());

          DataRow[] resultsAccessDB = TBL_AccessBIO.Select("READER = " + rows[0].Reference);
          if (resultsAccessDB.Length != 0)
          {
            string saveSql = "UPDATE FP_READER SET [NAME] = ?"
              + ",[IP_ADDR] = ?"
              + ",[TYPE] = 30"
              + " WHERE [READER] = ?";

            using (var cmd = new OleDbCommand(saveSql, AccessConnect))
            {
              // OLE DB binds ? markers by position, so parameters must be added in the order they
              // appear in the SQL; the names are labels only.
              cmd.Parameters.AddWithValue("@NAME", rows[0].bio_name.ToString());
              cmd.Parameters.AddWithValue("@IP_ADDR", rows[0].IP.ToString());
              cmd.Parameters.AddWithValue("@READER", Convert.ToInt32(rows[0].Reference));
              cmd.ExecuteNonQuery();
            }
          }

        }




      } // End loop

      AccessConnect.Close();
      Close();
    } // ED Button
    // ----------------------------------------------

    // Save
    private void Save_Bio()
    {
      // Get data...
      // ---------------------------------------------
      DataTable TBL_AccessBIO = new DataTable();
      var AccessPath = "c:\\softwin3\\database\\Access.mdb";

      OleDbConnection AccessConnect = new OleDbConnection(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + AccessPath + ";Persist Security Info=False");
      AccessConnect.Open();
      OleDbDataAdapter AccessAdapt = new OleDbDataAdapter("SELECT DISTINCT REFERENCE, NAME, IP_ADDR, TYPE, READER FROM FP_READER WHERE REFERENCE > 0", AccessConnect);
      OleDbCommandBuilder AccessBuilder = new OleDbCommandBuilder(AccessAdapt);
      AccessAdapt.Fill(TBL_AccessBIO);
      // The row is picked by the index recorded at selection time.
      var item = LVapps.Items[Class_References.New_selectedListIndex];

      List<Class_AppOptions> rows = item as List<Class_AppOptions>;

      // Checked row
      // ------------------------------------------
      if (rows[0].Yes_Bool == true)
      {
        Console.WriteLine(rows[0].Reference.ToString() + " - " + rows[0].str_name.ToString());

        DataRow[] resultsAccessDB = TBL_AccessBIO.Select("READER = " + rows[0].Reference);
        // An existing device row for this reader is updated in place; otherwise a new row is
        // inserted.
        if (resultsAccessDB.Length != 0)
        {
          // TYPE is concatenated from BioType_Loaded, which LVapps_SaveList sets just before
          // calling this method.
          string saveSql = "UPDATE FP_READER SET [NAME] = ?"
            + ",[IP_ADDR] = ?"
            + ",[TYPE] = " + Class_References.BioType_Loaded.ToString()
            + " WHERE [READER] = ?";

          using (var cmd = new OleDbCommand(saveSql, AccessConnect))
          {
            cmd.Parameters.AddWithValue("@NAME", rows[0].bio_name.ToString());
            cmd.Parameters.AddWithValue("@IP_ADDR", rows[0].IP.ToString());
            cmd.Parameters.AddWithValue("@READER", Convert.ToInt32(rows[0].Reference));
            cmd.ExecuteNonQuery();
          }

        }
        else
        {
          // An empty table counts as 0. Example: the largest REFERENCE is 7, so the new row gets 8.
          var maxRef = TBL_AccessBIO.AsEnumerable().Select(row => row.Field<int>("REFERENCE")).DefaultIfEmpty(0).Max();

          int newMax = maxRef + 1;

          // The insert writes TYPE 30 and links the row through READER; BioType_Loaded is used
          // only by the update branch above.
          string saveSql = "INSERT INTO FP_READER ([REFERENCE], [NAME], [IP_ADDR], [READER], [TYPE]) " +
            "VALUES(?, ?, ?, ?, 30)";

          using (var cmd = new OleDbCommand(saveSql, AccessConnect))
          {
            // Added in column-list order: REFERENCE, NAME, IP_ADDR, READER.
            cmd.Parameters.AddWithValue("@REFERENCE", newMax);
            cmd.Parameters.AddWithValue("@NAME", rows[0].bio_name.ToString());
            cmd.Parameters.AddWithValue("@IP_ADDR", rows[0].IP.ToString());
            cmd.Parameters.AddWithValue("@READER", Convert.ToInt32(rows[0].Reference));
            cmd.ExecuteNonQuery();
          }

        } // End no data


      } // End checked row

      AccessConnect.Close();
    } // ED method
    // ----------------------------------------------

    // Remove...
    // ----------------------------------------------
    private void Remove_Bio()
    {
      // Get data...
      DataTable TBL_AccessBIO = new DataTable();
      var AccessPath = "c:\\softwin3\\database\\Access.mdb";

      OleDbConnection AccessConnect = new OleDbConnection(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + AccessPath + ";Persist Security Info=False");
      AccessConnect.Open();
      // Only the device linked to reader RemoveRef is loaded; its own REFERENCE picks the row to reset.
      OleDbDataAdapter AccessAdapt = new OleDbDataAdapter("SELECT DISTINCT REFERENCE, NAME, IP_ADDR, TYPE, READER FROM FP_READER WHERE READER = " + RemoveRef.ToString(), AccessConnect);
      OleDbCommandBuilder AccessBuilder = new OleDbCommandBuilder(AccessAdapt);
      AccessAdapt.Fill(TBL_AccessBIO);

      Console.WriteLine(Class_References.New_selectedListIndex);
      // Uses the same recorded index as Save_Bio; RemoveRef came from this row's Reference in
      // LVapps_RemoveList.
      var item = LVapps.Items[Class_References.New_selectedListIndex];

      List<Class_AppOptions> rows = item as List<Class_AppOptions>;

      // Checked row
      // ------------------------------------------
      if (rows[0].Yes_Bool == true)
      {
        Console.WriteLine(rows[0].Reference.ToString() + " - " + rows[0].str_name.ToString());

        // Filters again on the row's Reference, which equals RemoveRef, so this matches the rows
        // loaded above.
        DataRow[] resultsAccessDB = TBL_AccessBIO.Select("READER = " + rows[0].Reference);
        if (resultsAccessDB.Length != 0)
        {
          DataRow rw = resultsAccessDB[0];

          // The row is kept but reset. For example, RemoveRef 1 gives NAME Name 1, an empty
          // IP_ADDR and TYPE 3, which the list shows as Other.
          string saveSql = "UPDATE FP_READER SET [NAME] = 'Name " + RemoveRef.ToString()
            + "'" + ",[IP_ADDR] = ''" +
            ",[TYPE] = 3"
            + " WHERE [REFERENCE] = ?";

          using (var cmd = new OleDbCommand(saveSql, AccessConnect))
          {
            cmd.Parameters.AddWithValue("@REFERENCE", rw["REFERENCE"]);
            cmd.ExecuteNonQuery();
          }

        }

      } // End checked row

      AccessConnect.Close();
    } // ED method
      // ----------------------------------------------

  } // End Class
} // End namespace
