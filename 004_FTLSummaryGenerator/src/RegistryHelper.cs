/*
 * Static helpers that read, create and write keys under HKEY_LOCAL_MACHINE in the 64-bit registry
 * view, with each BaseKey given as a path relative to that root; exceptions are passed back to the
 * caller.
 */
using System;
using Microsoft.Win32;
using System.Security.AccessControl;

namespace FTLSummaryGenerator
{
    public class RegistryHelper
    {
        public RegistryHelper()
        {
        }
        public static object GetRegistryValue(string BaseKey, string Value)
        {

            object getBaseKeyValue = null;
            using (RegistryKey registryBaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                try
                {
                    RegistryKey registryBriririoKey = registryBaseKey.OpenSubKey(BaseKey);
                    if (registryBriririoKey != null)
                    {
                        // Stays null when BaseKey is missing or has no value with that name;
                        // otherwise it is the raw object, whose type follows the stored registry
                        // kind.
                        getBaseKeyValue = registryBriririoKey.GetValue(Value);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            return getBaseKeyValue;
        }

        public static bool CreateRegistryKey(string BaseKey, string SubKey)
        {

            using (RegistryKey registryBaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                try
                {
                    // Opening with ReadWriteSubTree and FullControl needs write rights on the key,
                    // and an access failure is rethrown to the caller.
                    RegistryKey registryBriririoKey = registryBaseKey.OpenSubKey(BaseKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
                    if (registryBriririoKey != null)
                    {
                        // CreateSubKey opens the subkey if it already exists; the method still
                        // returns true when BaseKey is absent and nothing is created.
                        registryBriririoKey.CreateSubKey(SubKey, true);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            return true;
        }

        public static bool SetRegistryValue(string BaseKey, string SubKey, object value)
        {

            using (RegistryKey registryBaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                try
                {
                    RegistryKey registryBriririoKey = registryBaseKey.OpenSubKey(BaseKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.SetValue);
                    if (registryBriririoKey != null)
                    {
                        // SubKey is used as the value name and set directly under BaseKey; the
                        // registry kind follows the object type, so an int becomes a DWORD and a
                        // string a REG_SZ.
                        registryBriririoKey.SetValue(SubKey, value);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            return true;
        }

    }
}
