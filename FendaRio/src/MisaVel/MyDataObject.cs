/*
 * Plain data holder with six settable properties and no logic.
 */
using System.Net.Http;
using System.Windows;
namespace MisaVel
{
    public class MyDataObject
    {
        /// <summary>
        /// Sets nothing, so the string properties start null and REFERENCE starts at zero.
        /// </summary>
        public MyDataObject()
        {
        }

        public int REFERENCE { get; set; }
        public string NAME { get; set; }
        public string IP_ADDR { get; set; }
        public string Connection { get; set; }
        public string STATUS { get; set; }
        public string SerialNo { get; set; }

    }
}
