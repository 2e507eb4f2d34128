using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using FTLSummaryGenerator;
using Microsoft.Win32;

namespace GfcCIAgentService
{
    /// <summary>
    /// Facts about this node that the global tags and the collectors need.
    /// </summary>
    public static class CommonHelpers
    {
        private const string REGKEY_BRIRIRIO = @"Software\Briririo";
        private const string REGKEY_LICENSE_SERVER = @"Software\Briririo\LicenseServer";
        private const string REGKEY_TUM_SERVER_DB = @"Briririo\Tum\Client\Serverdb";
        private const string REGKEY_TAFS = @"Briririo\Tafs";

        /// <summary>
        /// True when this node hosts the licence server (its key HKLM\Software\Briririo\LicenseServer exists).
        /// </summary>
        public static bool IsLMSConfigured()
        {
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey lmsKey = hklm.OpenSubKey(REGKEY_LICENSE_SERVER))
            {
                return lmsKey != null;
            }
        }

        /// <summary>
        /// The cores this edge is configured to use: one per subkey of TUM's server DB (the fabric ID),
        /// with its IPAddr and the current round-trip time to it.
        /// </summary>
        public static List<ConnectedCores> GetCoresConfiguredToEdge()
        {
            List<ConnectedCores> cores = new List<ConnectedCores>();
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey serverDb = hklm.OpenSubKey(REGKEY_TUM_SERVER_DB))
            {
                if (serverDb == null)
                    return cores;
                foreach (string fabricId in serverDb.GetSubKeyNames())
                {
                    using (RegistryKey core = serverDb.OpenSubKey(fabricId))
                    {
                        string ipAddress = (string)core.GetValue("IPAddr", "");
                        cores.Add(new ConnectedCores { FabricID = fabricId, IPAddress_FQDN = ipAddress, ConnectionLatency = GetNetworkConnectionDelay(ipAddress) });
                    }
                }
            }
            return cores;
        }

        /// <summary>
        /// Round-trip time of one ping in milliseconds, or -1 when no reply comes within a second.
        /// </summary>
        public static int GetNetworkConnectionDelay(string ipAddress)
        {
            using (Ping ping = new Ping())
            {
                PingReply reply = ping.Send(ipAddress, 1000);
                return reply.Status == IPStatus.Success ? (int)reply.RoundtripTime : -1;
            }
        }

        /// <summary>
        /// First IPv4 address of this host that is not loopback, or "" when there is none.
        /// </summary>
        public static string GetLocalIPAddress()
        {
            IPAddress address = Dns.GetHostEntry(Dns.GetHostName()).AddressList
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
            return address == null ? "" : address.ToString();
        }

        public static string GetOSFriendlyName()
        {
            string productName = RegistryHelper.GetRegistryValue(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName") as string;
            return productName ?? Environment.OSVersion.VersionString;
        }

        /// <summary>
        /// The installed GFC version from HKLM\Software\Briririo Version_MAJ.MIN.PATCH.BUILD; "" when not installed.
        /// </summary>
        public static string GetGFCVersion()
        {
            string[] versionValues = { "Version_MAJ", "Version_MIN", "Version_PATCH", "Version_BUILD" };
            return string.Join(".", versionValues.Select(v => RegistryHelper.GetRegistryValue(REGKEY_BRIRIRIO, v) as string).Where(v => v != null));
        }

        /// <summary>
        /// TAFS cache mount point (HKLM\Briririo\Tafs CacheMountPoint), null when not set.
        /// </summary>
        public static string GetCacheMountPoint()
        {
            return RegistryHelper.GetRegistryValue(REGKEY_TAFS, "CacheMountPoint") as string;
        }
    }
}
