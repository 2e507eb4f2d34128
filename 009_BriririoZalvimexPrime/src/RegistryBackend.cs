/*
 * Reads, writes and deletes values and keys under the local-machine hive through the managed
 * Registry API, and saves or restores subtrees to and from files through native advapi32 calls.
 * Each managed method opens the subkey afresh, acts on it and closes it, so no handle or state is
 * shared between calls. Readers throw BriririoException when the path is missing, while writers
 * create the path with CreateKey and then reopen it for writing. The typed getters are casts over
 * GetValue or GetValueNames. SaveKey and RestoreKey open a native handle with RegOpenKeyEx, hand
 * it to the save or restore call, and release it in a finally block.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Briririo.Zalvimex.Prime
{
    public class RegistryBackend
    {
        /// <summary>
        /// Flag values passed unchanged as the format argument of RegRestoreKey; values are powers
        /// of two so they can be combined.
        /// </summary>
        public enum RESTORE_KEY_FORMAT : uint
        {
            REG_WHOLE_HIVE_VOLATILE = 0x0001,
            REG_REFRESH_HIVE = 0x0002,
            REG_NO_LAZY_FLUSH = 0x0004,
            REG_FORCE_RESTORE = 0x0008,
        }

        /// <summary>
        /// Flag values passed unchanged as the format argument of RegSaveKeyEx by SaveKey.
        /// </summary>
        public enum SAVED_KEY_FORMAT : uint
        {
            REG_STANDARD_FORMAT = 0x0001,
            REG_LATEST_FORMAT = 0x0002,
            REG_NO_COMPRESSION = 0x0004,
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegCloseKey(
            IntPtr hKey);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegOpenKeyEx(
            uint hKey,
            string subKey,
            uint options,
            int sam,
            out IntPtr phkResult);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int RegSaveKeyEx(
            IntPtr hKey,
            string sFile,
            IntPtr SecurityDescriptor,
            SAVED_KEY_FORMAT iFormat);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int RegRestoreKey(
            IntPtr hKey,
            string sFile,
            RESTORE_KEY_FORMAT iFormat);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int RegLoadKey(
            uint hKey,
            string lpSubKey,
            string lpFile);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int RegUnLoadKey(
            uint hKey,
            string lpSubKey);

        /// <summary>
        /// Returns the raw boxed value, or null when the key exists but the value name does not;
        /// only a missing key path throws.
        /// </summary>
        public static object GetValue(string path, string valueName)
        {
            RegistryKey rkey = Registry.LocalMachine.OpenSubKey(path);

            if (rkey == null)
            {
                throw new BriririoException(String.Format("Registry Path {0} does not exist.", path));
            }

            object value = rkey.GetValue(valueName);
            rkey.Close();
            return value;
        }

        /// <summary>
        /// Despite its name this reads one value and casts it to string[], so it works only for
        /// multi-string values; a missing value returns null, any other kind throws
        /// InvalidCastException.
        /// </summary>
        public static object[] GetValueNames(string path, string valueName)
        {
            string[] sValues = null;
            RegistryKey rkey = Registry.LocalMachine.OpenSubKey(path);

            if (rkey == null)
            {
                throw new BriririoException(String.Format("Registry Path {0} does not exist.", path));
            }

            sValues = (string[])rkey.GetValue(valueName);
            rkey.Close();
            return sValues;
        }

        /// <summary>
        /// A missing path is created first, because OpenSubKey returns null rather than creating
        /// anything.
        /// </summary>
        public static void SetMultiSzValue(string path, string valueName, object[] value)
        {
            RegistryKey rkey = Registry.LocalMachine.OpenSubKey(path, true);

            if (rkey == null)
            {
                CreateKey(path);

                rkey = Registry.LocalMachine.OpenSubKey(path, true);
            }

            rkey.SetValue(valueName, value, RegistryValueKind.MultiString);
            rkey.Close();
        }

        public static void SetBinary(string path, string valueName, byte[] value)
        {
            RegistryKey rkey = Registry.LocalMachine.OpenSubKey(path, true);

            if (rkey == null)
            {
                CreateKey(path);

                rkey = Registry.LocalMachine.OpenSubKey(path, true);
            }

            rkey.SetValue(valueName, value, RegistryValueKind.Binary);
            rkey.Close();
        }

        /// <summary>
        /// The value is stored as a 32-bit DWord whatever its boxed type, so it must be convertible
        /// to a 32-bit integer.
        /// </summary>
        public static void SetIntValue(string path, string valueName, object value)
        {
            RegistryKey rkey = Registry.LocalMachine.OpenSubKey(path, true);

            if (rkey == null)
            {
                CreateKey(path);

                rkey = Registry.LocalMachine.OpenSubKey(path, true);
            }

            rkey.SetValue(valueName, value, RegistryValueKind.DWord);
            rkey.Close();
        }

        /// <summary>
        /// Without an explicit kind the registry type is inferred from the runtime type, for
        /// example int becomes DWord and string[] becomes MultiString.
        /// </summary>
        public static void SetValue(string path, string valueName, object value)
        {
            RegistryKey rkey = Registry.LocalMachine.OpenSubKey(path, true);

            if (rkey == null)
            {
                CreateKey(path);

                rkey = Registry.LocalMachine.OpenSubKey(path, true);
            }

            rkey.SetValue(valueName, value);
            rkey.Close();
        }

        public static void DeleteValue(string path, string valueName)
        {
            RegistryKey rkey = Registry.LocalMachine.OpenSubKey(path, true);

            if (rkey == null)
            {
                throw new BriririoException(String.Format("Registry Path {0} does not exist.", path));
            }

            // A missing value name makes DeleteValue throw; the empty catch makes deleting an
            // absent value a silent no-op, though a missing key still throws above.
            try
            {
                rkey.DeleteValue(valueName);
            }
            catch (Exception)
            { }
            rkey.Close();
        }

        /// <summary>
        /// Returns only immediate child key names; a key with no subkeys yields an empty array, not
        /// null.
        /// </summary>
        public static string[] GetKeys(string path)
        {
            string[] keyNames = null;
            RegistryKey rkey = Registry.LocalMachine.OpenSubKey(path);

            if (rkey == null)
            {
                throw new BriririoException(String.Format("Registry Path {0} does not exist.", path));
            }

            keyNames = rkey.GetSubKeyNames();
            rkey.Close();
            return keyNames;
        }

        public static string GetStringValue(string path, string valueName)
        {
            // A missing value gives null; a value of a non-string kind throws
            // InvalidCastException.
            return (string)GetValue(path, valueName);
        }

        public static string[] GetMultiSzValue(string path, string valueName)
        {
            return (string[])GetValueNames(path, valueName);
        }

        public static int GetIntegerValue(string path, string valueName)
        {
            // Unboxing needs a boxed int, so only DWord values work; a missing value gives a null
            // that throws on unboxing, and a QWord throws InvalidCastException.
            return (int)GetValue(path, valueName);
        }

        public static byte[] GetBinaryValue(string path, string valueName)
        {
            return (byte[])GetValue(path, valueName);
        }

        public static bool GetBooleanValue(string path, string valueName)
        {
            // Registry values are never stored as bool, so a DWord or string value is converted.
            object value = GetValue(path, valueName);
            // Strings like "True" parse directly; otherwise "0" gives false and "5" gives true,
            // while "abc" throws FormatException from Convert.ToInt32.
            string sValue = value as string;
            if (sValue != null)
            {
                bool bValue;
                if (bool.TryParse(sValue, out bValue))
                    return bValue;
                return Convert.ToInt32(sValue) != 0;
            }
            // A DWord 1 gives true and 0 gives false; a missing value is null, which
            // Convert.ToBoolean turns into false.
            return Convert.ToBoolean(value);
        }

        public static void CreateKey(string path)
        {
            // CreateSubKey opens the key if it already exists and creates any missing intermediate
            // keys, so calling this on an existing path is harmless.
            RegistryKey rkey = Registry.LocalMachine.CreateSubKey(path);

            if (rkey == null)
            {
                throw new BriririoException(String.Format("Unable to create registry path {0}.", path));
            }

            rkey.Close();
        }

        public static void DeleteKey(string path)
        {
            // The existence check keeps DeleteSubKeyTree from throwing on a path that is not
            // there, so deleting an absent key does nothing.
            if (Registry.LocalMachine.OpenSubKey(path) != null)
            {
                Registry.LocalMachine.DeleteSubKeyTree(path);
            }
        }

        public static void SaveKey(string sSubKey, string sFile, SAVED_KEY_FORMAT iFormat)
        {
            // Save the registry key.
            int error = 0;
            IntPtr hKey = IntPtr.Zero;
            try
            {
                // The native open returns its status directly; zero means the handle in hKey is
                // valid.
                error = RegOpenKeyEx(0x80000002, sSubKey, 0, 983103, out hKey);

                if (0 != error)
                    throw new Exception(String.Format("{0}. Defs.RegSaveKey. Unable to open the registry key", System.DateTime.Now));

                error = RegSaveKeyEx(hKey, sFile, IntPtr.Zero, iFormat);

                if (error != 0)
                    throw new Exception(String.Format("{0}. Defs.RegSaveKey. RegSaveKeyEx failed", System.DateTime.Now));
            }
            catch
            {
                error = Marshal.GetLastWin32Error();
                throw new Exception(String.Format("{0}. Defs.RegSaveKey. Unknown error.  Code is {1}", System.DateTime.Now, error));
            }
            finally
            {
                // hKey stays IntPtr.Zero when the open fails, so the handle is closed only when
                // one was actually obtained.
                if (IntPtr.Zero != hKey)
                    RegCloseKey(hKey);
            }
        }

        public static void RestoreKey(string sSubKey, string sFile, RESTORE_KEY_FORMAT iFormat)
        {
            // Restore the registry key.
            IntPtr hKey = IntPtr.Zero;
            try
            {
                int error = RegOpenKeyEx(0x80000002, sSubKey, 0,
                   983103,
                    out hKey);
                if (0 != error)
                    throw new Exception(String.Format("{0}. Defs.RegRestoreKeyEx. Unable to open the registry key", DateTime.Now));

                // The restore writes the file's contents over the subtree rooted at the opened
                // key, with iFormat controlling how the restore is done.
                error = RegRestoreKey(hKey, sFile, iFormat);
                if (error != 0)
                    throw new Exception(String.Format("{0}. Defs.RegRestoreKeyEx. RegRestoreKeyEx failed", DateTime.Now));
            }
            catch
            {
                var error = Marshal.GetLastWin32Error();
                throw new Exception(String.Format("{0}. Defs.RegRestoreKeyEx. Unknown error.  Code is {1}", DateTime.Now, error));
            }
            finally
            {
                if (IntPtr.Zero != hKey) RegCloseKey(hKey);
            }
        }
    }
}
