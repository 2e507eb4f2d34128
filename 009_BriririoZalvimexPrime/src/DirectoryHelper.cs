/*
 * Reads product directories and the installed version from the registry and returns them as
 * strings, logging failures instead of throwing. Each direct getter opens HKLM\software\Briririo,
 * or Defs.REGKEY_LK_BASE for the root-directory getter, reads one or more values, and closes the
 * key in finally. getStatsLogDir builds on getDebugLogDir, and getCacheMountpoint hands its read
 * to RegistryBackend.GetStringValue. Logging goes through the static EventLog field WriteEntry,
 * whose name hides the method. So WriteEntry.WriteEntry calls EventLog.WriteEntry on that one
 * shared instance.
 */
namespace Briririo.Zalvimex.Prime
{
    using System;
    using System.Text;
    using Microsoft.Win32;
    using System.Runtime.InteropServices;

    public sealed class DirectoryHelper
    {
        /// <summary>
        /// Gets Debug log directory value.
        /// </summary>
        /// <returns></returns>
        public static string getDebugLogDir()
        {
            RegistryKey OpenKey = null;
            string sLocation =  string.Empty;
            try
            {
                // The single-argument OpenSubKey opens read-only and returns null when the key is
                // missing, which the else branch logs.
                OpenKey = Registry.LocalMachine.OpenSubKey(Defs.WEBCONF_REGPATH_Briririo);
                if (OpenKey != null)
                {
                    // GetValue returns null for a missing value, so this getter can return null
                    // rather than empty. A value that isn't a string throws InvalidCastException,
                    // which the catch absorbs, leaving the empty default.
                    sLocation = (String)OpenKey.GetValue(Defs.WEBCONF_REGPATH_LOGDIR);
                }
                else
                {
                    WriteEntry.WriteEntry(String.Format("{0}. Unable to find the Debug log directory.", DateTime.Now));
                }
            }
            catch (Exception)
            {
                WriteEntry.WriteEntry(String.Format("{0}. Unable to find the Debug log directory.", DateTime.Now));
            }
            finally
            {
                // Closing in finally releases the handle on the success, missing-key and exception
                // paths alike.
                if (OpenKey != null)
                {
                    OpenKey.Close();
                }
            }
            return sLocation;
        }

        /// <summary>
        /// Gets installation directory value.
        /// </summary>
        /// <returns></returns>
        public static string getInstallDir()
        {
            RegistryKey OpenKey = null;
            string InstallDir = "";
            try
            {
                OpenKey = Registry.LocalMachine.OpenSubKey(Defs.WEBCONF_REGPATH_Briririo);
                if (OpenKey != null)
                {
                    // Same pattern as getDebugLogDir. A missing value gives null, and a non-string
                    // value is caught as the "Cast Error" case, returning "".
                    InstallDir = (String)OpenKey.GetValue(Defs.WEBCONF_REGPATH_INSTALLDIR);
                }
                else
                {
                    WriteEntry.WriteEntry(String.Format("{0}. BriririoDirectoriesHelper.getInstallDir. Value does not Exist",DateTime.Now));
                }
            }
            catch
            {
                WriteEntry.WriteEntry(String.Format("{0}. BriririoDirectoriesHelper.getInstallDir. Cast Error.",DateTime.Now));
            }finally
            {
                if (OpenKey != null)
                {
                    OpenKey.Close();
                }
            }
            return InstallDir;
        }

        /// <summary>
        /// Gets Configuration directory value.
        /// </summary>
        /// <returns></returns>
        public static string getConfigDir()
        {
            RegistryKey OpenKey = null;
            string sLocation = string.Empty;
            try
            {
                OpenKey = Registry.LocalMachine.OpenSubKey(Defs.WEBCONF_REGPATH_Briririo);
                if (OpenKey != null)
                {
                    sLocation = (String)OpenKey.GetValue(Defs.WEBCONF_REGPATH_CONFIGDIR);
                }
                else
                {
                    WriteEntry.WriteEntry(String.Format("{0}. BriririoDirectoriesHelper.getConfigDir. Value does not Exist",DateTime.Now));
                }
            }
            catch
            {
                WriteEntry.WriteEntry(String.Format("{0}. BriririoDirectoriesHelper.getConfigDir. CastError.",DateTime.Now));
            }
            finally
            {
                if (OpenKey != null)
                {
                    OpenKey.Close();
                }
            }
            return sLocation;
        }

