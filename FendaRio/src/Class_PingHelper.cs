using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace FendaRio
{
    public class Class_PingHelper
    {

        /// <summary>
        /// Returns true only on an ICMP Success within one second. Timeouts, bad addresses and
        /// exceptions all return false.
        /// </summary>
        public static async Task<bool> IsIpAvailableAsync(string ipAddress)
        {
            try
            {
                using (var ping = new Ping())
                {
                    var reply = await ping.SendPingAsync(ipAddress, 1000); // 1 second timeout
                    return reply.Status == IPStatus.Success;
                }
            }
            catch (Exception)
            {
                // An exception was thrown so the IP address is probably not reachable.
                return false;
            }
        }
    }
}
