namespace FendaRio
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;

    public class Class_Time
    {
        public static void SetTime()
        {
            uint NET_DVR_SET_TIMECFG = 119;  // Operation code for setting device time

            // Create NET_DVR_TIME structure to set the device time, all fields from one reading of the clock
            DateTime now = DateTime.Now;
            CHCNetSDK2.NET_DVR_TIME deviceTime = new CHCNetSDK2.NET_DVR_TIME
            {
                dwYear = (uint)now.Year,
                dwMonth = (uint)now.Month,
                dwDay = (uint)now.Day,
                dwHour = (uint)now.Hour,
                dwMinute = (uint)now.Minute,
                dwSecond = (uint)now.Second
            };

            // Convert NET_DVR_TIME structure to IntPtr
            IntPtr ptrTime = Marshal.AllocHGlobal(Marshal.SizeOf(deviceTime));
            Marshal.StructureToPtr(deviceTime, ptrTime, false);

            // Call the SDK function to set the device time
            bool success = CHCNetSDK2.NET_DVR_SetDVRConfig(
                Class_References.m_UserID,
                NET_DVR_SET_TIMECFG,
                0,  // Channel number (0 for global settings)
                ptrTime,
                (uint)Marshal.SizeOf(deviceTime)
            );


            if (success)
            {
                Console.WriteLine("Date and time successfully updated on the device.");
            }
            else
            {
                Console.WriteLine("Failed to update date and time.");
            }

            // Free the allocated memory
            Marshal.FreeHGlobal(ptrTime);


        }

        public static void SetAllTime()
        {
            foreach (var ip in Class_References.IP_List)
            {
                Console.WriteLine("watter ip's is daar " + ip);

                if (Class_References.m_UserID >= 0)
                {
                    // Logout from current session if already logged in
                    CHCNetSDK2.NET_DVR_Logout(Class_References.m_UserID);
                }

                // Log in to this address, so that its device gets the time
                CHCNetSDK2.NET_DVR_DEVICEINFO_V30 deviceInfo = new CHCNetSDK2.NET_DVR_DEVICEINFO_V30();
                Int16.TryParse(Class_References.hik_port, out short port);
                Class_References.m_UserID = CHCNetSDK2.NET_DVR_Login_V30(ip, port, "admin", Class_References.DevicePW, ref deviceInfo);

                DateTime now = DateTime.Now;

                // Create time structure with current date and time
                CHCNetSDK2.NET_DVR_TIME timeConfig = new CHCNetSDK2.NET_DVR_TIME
                {
                    dwYear = (uint)now.Year,
                    dwMonth = (uint)now.Month,
                    dwDay = (uint)now.Day,
                    dwHour = (uint)now.Hour,
                    dwMinute = (uint)now.Minute,
                    dwSecond = (uint)now.Second
                };

                IntPtr timePtr = Marshal.AllocHGlobal(Marshal.SizeOf(timeConfig));
                Marshal.StructureToPtr(timeConfig, timePtr, false); // Managed to unmanaged conversion

                // NET_DVR_SET_TIMECFG
                uint setTimeCmd = 119;

                if (CHCNetSDK2.NET_DVR_SetDVRConfig(
                    Class_References.m_UserID,  // Login handle
                    setTimeCmd,                 // Command for setting time
                    0,                          // Device time is global, no need to specify channel
                    timePtr,                    // Pointer to time structure
                    (uint)Marshal.SizeOf(timeConfig) // Size of the time structure
                ))
                {
                    Console.WriteLine("Time synced successfully.");
                }
                else
                {
                    Console.WriteLine("Failed to sync time with the device.");
                }

                // Free allocated memory
                Marshal.FreeHGlobal(timePtr);
            }
        }
    }
}
