// Stand-ins for two more of HikVision's wrappers of the same device SDK (HCNetSDK.dll): CHCNetSDK2 and
// NetSDK hand every call on to the CHCNetSDK stand-in; NetSDK adds the card and face structures, and
// its card-delete remote config removes the card it is sent from the session's stand-in reader.
using System;
using System.Runtime.InteropServices;
using System.Text;

public class CHCNetSDK2 : CHCNetSDK
{
}

public class NetSDK : CHCNetSDK
{
    public const uint NET_DVR_GET_DEVICECFG_V40 = 1100;

    public enum NET_SDK_REMOTE_CONFIG : uint
    {
        NET_DVR_DEL_CARD = 2560,
        NET_DVR_FACE_PARAM_CTRL_ByReader = 2507
    }

    public enum NET_SDK_CONFIG_STATUS
    {
        NET_SDK_CONFIG_STATUS_SUCCESS = 1000,
        NET_SDK_CONFIG_STATUS_NEED_WAIT,
        NET_SDK_CONFIG_STATUS_FINISH,
        NET_SDK_CONFIG_STATUS_FAILED,
        NET_SDK_CONFIG_STATUS_EXCEPTION
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_DEVICECFG_V40
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = SERIALNO_LEN)]
        public byte[] sSerialNumber;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_CARD_COND
    {
        public uint dwSize;
        public uint dwCardNum;

        public void Init()
        {
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_CARD_SEND_DATA
    {
        public uint dwSize;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] byCardNo;

        public void Init()
        {
            byCardNo = new byte[32];
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_CARD_STATUS
    {
        public uint dwSize;

        public void Init()
        {
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_FACE_PARAM_BYREADER
    {
        public int dwCardReaderNo;
        public byte byClearAllCard;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] byCardNo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DVR_FACE_PARAM_CTRL_ByReader
    {
        public int dwSize;
        public byte byMode;
        public NET_DVR_FACE_PARAM_BYREADER struProcessMode;

        public void Init()
        {
            struProcessMode.byCardNo = new byte[32];
        }
    }

    public static new int NET_DVR_GetLastError()
    {
        return (int)CHCNetSDK.NET_DVR_GetLastError();
    }

    public static int NET_DVR_SendWithRecvRemoteConfig(int lHandle, IntPtr lpInBuff, uint dwInBuffSize, IntPtr lpOutBuff, uint dwOutBuffSize, ref uint dwOutDataLen)
    {
        dwOutDataLen = 0;
        Reader reader = ReaderOf(remoteConfigs, lHandle);
        if (reader == null)
            return (int)NET_SDK_CONFIG_STATUS.NET_SDK_CONFIG_STATUS_EXCEPTION;
        // The input is always read as a card to delete, whatever command opened the handle, while
        // the SDK handles it by that command.
        NET_DVR_CARD_SEND_DATA card = (NET_DVR_CARD_SEND_DATA)Marshal.PtrToStructure(lpInBuff, typeof(NET_DVR_CARD_SEND_DATA));
        lock (reader)
            reader.Cards.Remove(Encoding.UTF8.GetString(card.byCardNo).TrimEnd('\0'));
        return (int)NET_SDK_CONFIG_STATUS.NET_SDK_CONFIG_STATUS_FINISH;
    }
}
