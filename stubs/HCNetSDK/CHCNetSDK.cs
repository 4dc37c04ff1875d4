// Stand-in for HikVision's device SDK wrapper CHCNetSDK (HCNetSDK.dll), which cannot be had here.
// No device is reached: each address logged in to is one plain stand-in reader, which keeps the users
// and cards set on it while the program runs. GetDVRConfig gives a serial number made from the address,
// STDXMLConfig answers the ISAPI requests the callers send from what the reader holds, and a captured
// picture is a blank JPEG. The other calls succeed.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;

public class CHCNetSDK
{
    public const int SERIALNO_LEN = 48;
    public const int COMM_ALARM_ACS = 0x5002;
    public const uint NET_DVR_PASSWORD_ERROR = 1;
    public const uint NET_DVR_USER_LOCKED = 153;
    public const uint MAJOR_ALARM = 0x1;
    public const uint MAJOR_EXCEPTION = 0x2;
    public const uint MAJOR_OPERATION = 0x3;
    public const uint MAJOR_EVENT = 0x5;

    static int lastSession = -1;
    static int lastRemoteConfig = -1;
    static readonly Dictionary<string, Reader> readers = new Dictionary<string, Reader>();
    static readonly Dictionary<int, Reader> sessions = new Dictionary<int, Reader>();
    protected static readonly Dictionary<int, Reader> remoteConfigs = new Dictionary<int, Reader>();

    // A stand-in reader: its users (employeeNo to name) and cards (cardNo to employeeNo)
    protected class Reader
    {
        public string Address;
        public readonly SortedDictionary<string, string> Users = new SortedDictionary<string, string>();
        public readonly Dictionary<string, string> Cards = new Dictionary<string, string>();

        public string Answer(string request, string body)
        {
            JObject json = body.Length == 0 ? new JObject() : JObject.Parse(body);
            List<string> listed = json.SelectTokens("$..employeeNo").Select(t => (string)t).ToList();
            switch (request.Split('?')[0])
            {
                case "PUT /ISAPI/AccessControl/UserInfo/SetUp":
                    Users[(string)json["UserInfo"]["employeeNo"]] = (string)json["UserInfo"]["name"];
                    break;
                case "PUT /ISAPI/AccessControl/CardInfo/SetUp":
                    Cards[(string)json["CardInfo"]["cardNo"]] = (string)json["CardInfo"]["employeeNo"];
                    break;
                case "PUT /ISAPI/AccessControl/UserInfo/Delete":
                    // An empty employeeNo list deletes every user, and each deleted user's cards
                    // go with it.
                    foreach (string employeeNo in listed.Count == 0 ? Users.Keys.ToList() : listed)
                    {
                        Users.Remove(employeeNo);
                        foreach (string cardNo in Cards.Where(c => c.Value == employeeNo).Select(c => c.Key).ToList())
                            Cards.Remove(cardNo);
                    }
                    break;
                case "GET /ISAPI/AccessControl/CardInfo/Count":
                    return "{\"CardInfoCount\":{\"cardNumber\":" + Cards.Count + "}}";
                case "POST /ISAPI/AccessControl/UserInfo/Search":
                    JToken cond = json["UserInfoSearchCond"];
                    List<string> found = Users.Keys.Where(e => listed.Count == 0 || listed.Contains(e))
                        .Skip((int)cond["searchResultPosition"]).Take((int)cond["maxResults"]).ToList();
                    return new JObject(new JProperty("UserInfoSearch", new JObject(
                        new JProperty("responseStatusStrg", found.Count == 0 ? "NO MATCH" : "OK"),
                        new JProperty("UserInfo", new JArray(found.Select(e => new JObject(
                            new JProperty("employeeNo", e),
                            new JProperty("name", Users[e]),
                            new JProperty("numOfCard", Cards.Values.Count(c => c == e)),
                            new JProperty("numOfFace", 0)))))))).ToString();
            }
            // Any other request gets this success status.
            return "{\"statusCode\":1,\"statusString\":\"OK\"}";
        }
    }

    static int Login(string address)
    {
        int session = Interlocked.Increment(ref lastSession);
        lock (readers)
        {
            if (!readers.ContainsKey(address))
                readers[address] = new Reader { Address = address };
            sessions[session] = readers[address];
        }
        return session;
    }

    protected static Reader ReaderOf(Dictionary<int, Reader> handles, int handle)
    {
        Reader reader;
        lock (readers)
            return handles.TryGetValue(handle, out reader) ? reader : null;
    }

