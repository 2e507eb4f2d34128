using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;

namespace RegistryManager
{
    /// <summary>
    /// Registry values of the edge-sync settings (HKLM Briririo\Tum\Client\Sysid, written by the Zalvimex Prime
    /// Remote API) and of the licence server address.
    /// </summary>
    public class RegistryHelper
    {
        private const string SysidKey = @"Briririo\Tum\Client\Sysid";

        public string GetRegistryValue(RegistryKey baseKey, string subKey, string value)
        {
            using (RegistryKey key = baseKey.OpenSubKey(subKey))
            {
                string regValue = (string)key?.GetValue(value);
                return string.IsNullOrWhiteSpace(regValue) ? string.Empty : regValue;
            }
        }

        public string GetMasterIPAddress()
        {
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                return GetRegistryValue(hklm, SysidKey, "MasterIP");
            }
        }

        /// <summary>
        /// This machine's IPv4 address, or an empty string when it has none.
        /// </summary>
        public string GetIPAddress()
        {
            try
            {
                IPAddress ip = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                return ip == null ? string.Empty : ip.ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The licence server address (Software\Briririo\LicenseClient LicenseServer), or null when not set.
        /// </summary>
        public string GetLMSIP()
        {
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                string ip = GetRegistryValue(hklm, @"Software\Briririo\LicenseClient", "LicenseServer");
                return ip == string.Empty ? null : ip;
            }
        }

        /// <summary>
        /// Whether the list of client IPs in the multi-string value holds this IP.
        /// </summary>
        public bool isClientConnected(string subKey, string valueName, string ip)
        {
            return GetClients(subKey, valueName).Contains(ip);
        }

        /// <summary>
        /// Adds an IP to the list of client IPs in the multi-string value.
        /// </summary>
        public bool SetClientIDRegistryValue(string subKey, string valueName, string ip)
        {
            return SetClients(subKey, valueName, GetClients(subKey, valueName).Concat(new[] { ip }).ToArray());
        }

        /// <summary>
        /// Removes an IP from the list of client IPs in the multi-string value.
        /// </summary>
        public bool RemoveRegistryValue(string subKey, string valueName, string ip)
        {
            return SetClients(subKey, valueName, GetClients(subKey, valueName).Where(x => x != ip).ToArray());
        }

        private string[] GetClients(string subKey, string valueName)
        {
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey key = hklm.OpenSubKey(subKey))
            {
                return (key?.GetValue(valueName) as string[]) ?? new string[0];
            }
        }

        private bool SetClients(string subKey, string valueName, string[] clients)
        {
            try
            {
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey key = hklm.CreateSubKey(subKey))
                {
                    key.SetValue(valueName, clients, RegistryValueKind.MultiString);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
