/*
 * Sends the user staged in the shared load_ fields to the reader that is logged in, then reports
 * the new card link to the server. Add_Update_User picks the path from Reader_Type. For 31, it
 * runs the Class_HIDFace delete, create and image calls in order on a worker task and blocks until
 * they finish. For any other value, it may first delete the old entry and then calls Add_HIKUser,
 * which writes the user record and the card record through Send_ISAPI on the NetSDK session in
 * m_UserID and posts the face image over HTTP. A failure on either path records an activity
 * message and skips the server report.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ClientConnect;
using FendaRio.Classes;
using Newtonsoft.Json;

namespace FendaRio
{
    /// <summary>
    /// Adds or updates the loaded user (load_cardID, load_cardname, load_cardNumber, load_Photo,
    /// load_rights) on the logged-in reader: TYPE 30 HikVision through ISAPI, TYPE 31 HID through its
    /// HTTP interface. The card link is kept in HIKFACE_CARDS and reported to the server (T113).
    /// </summary>
    class Class_AddFaceData
    {
        public static void Add_Update_User()
        {
            // Called before anything is sent, so the card number check is complete before the
            // reader is touched.
            Class_CheckUserNum.Check_CardNumExist();
            // Stores the card ID as text in shared state; for example, load_cardID 1234 becomes
            // "1234".
            Class_References.User_Xref = Class_References.load_cardID.ToString();
            try
            {
                if (Class_References.Reader_Type == 31)
                {
                    // Copies the loaded name into the Update_ fields before the Reader_Type 31
                    // calls, with the first name left empty so that only the loaded name is set.
                    Class_References.Update_Name = Class_References.load_cardname;
                    Class_References.Update_FirstName = string.Empty;
                    // Wait blocks the caller until all three awaited calls have finished in
                    // sequence, so the user is deleted and recreated before its image is set; any
                    // failure arrives wrapped in an AggregateException and is caught below.
                    Task.Run(async () =>
                    {
                        await Class_HIDFace.DeleteUsersAsync();
                        await Class_HIDFace.CreateUsersAsync();
                        await Class_HIDFace.SetUserImage();
                    }).Wait();
                }
                else
                {
                    // When the link update asks for the old entry to be removed, it is deleted
                    // before the new user is written.
                    if (Class_References.UpdateLink_AutoDel_Old)
                    {
                        Class_HIKFace.DelSingelUser();
                    }
                    Add_HIKUser();
                }
            }
            catch (Exception ex)
            {
                // Errors are not rethrown: the activity fields get a message for the main page and
                // the method returns, so neither UpdatewhenRemovaldone nor the T113 report runs.
                Console.WriteLine("Add user " + Class_References.load_cardID + " failed: " + ex.Message);
                Class_References.Act_DT = DateTime.Now.ToString();
                Class_References.Act_Description = "Error sending Facial Record " + Class_References.load_cardNumber + " to " + Class_References.CurrentReaderName;
                return;
            }

            if (Class_References.UpdateLink_AutoDel_Old)
            {
                Class_CheckUserNum.UpdatewhenRemovaldone();
            }
            // The T113 fields are pipe-separated with a trailing pipe: local IP, card number, card
            // ID and link value; card 8812, ID 1234 and value 1 give "T113|<local
            // IP>|8812|1234|1|".
            Class_Connect.Client_Send_GetReply("T113|" + Class_References.Users_Update_SendLocalIP + "|" + Class_References.load_cardNumber + "|" + Class_References.load_cardID + "|" + Class_References.UpdateLink_Value + "|");
        }

        private static void Add_HIKUser()
        {
            string id = Class_References.load_cardID.ToString();
            // With 34-bit cards on, the card number goes through Page1_Main.AddToStartOfString
            // first; otherwise it is sent as loaded.
            string cardNo = Class_References.Use34BitCards ? Page1_Main.AddToStartOfString(Class_References.load_cardNumber) : Class_References.load_cardNumber;

            // The user record is written first and the card is then bound to the same employeeNo,
            // so both requests must use the same id; doorRight takes load_rights as given and
            // validity is a fixed window.
            Send_ISAPI("PUT /ISAPI/AccessControl/UserInfo/SetUp?format=json", JsonConvert.SerializeObject(new
            {
                UserInfo = new
                {
                    employeeNo = id,
                    name = Class_References.load_cardname,
                    userType = "normal",
                    Valid = new { enable = true, beginTime = "2000-01-01T00:00:00", endTime = "2037-12-31T23:59:59" },
                    doorRight = Class_References.load_rights
                }
            }));
            Send_ISAPI("PUT /ISAPI/AccessControl/CardInfo/SetUp?format=json", JsonConvert.SerializeObject(new
            {
                CardInfo = new { employeeNo = id, cardNo = cardNo, cardType = "normalCard" }
            }));

            // The face picture goes to the reader's own ISAPI web interface as a multipart form
            using (var http = new HttpClient(new HttpClientHandler { Credentials = new NetworkCredential("admin", Class_References.DevicePW) }))
            using (var form = new MultipartFormDataContent())
            {
                // FPID ties the face record to the same ID used as employeeNo in face library 1,
                // and the image part is named after the ID, for example 1234.jpg.
                form.Add(new StringContent("{\"faceLibType\":\"blackFD\",\"FDID\":\"1\",\"FPID\":\"" + id + "\"}"), "FaceDataRecord");
                form.Add(new ByteArrayContent(File.ReadAllBytes(Class_References.load_Photo)), "img", id + ".jpg");
                // .Result blocks on the post, and EnsureSuccessStatusCode throws on a non-success
                // status, which Add_Update_User catches as a failed send.
                http.PostAsync("http://" + Class_References.CurrentIP + "/ISAPI/Intelligent/FDLib/FaceDataRecord?format=json", form).Result.EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// Copies the request line and body to unmanaged ANSI memory, allocates 16 KB output and
        /// status buffers, and runs NET_DVR_STDXMLConfig on the session in m_UserID. Once the call
        /// returns, all four buffers are freed whether it returned true or false, and only then is
        /// a failure thrown with the SDK error code.
        /// </summary>
        private static void Send_ISAPI(string request, string body)
        {
            NetSDK.NET_DVR_XML_CONFIG_INPUT input = new NetSDK.NET_DVR_XML_CONFIG_INPUT();
            input.dwSize = (uint)Marshal.SizeOf(input);
            input.lpRequestUrl = Marshal.StringToHGlobalAnsi(request);
            input.dwRequestUrlLen = (uint)request.Length;
            input.lpInBuffer = Marshal.StringToHGlobalAnsi(body);
            input.dwInBufferSize = (uint)body.Length;

            NetSDK.NET_DVR_XML_CONFIG_OUTPUT output = new NetSDK.NET_DVR_XML_CONFIG_OUTPUT();
            output.dwSize = (uint)Marshal.SizeOf(output);
            output.lpOutBuffer = Marshal.AllocHGlobal(16 * 1024);
            output.dwOutBufferSize = 16 * 1024;
            output.lpStatusBuffer = Marshal.AllocHGlobal(16 * 1024);
            output.dwStatusSize = 16 * 1024;

            bool success = NetSDK.NET_DVR_STDXMLConfig(Class_References.m_UserID, ref input, ref output);
            // The error code is read straight after the call, before the frees, so it belongs to
            // this request.
            int error = NetSDK.NET_DVR_GetLastError();

            Marshal.FreeHGlobal(input.lpRequestUrl);
            Marshal.FreeHGlobal(input.lpInBuffer);
            Marshal.FreeHGlobal(output.lpOutBuffer);
            Marshal.FreeHGlobal(output.lpStatusBuffer);
            if (!success)
            {
                throw new Exception(request + " failed, error " + error);
            }
        }
    }
}
