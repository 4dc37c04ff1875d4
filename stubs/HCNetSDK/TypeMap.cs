// Stand-in for the HikVision SDK demo's TypeMap: writes a log entry's minor type name into a char array.
using System.Collections.Generic;

public class TypeMap
{
    public const uint MINOR_LEGAL_CARD_PASS = 0x01;
    public const uint MINOR_FACE_VERIFY_PASS = 0x4b;

    static readonly Dictionary<uint, string> EventNames = new Dictionary<uint, string>
    {
        { MINOR_LEGAL_CARD_PASS, "MINOR_LEGAL_CARD_PASS" },
        { MINOR_FACE_VERIFY_PASS, "MINOR_FACE_VERIFY_PASS" },
    };

    public static void AlarmMinorTypeMap(CHCNetSDK.NET_DVR_LOG_V30 stLogInfo, char[] csTmp) { Write(null, stLogInfo, csTmp); }

    public static void OperationMinorTypeMap(CHCNetSDK.NET_DVR_LOG_V30 stLogInfo, char[] csTmp) { Write(null, stLogInfo, csTmp); }

    public static void ExceptionMinorTypeMap(CHCNetSDK.NET_DVR_LOG_V30 stLogInfo, char[] csTmp) { Write(null, stLogInfo, csTmp); }

    public static void EventMinorTypeMap(CHCNetSDK.NET_DVR_LOG_V30 stLogInfo, char[] csTmp) { Write(EventNames, stLogInfo, csTmp); }

    static void Write(Dictionary<uint, string> names, CHCNetSDK.NET_DVR_LOG_V30 stLogInfo, char[] csTmp)
    {
        string name;
        if (names == null || !names.TryGetValue(stLogInfo.dwMinorType, out name))
            name = string.Format("0x{0:x}", stLogInfo.dwMinorType);
        name.CopyTo(0, csTmp, 0, System.Math.Min(name.Length, csTmp.Length));
    }
}
