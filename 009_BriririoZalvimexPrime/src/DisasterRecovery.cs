/*
 * Stores disaster-recovery settings (Enabled, FailOver, Primary and Peer) as values of the
 * Briririo\DR key and turns them into a service layout. Every public getter and setter first calls
 * checkAndLoadHive, which mounts the config hive file as HKLM\Briririo when that key is absent,
 * then reads or writes through RegistryBackend. applyDR ties these together. With DR enabled, a
 * pending failover restores configuration by script, promotes the box and clears the flag;
 * otherwise the Primary value picks the primary or standby layout. Service start types and start
 * or stop requests go through ServicesHelper.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.DirectoryServices;
using System.ServiceProcess;

namespace Briririo.Zalvimex.Prime
{
    /// <summary>
    /// Keeps the disaster-recovery flags under HKLM\Briririo\DR in a hive mounted from the config
    /// directory, and switches services between the primary and standby roles.
    /// </summary>
    public class DisasterRecovery : IDisasterRecovery
    {
        /// <summary>
        /// Name of the sync service. Both roles set it to auto-start, and startService starts it on
        /// request.
        /// </summary>
        private const string CONFIG_SYNCH_SERVICE = "BriririoDRSynchService";

        private enum RegistryAccess
        {
            STANDARD_RIGHTS_ALL = 0x001F0000,
            KEY_QUERY_VALUE = 0x0001,
            KEY_SET_VALUE = 0x0002,
            KEY_CREATE_SUB_KEY = 0x0004,
            KEY_ENUMERATE_SUB_KEYS = 0x0008,
            KEY_NOTIFY = 0x0010,
            KEY_CREATE_LINK = 0x0020,
            KEY_ALL_ACCESS = 0x000F003F,
        }

        /// <summary>
        /// Win32 RegLoadKey mounts a hive file as a subkey of a predefined root. It returns 0 on
        /// success and otherwise a Win32 error code, which checkAndLoadHive puts in its exception.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern int RegLoadKey(
            uint hKey,
            string lpSubKey,
            string lpFile);

        private EventLog m_log = new EventLog("Briririo", ".", "Zalvimex");
        /// <summary>
        /// One-shot request set by deleteLeasesdb and cleared by ProcessLeasesDB before it deletes
        /// the open-handles file.
        /// </summary>
        private bool flgDeleteLeasesdb = false;
        private const int SYNCHRONIZE = 0x100000;

        private const UInt32 HKEY_LOCAL_MACHINE = 0x80000002;

        private const UInt64 REG_FORCE_RESTORE = 0x00000008L;

        public void setEnabled(bool bVal)
        {
            if (!checkAndLoadHive())
            {
                throw new Exception("Could not load hive");
            }

            // Creating the key before SetValue gives the first write on a freshly mounted hive a
            // key to land in.
            RegistryBackend.CreateKey(@"Briririo\DR");

            // Booleans are stored as integers, true as 1 and false as 0, and the getters treat
            // only 1 as true.
            int intVal = 0;
            if (bVal)
            {
                intVal = 1;
            }
            RegistryBackend.SetValue(@"Briririo\DR", "Enabled", intVal);
        }

        public void setFailOver(bool bVal)
        {
            if (!checkAndLoadHive())
            {
                throw new Exception("Could not load hive");
            }
            RegistryBackend.CreateKey(@"Briririo\DR");

            int intVal = 0;
            if (bVal)
            {
                intVal = 1;
            }
            RegistryBackend.SetValue(@"Briririo\DR", "FailOver", intVal);
        }

        public bool getFailOver()
        {
            bool failOver = false;
            if (!checkAndLoadHive())
            {
                throw new Exception("Could not load hive");
            }
            try
            {
                // A missing or non-integer value makes the read or the cast throw, and the empty
                // catch then returns false. Any value other than 1 therefore reads as not failed
                // over.
                if ((int)RegistryBackend.GetValue(@"Briririo\DR", "FailOver") == 1)
                {
                    return true;
                }
                return false;
            }
            catch { }
            return failOver;
        }

        public bool getEnabled()
        {
            bool enabled = false;
            checkAndLoadHive();
            try
            {
                // Same rule as getFailOver: only an integer 1 yields true, and a missing value or
                // a failed cast falls back to false.
                if ((int)RegistryBackend.GetValue(@"Briririo\DR", "Enabled") == 1)
                {
                    return true;
                }
            }
            catch { }
            return enabled;
        }

        public void setPrimary(bool bVal)
        {
            if (!checkAndLoadHive())
            {
                throw new Exception("Could not load hive");
            }
            RegistryBackend.CreateKey(@"Briririo\DR");
            int intVal = 0;
            if (bVal)
            {
                intVal = 1;
            }
            RegistryBackend.SetValue(@"Briririo\DR", "Primary",intVal);
        }

        public bool getPrimary()
        {
            bool primary = false;
            if (!checkAndLoadHive())
            {
                throw new Exception("Could not load hive");
            }
            try
            {
                if ((int)RegistryBackend.GetValue(@"Briririo\DR", "Primary") == 1)
                {
                    return true;
                }
                return false;
            }
            catch { }
            return primary;
        }

        public void setPeer(string sVal)
        {
            if (!checkAndLoadHive())
            {
                throw new Exception("Could not load hive");
            }
            RegistryBackend.CreateKey(@"Briririo\DR");
            // The peer name is stored exactly as given, and getPeer reads it back through a string
            // cast.
            RegistryBackend.SetValue(@"Briririo\DR", "Peer", sVal);
        }

        public string getPeer()
        {
            string peer = String.Empty;
            if (!checkAndLoadHive())
            {
                throw new Exception("Could not load hive");
            }
            try
            {
                // If the read throws, the empty default is returned.
                peer = (string)RegistryBackend.GetValue(@"Briririo\DR", "Peer");
            }
            catch { }
            return peer;
        }

        public void startService()
        {
            // This is the one place where a failed start request becomes an exception. The role
            // switches below do not turn the result of their start and stop calls into errors.
            if (!ServicesHelper.ServiceControl.SendServiceAction(CONFIG_SYNCH_SERVICE,
                                                                 ServicesHelper.SERVICE_COMMANDS.START))
            {
                throw new Exception("Unable to start ConfigSynchService.");
            }
        }
        public void applyDR()
        {
            if(!checkAndLoadHive())
            {
                throw new Exception("Could not load hive");
            }
            // When DR is disabled, applyDR changes nothing. Example: Enabled=1, FailOver=0 and
            // Primary=0 make the box standby, while FailOver=1 wins over any Primary value.
            if (isDREnabled())
            {
                if (getFailOver())
                {
                    // Restore runs before promotion so the services start on the restored
                    // configuration. If either step throws, setFailOver(false) is skipped and the
                    // next applyDR repeats the failover.
                    restoreConfiguration();
                    makeTheBoxPrimary();
                    // Clearing the flag makes later calls fall through to the Primary value
                    // instead of restoring again.
                    setFailOver(false);
                }
                else if (getPrimary())
                {
                    makeTheBoxPrimary();
                }
                else
                {
                    makeTheBoxSecondary();
                }
            }
        }

        public void deleteLeasesdb( bool bVal ) {
            flgDeleteLeasesdb = bVal;
        }

        public bool isActive()
        {
            // The box counts as active exactly when TService reports Running. Any other state,
            // including the pending ones, gives false.
            ServiceControllerStatus status = ServicesHelper.ServiceControl.GetServiceStatus("TService");
            if (ServiceControllerStatus.Running == status)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the same Enabled value as getEnabled, with the same default of false.
        /// </summary>
        private bool isDREnabled()
        {
            //Some default values
            bool enabled = false;
            //read the prime's hive
            checkAndLoadHive();
            try
            {
                if ((int)RegistryBackend.GetValue(@"Briririo\DR", "Enabled") == 1)
                {
                    return true;
                }
            }
            catch { }
            return enabled;
        }

        private long makeTheBoxPrimary()
        {
            // All three services are set to auto-start before any of them is started, so a
            // configuration failure throws before anything runs.
            if (!ServicesHelper.ServiceConfig.PrimeConfigureService("TFASTDRV", null, null, null, null, null,
                                ServicesHelper.ServiceType.SERVICETYPE_NO_CHANGE,
                                ServicesHelper.ServiceStartType.SERVICE_AUTO_START, null, null, false))
            {
                throw new Exception("Unable to configure TFASTDRV");
            }

            if (!ServicesHelper.ServiceConfig.PrimeConfigureService("TService", null, null, null, null, null,
                                ServicesHelper.ServiceType.SERVICETYPE_NO_CHANGE,
                                ServicesHelper.ServiceStartType.SERVICE_AUTO_START, null, null, false))
            {
                throw new Exception("Unable to configure GFC User Module");
            }

            if (!ServicesHelper.ServiceConfig.PrimeConfigureService(CONFIG_SYNCH_SERVICE, null, null, null, null, null,
                                ServicesHelper.ServiceType.SERVICETYPE_NO_CHANGE,
                                ServicesHelper.ServiceStartType.SERVICE_AUTO_START, null, null, false))
            {
                throw new Exception("Unable to configure GFCDRSynchService");
            }

            // The sync service is started before TService. The returned flags are not checked, so
            // only configuration failures throw from this method.
            ServicesHelper.ServiceControl.SendServiceAction(CONFIG_SYNCH_SERVICE, ServicesHelper.SERVICE_COMMANDS.START);
            ServicesHelper.ServiceControl.SendServiceAction("TService", ServicesHelper.SERVICE_COMMANDS.START);

            return 0;
        }

        private long makeTheBoxSecondary()
        {
            //Stop and start your services
            if (!ServicesHelper.ServiceConfig.PrimeConfigureService("TService", null, null, null, null, null,
                                ServicesHelper.ServiceType.SERVICETYPE_NO_CHANGE,
                                ServicesHelper.ServiceStartType.SERVICE_DEMAND_START, null, null, false))
            {
                throw new Exception("Unable to configure GFC User Module");
            }

            if (!ServicesHelper.ServiceConfig.PrimeConfigureService(CONFIG_SYNCH_SERVICE, null, null, null, null, null,
                                ServicesHelper.ServiceType.SERVICETYPE_NO_CHANGE,
                                ServicesHelper.ServiceStartType.SERVICE_AUTO_START, null, null, false))
            {
                throw new Exception("Unable to configure GFCDRSynchService");
            }

            // With TService now demand-start, stopping it also keeps it from starting again at
            // boot.
            ServicesHelper.ServiceControl.SendServiceAction("TService", ServicesHelper.SERVICE_COMMANDS.STOP);
            ServicesHelper.ServiceControl.SendServiceAction(CONFIG_SYNCH_SERVICE, ServicesHelper.SERVICE_COMMANDS.START);

            return 0;
        }

        //config from the primary box:
        private void restoreConfiguration()
        {
            try
            {
                StringBuilder cmd = new StringBuilder();
                string nPath = DirectoryHelper.getConfigDir();

                Process proc = new Process();
                proc.StartInfo.RedirectStandardOutput = false;
                proc.StartInfo.RedirectStandardError = false;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.UseShellExecute = false;

                // Cabinet.bat runs with argument "2" in a hidden process. The call waits for it to
                // exit, so makeTheBoxPrimary begins only after the restore has finished.
                // Launch failures throw.
                cmd.Append(string.Format(@"{0}\config\Cabinet.bat", nPath));
                proc.StartInfo.FileName = cmd.ToString();
                proc.StartInfo.Arguments = "2";
                proc.Start();
                proc.WaitForExit();
                cmd.Remove(0, cmd.Length);
            }
            catch (Exception ex)
            {
                // Wrapping adds a timestamp and keeps the original exception as the inner one.
                // applyDR then stops before makeTheBoxPrimary, so FailOver stays 1.
                throw new Exception(String.Format("{0}. DisasterRecovery.restoreConfiguration. Unable to run the restore script, error is {1}.",
                                                    DateTime.Now, ex.Message), ex);
            }
        }

        //do the simple thing of deleting the leasesdb file here
        private void ProcessLeasesDB()
        {
            long errorCode = 0;
            string nPath = DirectoryHelper.getConfigDir();

            // The flag is cleared before the delete, so a failed delete is not retried on the next
            // call unless deleteLeasesdb sets the flag again.
            if (flgDeleteLeasesdb)
            {
                flgDeleteLeasesdb = false;
                // With no config directory the request is dropped without any error.
                if (nPath != null && nPath.Length > 0)
                {
                    StringBuilder tStr = new StringBuilder();
                    tStr.Append(nPath);
                    tStr.Append(@"\OpenHandleDB\openhandles.db");
                    System.IO.FileInfo fi = new System.IO.FileInfo(tStr.ToString());
                    try
                    {
                        // FileInfo.Delete does not throw when the file is missing, so only real
                        // delete failures reach the catch.
                        fi.Delete();
                    }
                    catch
                    {
                        // The Win32 last-error value is read here and reported as the error code
                        // in the message.
                        errorCode = Marshal.GetLastWin32Error();
                        throw new Exception(String.Format("{0}. DisasterRecovery.ProcessLeasesDB. Unable to delete openhandles.db file. error is {1}.",
                                                            DateTime.Now, errorCode));
                    }
                }
            }
        }

        /// <summary>
        /// Mounts config\talonconfig.dat at HKLM\Briririo when that key cannot be opened. If it
        /// opens, the hive counts as already loaded. Every path returns true or throws, never
        /// false.
        /// </summary>
        private bool checkAndLoadHive()
        {

            StringBuilder tStr = new StringBuilder();
            Microsoft.Win32.RegistryKey key = null;
            string configDir = DirectoryHelper.getConfigDir();
            // Enable required privileges
            PrimeHelper helper = new PrimeHelper();
            // RegLoadKey needs the backup and restore privileges, so they must be enabled before
            // the hive can be mounted.
            helper.EnablePrivs();
            // Open up a subkey of HKLM
            key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Briririo", true);
            if (key == null)
            {

                // Load in the hive file to the subkey which will mount the hive
                tStr.Append(configDir);
                tStr.Append(@"\config\talonconfig.dat");
                // HKEY_LOCAL_MACHINE is passed as the predefined root handle value, so the file is
                // mounted as HKLM\Briririo.
                int errorCode = RegLoadKey(HKEY_LOCAL_MACHINE, @"Briririo", tStr.ToString());
                if (0 != errorCode)
                {
                    throw new Exception(String.Format("{0}. DisasterRecovery.checkAndLoadHive. Unable to load the hive, error is {1}.",
                                                        DateTime.Now, errorCode));
                }
                else
                {
                    return true;
                }
            }
            key.Close();
            return true;
        }
    }
}
