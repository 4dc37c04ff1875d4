/*
 * Drives two kinds of face-reader devices: Class_HIDFace calls a device's HTTP .fcgi endpoints at
 * Class_References.CurrentIP, and Class_HIKFace sends an ISAPI request through the NetSDK native
 * calls. LoginAsync must run first, because it stores the session token in the static _session,
 * which each other Class_HIDFace method checks and then appends as an escaped query parameter.
 * User ids, names, the photo path and the image bytes are read from static fields of
 * Class_References. Most replies are only printed to the console; GetReaderInfo writes the serial
 * number back into Class_References, and GetUserImage saves the downloaded image to disk. Any
 * non-success HTTP status throws from EnsureSuccessStatusCode.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;

using System.Runtime.InteropServices;
using System.Text.Json;
using System.Collections.Concurrent;
using System.Dynamic;
using System.Security.Cryptography;

using System.IO;
using Emgu.CV;
using Emgu.CV.Structure;
using System.Data.SqlTypes;

namespace FendaRio.Classes {
    /// <summary>
    /// All members are static, so the session token and the last downloaded photo are shared by
    /// every caller in the process.
    /// </summary>
    public static class Class_HIDFace {

        /// <summary>
        /// Session token from LoginAsync; it stays null until a login succeeds, and each request
        /// method refuses to run while it is null or blank.
        /// </summary>
        private static string _session;

        static string sessionValue;
        static byte[] photobytes;


        /// <summary>
        /// One shared HttpClient serves most requests, so connections are reused across calls.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient();

        /// <summary>
        /// Posts the fixed admin credentials as JSON to hidlogin.fcgi and reads the "session"
        /// string from the reply; GetProperty throws KeyNotFoundException if the reply lacks that
        /// key, leaving _session unchanged.
        /// </summary>
        public static async Task LoginAsync() {
            string url = "http://" + Class_References.CurrentIP + "/hidlogin.fcgi";
            string json = "{\"login\":\"admin\",\"password\":\"PASSWORD_PLACEHOLDER\"}";

            var content = new StringContent(
        json,
        System.Text.Encoding.UTF8,
        "application/json");

            var response = await _http.PostAsync(url, content);
            // Throws HttpRequestException on a non-2xx reply, so a failed login never overwrites
            // an existing session.
            response.EnsureSuccessStatusCode();

            string responseJson = await response.Content.ReadAsStringAsync();
            var doc = System.Text.Json.JsonDocument.Parse(responseJson);

            _session = doc.RootElement
                .GetProperty("session")
                .GetString();

            Console.WriteLine("Session: " + _session);
        }


        /// <summary>
        /// Sends one sec_box action through execute_actions.fcgi, with the id and reason passed
        /// verbatim inside a single parameters string.
        /// </summary>
        public static async Task ClickRelayAsync() {
            if (string.IsNullOrWhiteSpace(_session))
                throw new InvalidOperationException("Session not initialized");

            string url =
                $"http://{Class_References.CurrentIP}/execute_actions.fcgi?session={Uri.EscapeDataString(_session)}";

            string json = "{\"actions\":[{\"action\":\"sec_box\",\"parameters\":\" id=65793,reason=3\"}]}";
            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

            var response = await _http.PostAsync(url, content);
            response.EnsureSuccessStatusCode();

            var result = await response.Content.ReadAsStringAsync();
            Console.WriteLine(result);
        }


        /// <summary>
        /// Loads the users object list and only prints the JSON reply; nothing is parsed or stored.
        /// </summary>
        public static async Task GetUsersAsync() {
            if (string.IsNullOrWhiteSpace(_session))
                throw new InvalidOperationException("Session not initialized");

            string url = $"http://{Class_References.CurrentIP}/load_objects.fcgi?session=" + Uri.EscapeDataString(_session);

            string json = "{\"object\":\"users\"}";
            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

            var response = await _http.PostAsync(url, content);
            response.EnsureSuccessStatusCode();

            string result = await response.Content.ReadAsStringAsync();
            Console.WriteLine(result);

        }

        /// <summary>
        /// Creates one user whose id comes from Class_References.User_Xref, so that value must
        /// convert to an int or Convert.ToInt32 throws before any request is sent.
        /// </summary>
        public static async Task CreateUsersAsync() {
            if (string.IsNullOrWhiteSpace(_session))
                throw new InvalidOperationException("Session not initialized");

          string url = $"http://{Class_References.CurrentIP}/create_objects.fcgi?session=" + Uri.EscapeDataString(_session);

            // The verbatim identifier @object serializes as the JSON key "object", since the @ is
            // not part of the property name.
            var payload = new {
                @object = "users",
                values = new[]
                {
                    new {
                        name = Class_References.Update_FirstName + " " + Class_References.Update_Name, // display full name
                        registration_number = "", // optional, can be empty
                        authenticate_using_card_and_pin = "",
                        pin_code = "",
                        id = Convert.ToInt32(Class_References.User_Xref)
                    }
                }
            };

            string json = JsonSerializer.Serialize(payload);

            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

            var response = await _http.PostAsync(url, content);
            response.EnsureSuccessStatusCode();

            string result = await response.Content.ReadAsStringAsync();
            Console.WriteLine(result);
        }


        /// <summary>
        /// Uploads the file at Class_References.load_Photo as raw octet-stream bytes for the user
        /// id in User_Xref; the user parameters travel in the query string, not the body.
        /// </summary>
        public static async Task SetUserImage() {
            if (string.IsNullOrWhiteSpace(_session))
                throw new InvalidOperationException("Session not initialized");

            string url =
                $"http://{Class_References.CurrentIP}/user_set_image.fcgi?" +
                $"user_id={Convert.ToInt32(Class_References.User_Xref)}" +
                $"&timestamp=1624997578&match=0&" +
                $"&session=" + Uri.EscapeDataString(_session);

            // The whole file is read into memory, and a missing path throws here, before any
            // request is made.
            byte[] imageBytes = File.ReadAllBytes(Class_References.load_Photo);

            var httpClient = _http;
            var content = new System.Net.Http.ByteArrayContent(imageBytes);
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");

            // Logs the outer and inner exception messages, then rethrows so callers still see the
            // failure.
            try {
                var response = await httpClient.PostAsync(url, content);
                response.EnsureSuccessStatusCode();

                var result = await response.Content.ReadAsStringAsync();
                Console.WriteLine(result);
            } catch (System.Net.Http.HttpRequestException ex) {
                Console.WriteLine(ex.Message);
                // This will show the real server error message
                if (ex.InnerException != null) Console.WriteLine(ex.InnerException.Message);
                throw;
            }
        }

        /// <summary>
        /// Downloads user 10's image with a separate short-lived HttpClient, so the image/jpeg
        /// Accept header set here does not change the shared client's defaults, then hands the
        /// bytes to savefile.
        /// </summary>
        public static async Task GetUserImage() {
            if (string.IsNullOrWhiteSpace(_session))
                throw new InvalidOperationException("Session not initialized");

            string url = $"http://{Class_References.CurrentIP}/user_get_image.fcgi?user_id=10&session=" + Uri.EscapeDataString(_session);

            using (var httpClient = new System.Net.Http.HttpClient())
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(
                    new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("image/jpeg"));

                // 1. Get raw bytes directly
                photobytes = await httpClient.GetByteArrayAsync(url);
            }
            // Runs only after the download has finished, since savefile reads the photobytes field
            // this method just set.
            savefile();
        }

        /// <summary>
        /// Writes the last downloaded photobytes to a fixed path, replacing any existing file
        /// there; the directory must already exist.
        /// </summary>
        static void savefile() {
            File.WriteAllBytes($"c:\\softwin3\\photo\\user_10.jpg", photobytes);
        }

        /// <summary>
        /// Lists image records for user 10 by posting an empty JSON body and printing the reply.
        /// </summary>
        public static async Task GetUserRef() {
            if (string.IsNullOrWhiteSpace(_session))
                throw new InvalidOperationException("Session not initialized");

            string url = $"http://{Class_References.CurrentIP}/user_list_images.fcgi?user_id=10&session=" + Uri.EscapeDataString(_session);
            var httpClient = _http;
            var content = new System.Net.Http.StringContent(string.Empty);
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            var response = await httpClient.PostAsync(url, content);
            response.EnsureSuccessStatusCode();

            var result = await response.Content.ReadAsStringAsync();
            Console.WriteLine(result);

        }

        /// <summary>
        /// Posts an empty body to system_information.fcgi and extracts the serial number into
        /// Class_References.SerialNo by string search rather than JSON parsing.
        /// </summary>
        public static async Task GetReaderInfo() {
            if (string.IsNullOrWhiteSpace(_session))
                throw new InvalidOperationException("Session not initialized");

            string url = $"http://{Class_References.CurrentIP}/system_information.fcgi?session=" + Uri.EscapeDataString(_session);

            var httpClient = _http;
            var content = new System.Net.Http.StringContent(string.Empty);
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            var response = await httpClient.PostAsync(url, content);
            response.EnsureSuccessStatusCode();

            var result = await response.Content.ReadAsStringAsync();
            Console.WriteLine(result);

            string jsonString = result;
            // Assumes "serial": is followed directly by a quoted value and later a comma. For
            // {"serial":"ABC123",...}, index+9 skips serial": and the opening quote to land on A,
            // and the length indexEnd-(index+10) stops before the closing quote, giving ABC123.
            int index = jsonString.IndexOf("serial\":");
            int indexEnd = jsonString.IndexOf(',', index);
            string subString = jsonString.Substring(index + 9, indexEnd - (index + 10));
            Class_References.SerialNo = subString;

        }

        /// <summary>
        /// Sends UserImageBytes as Base64 inside a JSON body for user 10; the conversion runs
        /// before the session check, so null image bytes throw ArgumentNullException even without a
        /// session.
        /// </summary>
        public static async Task SendUserImageAsync() {

            // 2. Convert to Base64
            string base64Image = Convert.ToBase64String(Class_References.UserImageBytes);

            if (string.IsNullOrWhiteSpace(_session))
                throw new InvalidOperationException("Session not initialized");

            string url = $"http://{Class_References.CurrentIP}/user_set_image.fcgi?user_id=10&session=" + Uri.EscapeDataString(_session);

            var payload = new {
                users = new {
                    values = new[]
                    {
                        new {
                            user_id = 10 ,
                            image_data = base64Image
                        }
                    }
                }
            };

            string json = JsonSerializer.Serialize(payload);

            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

            var response = await _http.PostAsync(url, content);
            response.EnsureSuccessStatusCode();

            var result = await response.Content.ReadAsStringAsync();
            Console.WriteLine(result);
        }

        /// <summary>
        /// Deletes the user whose id is User_Xref, nesting that id under values.user in the JSON
        /// body.
        /// </summary>
        public static async Task DeleteUsersAsync() {
            if (string.IsNullOrWhiteSpace(_session))
                throw new InvalidOperationException("Session not initialized");

            string url = $"http://{Class_References.CurrentIP}/destroy_objects.fcgi?session=" + Uri.EscapeDataString(_session);

            var payload = new {
                @object = "users",
                values = new {
                    user = new {
                        id = Convert.ToInt32(Class_References.User_Xref)
                    }
                }
            };

            string json = JsonSerializer.Serialize(payload);

            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

            var response = await _http.PostAsync(url, content);
            response.EnsureSuccessStatusCode();

            var result = await response.Content.ReadAsStringAsync();
            Console.WriteLine(result);

        }

        /// <summary>
        /// Sends a fixed on-screen message with a timeout of 4000 and prints the reply.
        /// </summary>
        public static async Task ScreenMessageAsync() {
            if (string.IsNullOrWhiteSpace(_session))
                throw new InvalidOperationException("Session not initialized");

            string url = $"http://{Class_References.CurrentIP}/message_to_screen.fcgi?session=" + Uri.EscapeDataString(_session);

            var payload = new {
                message = "New user was added",
                timeout = 4000
            };

            string json = JsonSerializer.Serialize(payload);
            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

            var response = await _http.PostAsync(url, content);
            response.EnsureSuccessStatusCode();

            var result = await response.Content.ReadAsStringAsync();
            Console.WriteLine(result);


        }


        /// <summary>
        /// Renames users matching the where clause using a fixed JSON body; neither the match nor
        /// the new name is taken from Class_References.
        /// </summary>
        public static async Task ModifyUsersAsync() {
            if (string.IsNullOrWhiteSpace(_session))
                throw new InvalidOperationException("Session not initialized");

            string url = $"http://{Class_References.CurrentIP}/modify_objects.fcgi?session=" + Uri.EscapeDataString(_session);

            string json = "{\"object\":\"users\",\"values\":{\"name\":\"Alex Example\"},\"where\":{\"name\":\"Sample\"}}";

            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

            var response = await _http.PostAsync(url, content);
            response.EnsureSuccessStatusCode();

            string result = await response.Content.ReadAsStringAsync();
            Console.WriteLine(result);
        }




    }


    /// <summary>
    /// Talks to its device through native NetSDK calls instead of HTTP, using the handle stored in
    /// Class_References.m_UserID.
    /// </summary>
    public static class Class_HIKFace {


        /// <summary>
        /// Deletes the employee whose number is Class_References.load_cardID by sending an ISAPI
        /// PUT through NET_DVR_STDXMLConfig, and returns whether that call succeeded; the reply
        /// text is not returned.
        /// </summary>
        public static bool DelSingelUser() {

            string ids = Class_References.load_cardID.ToString();

            // 2) ISAPI Delete endpoint + JSON body
            string REQ_URL = "PUT /ISAPI/AccessControl/UserInfo/Delete?format=json";
            string prefix = "{\"UserInfoDelCond\":{\"EmployeeNoList\":[{\"employeeNo\":\"";
            string suffix = "\"}]}}";
            // For a load_cardID of 1234 the body is
            // {"UserInfoDelCond":{"EmployeeNoList":[{"employeeNo":"1234"}]}}.
            string JSON_BODY = prefix + ids + suffix;

            // 3) Build and fill INPUT struct
            NetSDK.NET_DVR_XML_CONFIG_INPUT input = new NetSDK.NET_DVR_XML_CONFIG_INPUT();
            // Each struct carries its own marshalled size in dwSize, set before the call.
            input.dwSize = (uint)Marshal.SizeOf(input);

            // URL (pointer + length)
            string url = REQ_URL;
            uint urlLen = (uint)url.Length;
            // StringToHGlobalAnsi copies the string into unmanaged memory; the lengths use the
            // char count, which equals the byte count for single-byte ANSI text such as this ASCII
            // URL and a numeric id.
            input.lpRequestUrl = Marshal.StringToHGlobalAnsi(url);
            input.dwRequestUrlLen = urlLen;

            // Request body
            string json = JSON_BODY;
            input.lpInBuffer = Marshal.StringToHGlobalAnsi(json);
            input.dwInBufferSize = (uint)json.Length;


            // 4) Allocate output + status buffers
            NetSDK.NET_DVR_XML_CONFIG_OUTPUT output = new NetSDK.NET_DVR_XML_CONFIG_OUTPUT();
            output.dwSize = (uint)Marshal.SizeOf(output);

            // The output struct gets a 3 MB reply buffer and a 16 KB status buffer, both
            // unmanaged, with sizes in bytes matching dwOutBufferSize and dwStatusSize.
            output.lpOutBuffer = Marshal.AllocHGlobal((int)(3 * 1024 * 1024));
            output.dwOutBufferSize = (uint)(3 * 1024 * 1024);
            output.lpStatusBuffer = Marshal.AllocHGlobal((int)(16 * 1024));
            output.dwStatusSize = (uint)(16 * 1024);

            // 5) Call ISAPI pass-through
            bool success = NetSDK.NET_DVR_STDXMLConfig((int)Class_References.m_UserID, ref input, ref output);

            // 6) Read results
            if (!success) { int err = NetSDK.NET_DVR_GetLastError();
            Console.WriteLine(err);
            }

            string jsonResponse = success ? Marshal.PtrToStringAnsi(output.lpOutBuffer) : "";

            // 7) Cleanup
            Marshal.FreeHGlobal(input.lpRequestUrl);
            Marshal.FreeHGlobal(input.lpInBuffer);
            Marshal.FreeHGlobal(output.lpOutBuffer);
            Marshal.FreeHGlobal(output.lpStatusBuffer);
            return success;
        }




    }





}
