/*
 * Static properties here act as shared state that windows read and write to hand values to each
 * other, since each value has one copy that lives for the whole process. Window_AddFaceReader
 * fills NewReaderName, NewReaderType and New_IP before it opens Window_AddFaceInfo. That window
 * prefills from them, and on Save writes New_IP, New_BioName and New_BioType back before raising
 * its event. MyUpdateDialog reads update_OK and UpdateChk in its constructor, so they must be set
 * before it is created.
 */
using System;

namespace ObdaVel
{
  class Class_References
  {
    //Message return from hikvision
    public static string Message_Conn { get; set; }
    public static string Message_Data { get; set; }
    public static string Message_Received { get; set; }
    public static string Message_Activity { get; set; }
    public static string Message_Return { get; set; }

    //Custom app values
    public static bool Close_Program { get; set; }
    public static bool PortIsOpen { get; set; }
    public static string DBType { get; set; }
    public static string InstanceName { get; set; }
    public static int Connections { get; set; }
    public static string SN_Key { get; set; }
    public static string SerialNo { get; set; }
    public static int maxBio { get; set; }
    public static string SiteRef { get; set; }
    public static string NewSiteRef { get; set; }
    public static string BioTempToletUpdate { get; set; }
    public static string GetUserXrefData { get; set; }

    public static int m_UserID = -1;

    /// <summary>
    /// Evaluated once, when the class is first initialized, from the current app domain's base
    /// directory.
    /// </summary>
    public static string ApplicationDir = AppDomain.CurrentDomain.BaseDirectory;


    //Connection settings to hikvision
    public static string UserXref { get; set; }
    public static string LoginIP { get; set; }
    public static string LoginPort { get; set; }
    public static string LoginUser { get; set; }
    public static string LoginPW { get; set; }
    public static string eventIP { get; set; }

    //Results passed back from Hikvision and then written to db
    public static string Activity_UserXref { get; set; }
    public static string Activity_UserNo { get; set; }
    public static string Activity_ReaderXref { get; set; }
    public static string Activity_DateTime { get; set; }
    public static string Activity_Type { get; set; }
    public static string Activity_Description { get; set; }

    //Adding User options
    public static bool Add_Bytes { get; set; }
    public static string PhotoNoTosend { get; set; }
    public static string PhotoNoCM { get; set; }
    public static string SiteRef_Current { get; set; }
    public static string SiteRef_New { get; set; }
    public static string SiteRef_New_raw { get; set; }
    public static string Connections_new_raw { get; set; }
    public static string Add_SNRef { get; set; }
    public static string Update_Xref { get; set; }
    public static string Update_CardNo { get; set; }
    public static string Update_Value { get; set; }
    public static string Update_firstname { get; set; }
    public static string Update_Name { get; set; }
    public static string Update_ag { get; set; }
    public static string Update_stat { get; set; }
    public static string Update_photo { get; set; }
    public static string Update_photoquality { get; set; }
    public static string Update_Spare { get; set; }


    //Store values for adding new reader
    public static string New_IP { get; set; }
    public static string New_BioName { get; set; }
    /// <summary>
    /// Recorded on each selection change in Window_AddFaceReader. Its Save, Cancel and Remove
    /// handlers run later, after Window_AddFaceInfo closes, and use this index instead of the live
    /// selection.
    /// </summary>
    public static int New_selectedListIndex { get; set; }
    public static int New_columnsCount { get; set; }
    /// <summary>
    /// Combo index from Window_AddFaceInfo: 0, 1 or 2, in the order its items are added.
    /// </summary>
    public static int New_BioType { get; set; }
    /// <summary>
    /// TYPE code that Save_Bio writes on update: 30 for index 1, 31 for index 2, 3 otherwise.
    /// </summary>
    public static int BioType_Loaded { get; set; }
    public static string NewReaderName { get; set; }
    public static string NewReaderType { get; set; }
    public static string New_SaveRow { get; set; }


    // MyUpdateDialog
    // --------------------------
    public static bool update_OK { get; set; }
    /// <summary>
    /// Sets the starting state of the dialog's auto-check box.
    /// </summary>
    public static bool UpdateChk { get; set; }
    // ------------------------

  }
}
