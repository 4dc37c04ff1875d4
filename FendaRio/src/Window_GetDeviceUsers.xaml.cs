/*
 * Lists the users stored on an access-control device and shows one row per user in a list view,
 * using JSON search requests sent through a native SDK. The window reads the device's IP, name,
 * user count and login handle from Class_References. GetDeviceUsers writes each request into the
 * shared fields str_request and str_input and then calls DoSearch, which copies them into
 * unmanaged buffers, calls NET_DVR_STDXMLConfig, parses the reply line by line and hands each user
 * to Show_Activity through the Act_ fields. A toggle switches between paging through all users and
 * looking up one employee number, and a separate button prints the device's local time to the
 * console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace FendaRio
{
    /// <summary>
    /// Interaction logic for Window_GetDeviceUsers.xaml
    /// </summary>
    public partial class Window_GetDeviceUsers : Window
    {
        private string Activity_Description;
        /// <summary>
        /// These four fields carry one user's values from DoSearch to Show_Activity, which reads
        /// them inside the delegate it invokes, so they must be set before each call.
        /// </summary>
        public string Act_XrefNo;
        public string Act_Name;
        public string Act_Image;
        public string Act_CardNo;
        /// <summary>
        /// DoSearch takes no parameters and reads these two fields, so GetDeviceUsers fills them
        /// before every call.
        /// </summary>
        private string str_request = "";
        private string str_input = "";
        public Window_GetDeviceUsers()
        {
            InitializeComponent();
            lbl_CurrentIP.Content = Class_References.CurrentIP;
            lbl_NoUsers.Content = Class_References.DeviceUserCount.ToString();
            lbl_CurrentName.Content = Class_References.CurrentReaderName;
            // The xref box starts hidden, matching the all-users mode that ToggleSwitch_Click
            // shows when the switch is off.
            txt_Xref.Visibility = Visibility.Hidden;
        }
        private void btn_Search_Click(object sender, RoutedEventArgs e)
        {
            // DoSearch only appends rows, so the list is emptied first to keep results from an
            // earlier search out.
            lv_list_data.Items.Clear();
            GetDeviceUsers();
            // GetDeviceUsers sets the wait cursor and never resets it, so each caller puts the
            // arrow back afterwards.
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        public void GetDeviceUsers()
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            // Users are fetched in pages of 30, and the cast to double keeps the division from
            // truncating. For example, 65 users gives 65 / 30 = 2.17, rounded up to 3 pages
            // starting at positions 0, 30 and 60. A count of 0 sends no request.
            double a = Class_References.DeviceUserCount / (double)30;
            int UserCount = (int)Math.Ceiling(a);

            str_request = "POST /ISAPI/AccessControl/UserInfo/Search?format=json";
            
            // A null IsChecked does not equal false, so an indeterminate switch takes the xref
            // branch.
            if (ToggleSwitch.IsChecked == false)
            {
                int start = 0;
                for (int i = 0; i < UserCount; i++)
                {
                    start = i * 30;
                    // Every page reuses searchID 1, and only searchResultPosition moves forward by
                    // 30.
                    str_input = "{\"UserInfoSearchCond\":{\"searchID\": \"1\",\"searchResultPosition\":"+start+",\"maxResults\":30,\"EmployeeNoList\":[]}}";
                    DoSearch();
                }
            }
            else //switch is on - search by xref
            {
                // Backslashes are escaped before quotes so that the backslashes added for quotes
                // are not doubled again. For example, a"b becomes a\"b. Null text is treated as
                // empty.
                string xref = (txt_Xref.Text ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"");
                str_input = "{\"UserInfoSearchCond\":{\"searchID\": \"1\",\"searchResultPosition\":0,\"maxResults\":30,\"EmployeeNoList\":[{ \"employeeNo\":\""+xref+"\"}]}}";
                DoSearch();
            }           
        }
        /// <summary>
        /// Runs one search request and turns its reply into rows. Each of its three exit paths
        /// frees the four unmanaged buffers it allocated.
        /// </summary>
        private void DoSearch()
        {
            NetSDK.NET_DVR_XML_CONFIG_INPUT struInput = new NetSDK.NET_DVR_XML_CONFIG_INPUT();
            NetSDK.NET_DVR_XML_CONFIG_OUTPUT struOutput = new NetSDK.NET_DVR_XML_CONFIG_OUTPUT();

            uint dwSize = (uint)Marshal.SizeOf(struInput);

            struInput.dwSize = dwSize;

            string request = str_request;
            uint requestLen = (uint)request.Length;
            struInput.lpRequestUrl = Marshal.StringToHGlobalAnsi(request);
            struInput.dwRequestUrlLen = requestLen;


            string input = str_input;
            uint inputLen = (uint)input.Length;
            struInput.lpInBuffer = Marshal.StringToHGlobalAnsi(input);
            struInput.dwInBufferSize = inputLen;

            struOutput.dwSize = (uint)Marshal.SizeOf(struInput);

            // The output buffer is 1024 * 3072 = 3,145,728 bytes and the status buffer is 16 *
            // 1024 = 16,384 bytes.
            uint len = 1024 * 3072;
            struOutput.lpOutBuffer = Marshal.AllocHGlobal((Int32)len);
            struOutput.dwOutBufferSize = len;

            len = (uint)(1024 * 16);
            struOutput.lpStatusBuffer = Marshal.AllocHGlobal((Int32)len);
            struOutput.dwStatusSize = len;

            // A failed call is written to the console and its reply buffer is not read.
            if (!NetSDK.NET_DVR_STDXMLConfig(Class_References.m_UserID, ref struInput, ref struOutput))
            {
                Console.WriteLine(NetSDK.NET_DVR_GetLastError());
                Marshal.FreeHGlobal(struInput.lpRequestUrl);
                Marshal.FreeHGlobal(struInput.lpInBuffer);
                Marshal.FreeHGlobal(struOutput.lpOutBuffer);
                Marshal.FreeHGlobal(struOutput.lpStatusBuffer);
                return;
            }

            // PtrToStringAnsi reads up to the first null byte the SDK wrote into the output
            // buffer.
            string strResult2 = Marshal.PtrToStringAnsi(struOutput.lpOutBuffer);

            var SearchResult = strResult2;
            // A reply containing NO MATCH anywhere produces a single row holding the xref box
            // text. In paging mode that box is hidden but is still read.
            if (SearchResult.ToString().Contains("NO MATCH"))
            {
                Act_XrefNo = txt_Xref.Text;
                Act_Name = "NO MATCH";
                Act_CardNo = "No";
                Act_Image = "No";
                Marshal.FreeHGlobal(struInput.lpRequestUrl);
                Marshal.FreeHGlobal(struInput.lpInBuffer);
                Marshal.FreeHGlobal(struOutput.lpOutBuffer);
                Marshal.FreeHGlobal(struOutput.lpStatusBuffer);
                Show_Activity();
            }
            else
            {
                // The parser expects the JSON to be printed with one key per line: an employeeNo
                // line opens a user and a numOfFace line closes it. For example, "employeeNo":
                // "1001", loses its quotes, becomes employeeNo: 1001, and is split on colons into
                // employeeNo and " 1001,". With the comma removed, " 1001" is stored, leading
                // space included.
                string EmployeeNo = "employeeNo";
                string FaceCount = "numOfFace"; //End of user string
                // Each inner list holds employeeNo, name, numOfCard and numOfFace at indexes 0 to 3,
                // whatever order the lines come in; a missing line leaves its default.
                List<List<string>> Users = new List<List<string>>();
                List<string> MyUser = null;

                using (StringReader reader = new StringReader(strResult2))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Contains(EmployeeNo))
                        {
                            // The user is added to the list before its fields are filled, so a
                            // user whose numOfFace line never arrives is still listed with
                            // whatever was read.
                            MyUser = new List<string> { "", "", "No", "No" };
                            Users.Add(MyUser);
                            line = Regex.Replace(line, @"[^\x20-\x7F]", ""); // keep only printable ASCII characters
                            var newValue = line.Replace("\"", "");
                            var keyValue = newValue.Split(':');
                            MyUser[0] = keyValue[1].Replace(",", "");
                        }
                        else if (MyUser != null && line.Contains(FaceCount)) //End of user
                        {
                            line = Regex.Replace(line, @"[^\x20-\x7F]", ""); 
                            var newValue = line.Replace("\"", "");
                            var keyValue = newValue.Split(':');
                            // The flag becomes Yes when the count text contains the digit 1, as in
                            // 1 or 10. A count such as 0 or 2 leaves it No.
                            if (keyValue[1].Contains("1"))
                            {
                                MyUser[3] = "Yes";
                            }
                            // Clearing MyUser makes every line up to the next employeeNo line be
                            // ignored.
                            MyUser = null;
                        }
                        else if (MyUser != null)
                        {
                            // Only the keys name and numOfCard themselves fill their fields.
                            if (line.Contains("name") || line.Contains("numOfCard"))
                            {
                                line = Regex.Replace(line, @"[^\x20-\x7F]", ""); // keep only printable ASCII characters
                                var newValue = line.Replace("\"", "");
                                var keyValue = newValue.Split(':');
                                // Trimming removes indentation so that the key compares exactly,
                                // since Contains also matches longer keys that merely include
                                // these words.
                                if (keyValue[0].Trim() == "name")
                                {
                                    MyUser[1] = keyValue[1].Replace(",", "");
                                }
                                else if (keyValue[0].Trim() == "numOfCard")
                                {
                                    if (keyValue[1].Contains("1")) //numOfCard
                                    {
                                        MyUser[2] = "Yes";
                                    }
                                }
                            }
                        }
                    }
                }


                //display the users
                foreach (var User in Users)
                {
                    // When the box is ticked, only users whose face flag stayed No are shown.
                    if (chk_ImageFalse.IsChecked.Value)
                    {
                        if (User[3].ToString() == "No") //show only user with no image
                        {
                            Act_XrefNo = User[0];
                            Act_Name = User[1];
                            Act_CardNo = User[2];
                            Act_Image = User[3];
                            Show_Activity();
                        }
                    }
                    else
                    {
                        Act_XrefNo = User[0];
                        Act_Name = User[1];
                        Act_CardNo = User[2];
                        Act_Image = User[3];
                        Show_Activity();
                    }
                }
                Marshal.FreeHGlobal(struInput.lpRequestUrl);
                Marshal.FreeHGlobal(struInput.lpInBuffer);
                Marshal.FreeHGlobal(struOutput.lpOutBuffer);
                Marshal.FreeHGlobal(struOutput.lpStatusBuffer);
            }
        }
        /// <summary>
        /// The bold label marks the active mode. Entering xref mode unticks the image filter,
        /// because DoSearch still reads it and would otherwise hide a looked-up user who has a
        /// face.
        /// </summary>
        private void ToggleSwitch_Click(object sender, RoutedEventArgs e)
        {
            if (ToggleSwitch.IsChecked == false)
            {
                lbl_sw_Left.FontWeight = FontWeights.Bold;
                lbl_sw_right.FontWeight = FontWeights.Normal;
                txt_Xref.Visibility = Visibility.Hidden;
                chk_ImageFalse.Visibility = Visibility.Visible;
            }
            else
            {
                lbl_sw_Left.FontWeight = FontWeights.Normal;
                lbl_sw_right.FontWeight = FontWeights.Bold;
                txt_Xref.Visibility = Visibility.Visible;
                chk_ImageFalse.Visibility = Visibility.Hidden;
                chk_ImageFalse.IsChecked = false;
            }
        }
        public void Show_Activity()
        {
            // The delegate runs at Background priority. Selecting the last row and scrolling to it
            // keeps the newest user visible as rows are added.
            Dispatcher.Invoke(new Action(() =>
            {  
                lv_list_data.Items.Add(new GetActivityFilter { XREF       = Act_XrefNo, 
                                                               NAME       = Act_Name,
                                                               CARD       = Act_CardNo,
                                                               IMAGE      = Act_Image
                                                                 });
                lv_list_data.SelectedIndex = lv_list_data.Items.Count - 1;
                lv_list_data.ScrollIntoView(lv_list_data.SelectedItem);
            }), DispatcherPriority.Background);
        }
        private void txt_Xref_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Enter in the xref box runs the same search as the search button.
            if (e.Key == Key.Return)
            {
                lv_list_data.Items.Clear();
                GetDeviceUsers();
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }
        private void btn_time_Click(object sender, RoutedEventArgs e)
        {
            // These locals shadow the fields of the same name, so the request state that DoSearch
            // reads is left untouched.
            string str_request = "GET /ISAPI/System/time/LocalTime?format=json";
            string str_Input = "{\"LocalTime\":{}}";
            
            NetSDK.NET_DVR_XML_CONFIG_INPUT struInput = new NetSDK.NET_DVR_XML_CONFIG_INPUT();
            NetSDK.NET_DVR_XML_CONFIG_OUTPUT struOutput = new NetSDK.NET_DVR_XML_CONFIG_OUTPUT();

            uint dwSize = (uint)Marshal.SizeOf(struInput);

            struInput.dwSize = dwSize;

            string request = str_request;
            uint requestLen = (uint)request.Length;
            struInput.lpRequestUrl = Marshal.StringToHGlobalAnsi(request);
            struInput.dwRequestUrlLen = requestLen;


            string input = str_Input;
            uint inputLen = (uint)input.Length;
            struInput.lpInBuffer = Marshal.StringToHGlobalAnsi(input);
            struInput.dwInBufferSize = inputLen;

            struOutput.dwSize = (uint)Marshal.SizeOf(struInput);

            uint len = 1024 * 3072;
            struOutput.lpOutBuffer = Marshal.AllocHGlobal((Int32)len);
            struOutput.dwOutBufferSize = len;

            len = (uint)(1024 * 16);
            struOutput.lpStatusBuffer = Marshal.AllocHGlobal((Int32)len);
            struOutput.dwStatusSize = len;

            // Unlike DoSearch, a failed call here does not return early: the method goes on to
            // print the output buffer and then frees all four buffers.
            if (!NetSDK.NET_DVR_STDXMLConfig(Class_References.m_UserID, ref struInput, ref struOutput))
            {
                Console.WriteLine(NetSDK.NET_DVR_GetLastError());
            }

            string strResult2 = Marshal.PtrToStringAnsi(struOutput.lpOutBuffer);
            // The ASCII round trip replaces every non-ASCII character with a question mark before
            // printing.
            Console.WriteLine(Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(strResult2)));

            Marshal.FreeHGlobal(struInput.lpRequestUrl);
            Marshal.FreeHGlobal(struInput.lpInBuffer);
            Marshal.FreeHGlobal(struOutput.lpOutBuffer);
            Marshal.FreeHGlobal(struOutput.lpStatusBuffer);
        }
    }
    /// <summary>
    /// Holds one row of lv_list_data: the four strings copied from the Act_ fields in
    /// Show_Activity.
    /// </summary>
    public class GetActivityFilter
    {
        public string XREF { get; set; }
        public string NAME { get; set; }
        public string CARD { get; set; }    
        public string IMAGE { get; set; }
    }

}