        /// <summary>
        /// Get the Life keeper root directory
        /// </summary>
        /// <returns></returns>
        public static string getLifeKeeperInstallDir()
        {
            RegistryKey OpenKey = null;
            // Starts as null, not empty, so every failure path of this getter returns null.
            string sLocation = null;
            try
            {
                OpenKey = Registry.LocalMachine.OpenSubKey(Defs.REGKEY_LK_BASE);
                if (OpenKey != null)
                {

                    sLocation = (String)OpenKey.GetValue(Defs.LK_ROOTDIR);
                }
                else
                {
                    WriteEntry.WriteEntry(String.Format("{0}. BriririoDirectoriesHelper.getLifeKeeperInstallDir. Value does not Exist",DateTime.Now));
                }
            }
            catch
            {
                WriteEntry.WriteEntry(String.Format("{0}. BriririoDirectoriesHelper.getLifeKeeperInstallDir. Error is {1}.", DateTime.Now, Marshal.GetLastWin32Error()));
            }
            finally
            {
                if (OpenKey != null)
                {
                    OpenKey.Close();
                }
            }
            return sLocation;
        }

        /// <summary>
        /// Get statslog destination directory / debuglog Site directory
        /// </summary>
        /// <returns>The statslog destination directory</returns>
        public static string getStatsLogDir(string sRole)
        {
            // A null or empty role yields "" without reading the registry.
            if ((null == sRole) || (string.Empty == sRole))
            {
                return string.Empty;
            }

            // getDebugLogDir may return null or "". StringBuilder treats a null string as empty,
            // so both cases reach the length check and return "".
            StringBuilder builder = new StringBuilder(getDebugLogDir());
            if (builder.Length == 0)
            {
                return string.Empty;
            }

            // The separator goes in before the role folder. With a debug dir of "D:\Logs" and role
            // "tda", the result is "D:\Logs\Server".
            builder.Append("\\");

            if (sRole.ToUpper() == "TDA")
            {
                builder.Append("Server");
            }

            // The role check ignores case ("tra" matches). A role other than TDA or TRA still
            // returns the directory with a trailing backslash, such as "D:\Logs\".
            if (sRole.ToUpper() == "TRA")
            {
                builder.Append("Client");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Gets the installed product version.
        /// </summary>
        /// <returns>The version as major.minor.patch.fix-build</returns>
        public static string getPrimeVersion()
        {

            RegistryKey OpenKey = null;
            string sturrentVersion = string.Empty;
            StringBuilder sbLocation = new StringBuilder();
            try
            {
                OpenKey = Registry.LocalMachine.OpenSubKey(Defs.WEBCONF_REGPATH_Briririo);
                if (OpenKey != null)
                {

                    sbLocation.Append((String)OpenKey.GetValue("Version_MAJ"));
                    sbLocation.Append(".");
                    sbLocation.Append((String)OpenKey.GetValue("Version_MIN"));
                    sbLocation.Append(".");
                    sbLocation.Append((String)OpenKey.GetValue("Version_PATCH"));
                    sbLocation.Append(".");
                    sbLocation.Append((String)OpenKey.GetValue("Version_FIX"));
                    sbLocation.Append("-");
                    sbLocation.Append((String)OpenKey.GetValue("Version_BUILD"));

                    // Assigned only after all five reads succeed, so a non-string value anywhere
                    // makes the method return "" and not a partial string.
                    sturrentVersion = sbLocation.ToString();
                }
                else
                {
                    WriteEntry.WriteEntry(String.Format("{0}. DirectoriesHelper.getVersion. Value does not exist", DateTime.Now));
                }
            }
            catch
            {
                WriteEntry.WriteEntry(String.Format("{0}. getVersion. Error {1}",DateTime.Now, Marshal.GetLastWin32Error()));
            }
            finally
            {
                if (OpenKey != null)
                {
                    OpenKey.Close();
                }
            }
            return sturrentVersion;
        }

        /// <summary>
        /// Gets Cache Mount Point value.
        /// </summary>
        /// <returns></returns>
        public static string getCacheMountpoint()
        {
            try
            {
                // Any exception from RegistryBackend is turned into "". What it returns when the
                // value is absent is left to RegistryBackend.
                return Briririo.Zalvimex.Prime.RegistryBackend.GetStringValue(Defs.KEY_CACHEFS, Defs.KEY_CACHEMNTPOINT);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Writes to log "Briririo" on the local machine under source "Zalvimex". It is static, so
        /// every method here shares one instance.
        /// </summary>
        private static System.Diagnostics.EventLog WriteEntry = new System.Diagnostics.EventLog("Briririo", ".", "Zalvimex");
  }
}
