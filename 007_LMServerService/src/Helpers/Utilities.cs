using System;
using System.Net;

namespace LMServerService.Helpers
{
    public static class Utilities
    {
        /// <summary>
        /// The last IPv4 address of the host; "localhost" when it has none, "N.A" when the lookup fails.
        /// </summary>
        public static string GetIpv4Address(string hostName)
        {
            string address = "localhost";
            try
            {
                foreach (var a in Dns.GetHostEntry(hostName).AddressList)
                {
                    if (a.AddressFamily.ToString() == "InterNetwork")
                    {
                        address = a.ToString();
                    }
                }
            }
            catch (Exception)
            {
                address = "N.A";
            }

            return address;
        }
    }
}
