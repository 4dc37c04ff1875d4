/*
 * Holds the application's shared state as static members, so windows, pages and helper classes
 * pass values by writing a field in one place and reading it in another rather than through
 * parameters. The groups follow the program's flow: server and registry settings filled at
 * startup, the external link endpoints, the reader login session and licence values, activity text
 * for the main page, the user staged for sending to a reader, and user data pushed by the server.
 * Several fields are written by more than one caller, so a value reflects whichever wrote last.
 */
using System.Collections.Generic;

namespace FendaRio
{
    /// <summary>
    /// Static state shared between the windows, pages and classes of the face-reader client.
    /// </summary>
    class Class_References
    {
        //Connection to the server and this PC
        public static string Host_IP { get; set; }
        /// <summary>
        /// Read from the registry value HostName at startup; empty if unset.
        /// </summary>
        public static string Host_Name { get; set; }
        public static string SiteRef { get; set; }
        public static string Users_Update_SendLocalIP { get; set; }
        public static string Users_Update_T1200Clients { get; set; }
        /// <summary>
        /// Holds the raw T1200- message so that Class_SW3Listner.Split_T1200_Data, which takes no
        /// argument, can read it.
        /// </summary>
        public static string Users_incomming_Data { get; set; }
        public static bool Startup_Cancel { get; set; }

        //Settings saved in the registry
        public static bool AutoStart { get; set; }
        public static bool HideOnStartup { get; set; }
        public static bool AutoSendImage { get; set; }
        /// <summary>
        /// True only when the registry text is exactly "true"; when true, card numbers pass through
        /// Page1_Main.AddToStartOfString before going to a reader.
        /// </summary>
        public static bool Use34BitCards { get; set; }
        /// <summary>
        /// Exactly "SQL" selects the SQL Server queries; any other value, including empty, selects
        /// the Access file under DB_Softwin3Path.
        /// </summary>
        public static string DB_Type { get; set; }
        public static string DB_SQLInstanceName { get; set; }
        public static string DB_Softwin3Path { get; set; }
        public static string DB_HostPCName { get; set; }
        public static int Virtual_ReaderRef { get; set; }
        public static string Virtual_Readername { get; set; }
        public static string hik_port { get; set; }
        /// <summary>
        /// Registry value Device, used as the credential password when the face image is posted to
        /// a reader.
        /// </summary>
        public static string DevicePW { get; set; }
        public static string DisplayUsers { get; set; }
        public static string SearchField { get; set; }

        //External Link to Softwin3
        public static string ListenToSW3Exlink_IP { get; set; }
        public static string ListenToSW3Exlink_Port { get; set; }
        public static string ListenToSW3Exlink_Status { get; set; }
        public static string SendToSW3Exlink_IP { get; set; }
        public static string SendToSW3Exlink_Port { get; set; }
        /// <summary>
        /// IP of the camera whose trigger is being edited, set by the Triggers menu item before its
        /// input dialog opens.
        /// </summary>
        public static string SW3IPNo_Trigger { get; set; }
        public static string SW3Trig_Trigger { get; set; }
        public static string BioIPNo_Trigger { get; set; }
        public static int BioReaderNo_Trigger { get; set; }
        public static int SW3_AreaTo { get; set; }
        public static int SW3_Reader { get; set; }
        public static bool sw3DownloadAll { get; set; }
        /// <summary>
        /// Trigger text appended to the header of the selected Triggers menu item once the input
        /// dialog saves.
        /// </summary>
        public static string SaveTrig_in_mnuHeader { get; set; }

        //Readers, their login and licence
        /// <summary>
        /// -1 means no device login session is active yet.
        /// </summary>
        public static int m_UserID = -1;
        /// <summary>
        /// A value of 31 sends users through Class_HIDFace; any other value uses the NetSDK and
        /// HTTP path in Class_AddFaceData.
        /// </summary>
        public static int Reader_Type { get; set; }
        public static int ReaderNo { get; set; }
        public static int CurReaderRef { get; set; }
        public static int TotalReaderInGrid { get; set; }
        public static int DeviceUserCount { get; set; }
        /// <summary>
        /// Licensed reader count, parsed from the base64 text in FACE.KEY_COUNT; it keeps its
        /// previous value if that read fails.
        /// </summary>
        public static int maxBio { get; set; }
        public static string CurrentIP { get; set; }
        public static string CurrentReaderName { get; set; }
        public static string hik_login_name { get; set; }
        public static string hik_password { get; set; }
        public static bool valid_Login { get; set; }
        public static string SerialNo { get; set; }
        public static string SerialNo_toServer { get; set; }
        public static string SN_Key { get; set; }
        public static string SN_Key_toServer { get; set; }
        public static bool New_SN_added { get; set; }
        public static string Add_SNRef { get; set; }
        public static List<string> IP_List = new List<string>();
        /// <summary>
        /// Entries have the form "name|IP"; the Triggers menu builds one item per entry and keeps
        /// its old items while the list is empty.
        /// </summary>
        public static List<string> cam_list = new List<string>();
        public static short cmbCamRef { get; set; }

        //Activity shown on the main page
        public static string Act_DT { get; set; }
        public static string Act_Description { get; set; }
        public static string dialog_Message { get; set; }
        public static string Picture_NamePath { get; set; }

        //User loaded for sending to a reader
        public static int load_cardID { get; set; }
        public static string load_cardname { get; set; }
        public static string load_cardNumber { get; set; }
        public static string load_Photo { get; set; }
        public static string load_rights { get; set; }
        public static int AllReaders_load_cardID { get; set; }
        public static string AllReaders_load_cardname { get; set; }
        public static string AllReaders_load_cardNumber { get; set; }
        public static string AllReaders_load_Photo { get; set; }
        /// <summary>
        /// Written both by the user send and by the T112 and R11U handlers.
        /// </summary>
        public static string User_Xref { get; set; }
        public static int User_AreaGRP { get; set; }
        public static bool SendUsertoAll { get; set; }
        public static bool Users_Send_Data { get; set; }
        public static string Users_NoAlowedforReader { get; set; }
        public static int ImageDetected { get; set; }
        public static int ImageQuality { get; set; }
        public static int ImageSendCount { get; set; }
        public static byte[] UserImageBytes { get; set; }

        //User updated by the server (T112, R11U)
        public static string Update_Name { get; set; }
        public static string Update_FirstName { get; set; }
        public static string Update_AG { get; set; }
        public static string Update_stat { get; set; }
        public static string Update_CardNum { get; set; }
        public static string Update_PhotoPath { get; set; }
        public static string Update_PhotoQuality { get; set; }
        public static string Update_Spare { get; set; }
        public static string UpdateLink_OldCardNum { get; set; }
        public static string UpdateLink_Value { get; set; }
        /// <summary>
        /// When true, the old reader entry is deleted before the new user is written, and
        /// UpdatewhenRemovaldone runs after a successful send.
        /// </summary>
        public static bool UpdateLink_AutoDel_Old { get; set; }
    }
}
