// Stand-in for HikVision's device SDK wrapper CHCNetSDK (HCNetSDK.dll), which cannot be had here.
// No device is reached: a login gives a new session id and the other calls succeed, but for the two
// that must read an answer from the device (GetDVRConfig, STDXMLConfig): they fail with an empty reply.
using System;
using System.Runtime.InteropServices;
using System.Threading;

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
        lpBytesReturned = 0;
        return false;
    }

    public static bool NET_DVR_STDXMLConfig(int lUserID, ref NET_DVR_XML_CONFIG_INPUT lpInputParam, ref NET_DVR_XML_CONFIG_OUTPUT lpOutputParam)
    {
        if (lpOutputParam.lpOutBuffer != IntPtr.Zero)
            Marshal.WriteByte(lpOutputParam.lpOutBuffer, 0);
        return false;
    }

    public static bool NET_DVR_CaptureJPEGPicture(int lUserID, int lChannel, ref NET_DVR_JPEGPARA lpJpegPara, string sPicFileName) { return true; }

    public static int NET_DVR_StartRemoteConfig(int lUserID, uint dwCommand, IntPtr lpInBuffer, int dwInBufferLen, Delegate cbStateCallback, IntPtr pUserData)
    {
        return Interlocked.Increment(ref lastRemoteConfig);
    }

    public static bool NET_DVR_StopRemoteConfig(int lHandle) { return true; }

    public static bool NET_DVR_RemoteControl(int lUserID, uint dwCommand, IntPtr lpInBuffer, uint dwInBufferSize) { return true; }

    public static uint NET_DVR_GetLastError() { return 0; }

    public static int NET_DVR_Login_V30(string sDVRIP, int wDVRPort, string sUserName, string sPassword, ref NET_DVR_DEVICEINFO_V30 lpDeviceInfo)
    {
        return Interlocked.Increment(ref lastSession);
    }

    public static int NET_DVR_Login_V40(ref NET_DVR_USER_LOGIN_INFO pLoginInfo, ref NET_DVR_DEVICEINFO_V40 lpDeviceInfo)
    {
        return Interlocked.Increment(ref lastSession);
    }

    public static bool NET_DVR_Logout(int iUserID) { return true; }

    public static int NET_DVR_SetupAlarmChan_V41(int lUserID, ref NET_DVR_SETUPALARM_PARAM lpSetupParam) { return lUserID; }

    public static bool NET_DVR_SetDVRMessageCallBack_V50(int iIndex, MSGCallBack fMessageCallBack, IntPtr pUser)
    {
        return true;
    }
}