    public delegate void MSGCallBack(int lCommand, ref NET_DVR_ALARMER pAlarmer, IntPtr pAlarmInfo, uint dwBufLen, IntPtr pUser);

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_DEVICEINFO_V30
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = SERIALNO_LEN)]
        public byte[] sSerialNumber;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_DEVICEINFO_V40
    {
        public NET_DVR_DEVICEINFO_V30 struDeviceV30;
        public byte bySupportLock;
        public byte byRetryLoginTime;
        public uint dwSurplusLockTime;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_USER_LOGIN_INFO
    {
        public string sDeviceAddress;
        public ushort wPort;
        public string sUserName;
        public string sPassword;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_SETUPALARM_PARAM
    {
        public uint dwSize;
        public byte byLevel;
        public byte byAlarmInfoType;
        public byte byDeployType;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_ALARMER
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string sDeviceIP;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_TIME
    {
        public uint dwYear, dwMonth, dwDay, dwHour, dwMinute, dwSecond;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_IPADDR
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string sIpV4;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_ACS_EVENT_INFO
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] byCardNo;
        public uint dwEmployeeNo;
        public uint dwAlarmInNo;
        public uint dwAlarmOutNo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_ACS_ALARM_INFO
    {
        public uint dwMajor;
        public uint dwMinor;
        public NET_DVR_TIME struTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] sNetUser;
        public NET_DVR_IPADDR struRemoteHostAddr;
        public NET_DVR_ACS_EVENT_INFO struAcsEventInfo;
        public uint dwPicDataLen;
        public IntPtr pPicData;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_LOG_V30
    {
        public uint dwMajorType;
        public uint dwMinorType;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_XML_CONFIG_INPUT
    {
        public uint dwSize;
        public IntPtr lpRequestUrl;
        public uint dwRequestUrlLen;
        public IntPtr lpInBuffer;
        public uint dwInBufferSize;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_XML_CONFIG_OUTPUT
    {
        public uint dwSize;
        public IntPtr lpOutBuffer;
        public uint dwOutBufferSize;
        public IntPtr lpStatusBuffer;
        public uint dwStatusSize;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_JPEGPARA
    {
        public ushort wPicSize;
        public ushort wPicQuality;
    }

    public static bool NET_DVR_Init() { return true; }

    public static bool NET_DVR_SetLogToFile(int nLogLevel, string strLogDir, bool bAutoDel) { return true; }

    public static bool NET_DVR_Logout_V30(int lUserID) { return true; }

    public static bool NET_DVR_SetDVRConfig(int lUserID, uint dwCommand, int lChannel, IntPtr lpInBuffer, uint dwInBufferSize) { return true; }

    public static bool NET_DVR_GetDVRConfig(int lUserID, uint dwCommand, int lChannel, IntPtr lpOutBuffer, uint dwOutBufferSize, ref uint lpBytesReturned)
    {
        Reader reader = ReaderOf(sessions, lUserID);
        lpBytesReturned = 0;
        if (reader == null || dwCommand != NetSDK.NET_DVR_GET_DEVICECFG_V40)
            return false;
        string serial = "SN" + Regex.Replace(reader.Address, "[^0-9A-Za-z]", "").PadLeft(9, '0');
        lpBytesReturned = Math.Min(SERIALNO_LEN, dwOutBufferSize);
        Marshal.Copy(Encoding.ASCII.GetBytes(serial.PadRight(SERIALNO_LEN, '\0')), 0, lpOutBuffer, (int)lpBytesReturned);
        return true;
    }

    public static bool NET_DVR_STDXMLConfig(int lUserID, ref NET_DVR_XML_CONFIG_INPUT lpInputParam, ref NET_DVR_XML_CONFIG_OUTPUT lpOutputParam)
    {
        Reader reader = ReaderOf(sessions, lUserID);
        string reply = "";
        if (reader != null)
        {
            string request = Marshal.PtrToStringAnsi(lpInputParam.lpRequestUrl, (int)lpInputParam.dwRequestUrlLen);
            string body = lpInputParam.lpInBuffer == IntPtr.Zero ? "" : Marshal.PtrToStringAnsi(lpInputParam.lpInBuffer, (int)lpInputParam.dwInBufferSize);
            lock (reader)
                reply = reader.Answer(request, body);
        }
        byte[] bytes = Encoding.Default.GetBytes(reply + "\0");
        Marshal.Copy(bytes, 0, lpOutputParam.lpOutBuffer, Math.Min(bytes.Length, (int)lpOutputParam.dwOutBufferSize));
        return reader != null;
    }

    public static bool NET_DVR_CaptureJPEGPicture(int lUserID, int lChannel, ref NET_DVR_JPEGPARA lpJpegPara, string sPicFileName)
    {
        try
        {
            // Saves a blank 640 by 480 picture whatever the session or channel, unlike the SDK,
            // which captures from the device.
            using (Bitmap blank = new Bitmap(640, 480))
                blank.Save(sPicFileName, ImageFormat.Jpeg);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static int NET_DVR_StartRemoteConfig(int lUserID, uint dwCommand, IntPtr lpInBuffer, int dwInBufferLen, Delegate cbStateCallback, IntPtr pUserData)
    {
        Reader reader = ReaderOf(sessions, lUserID);
        if (reader == null)
            return -1;
        int handle = Interlocked.Increment(ref lastRemoteConfig);
        lock (readers)
            remoteConfigs[handle] = reader;
        return handle;
    }

    public static bool NET_DVR_StopRemoteConfig(int lHandle) { return true; }

    public static bool NET_DVR_RemoteControl(int lUserID, uint dwCommand, IntPtr lpInBuffer, uint dwInBufferSize) { return true; }

    /// <summary>
    /// Always 0 in this stub, unlike the SDK, which reports the last error's code.
    /// </summary>
    public static uint NET_DVR_GetLastError() { return 0; }

    public static int NET_DVR_Login_V30(string sDVRIP, int wDVRPort, string sUserName, string sPassword, ref NET_DVR_DEVICEINFO_V30 lpDeviceInfo)
    {
        return Login(sDVRIP);
    }

    public static int NET_DVR_Login_V40(ref NET_DVR_USER_LOGIN_INFO pLoginInfo, ref NET_DVR_DEVICEINFO_V40 lpDeviceInfo)
    {
        return Login(pLoginInfo.sDeviceAddress);
    }

    public static bool NET_DVR_Logout(int iUserID) { return true; }

    /// <summary>
    /// Hands back the session number as the alarm handle and never fails.
    /// </summary>
    public static int NET_DVR_SetupAlarmChan_V41(int lUserID, ref NET_DVR_SETUPALARM_PARAM lpSetupParam) { return lUserID; }

    /// <summary>
    /// The callback is dropped, so no alarm or access event ever arrives.
    /// </summary>
    public static bool NET_DVR_SetDVRMessageCallBack_V50(int iIndex, MSGCallBack fMessageCallBack, IntPtr pUser)
    {
        return true;
    }
}
