using System;
using Microsoft.Win32;

namespace LMServerService.Helpers
{
    /// <summary>
    /// Writes the storage account of the license server into the registry, under the same NasDB key
    /// the storage configuration route uses. Returns a text that holds "Failed" on failure.
    /// </summary>
    internal class ServerRegistryEntry
    {
        private const string NasDBPath = @"Briririo\tum\Server\NasDB";

        public string CreateRegistryEntries(string storageHost, string account, string key, string share)
        {
            try
            {
                using (var configKey = Registry.LocalMachine.CreateSubKey(NasDBPath + @"\" + storageHost))
                {
                    if (configKey == null)
                    {
                        return "Failed to create the registry key for " + storageHost;
                    }
                    configKey.SetValue("UserName", account);
                    configKey.SetValue("Password", key);
                }
                return "Created registry entries for " + storageHost;
            }
            catch (Exception ex)
            {
                return "Failed to create the registry entries: " + ex.Message;
            }
        }
    }
}
