using System;
using System.Management;
using System.Security.Principal;
using System.ServiceProcess;
using Microsoft.Win32;

namespace Briririo.Zalvimex.Prime.ServicesHelper
{
    /// <summary>
    /// Commands sent to a service. SERVICE_RESTART is the name the setup wizard uses for RESTART.
    /// </summary>
    public enum SERVICE_COMMANDS
    {
        START,
        STOP,
        RESTART,
        SERVICE_RESTART = RESTART
    }

    /// <summary>
    /// Service type as the Service Control Manager takes it; SERVICETYPE_NO_CHANGE keeps the current one.
    /// </summary>
    public enum ServiceType : uint
    {
        SERVICETYPE_NO_CHANGE = 0xFFFFFFFF
    }

    /// <summary>
    /// Start type, stored as the Start value of the service's key.
    /// </summary>
    public enum ServiceStartType
    {
        SERVICE_AUTO_START = 2,
        SERVICE_DEMAND_START = 3,
        SERVICE_DISABLED = 4
    }

    /// <summary>
    /// Starts, stops and queries services by name. A failure returns false; the callers decide what
    /// the user sees.
    /// </summary>
    public static class ServiceControl
    {
        private static readonly TimeSpan ServiceTimeout = TimeSpan.FromSeconds(60);

        public static bool SendServiceAction(string sServiceName, SERVICE_COMMANDS command)
        {
            try
            {
                using (ServiceController service = new ServiceController(sServiceName))
                {
                    if (command != SERVICE_COMMANDS.START && service.Status != ServiceControllerStatus.Stopped)
                    {
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, ServiceTimeout);
                    }
                    if (command != SERVICE_COMMANDS.STOP && service.Status != ServiceControllerStatus.Running)
                    {
                        service.Start();
                        service.WaitForStatus(ServiceControllerStatus.Running, ServiceTimeout);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static void StopTumClient()
        {
            SendServiceAction(TUMConstants.PRIME_SERVICE_NAME, SERVICE_COMMANDS.STOP);
        }

        public static void StopTumServer()
        {
            SendServiceAction(TUMConstants.PRIME_SERVICE_NAME, SERVICE_COMMANDS.STOP);
        }

        public static ServiceControllerStatus GetServiceStatus(string sServiceName)
        {
            using (ServiceController service = new ServiceController(sServiceName))
            {
                return service.Status;
            }
        }
    }

    /// <summary>
    /// Configures services through their key under SYSTEM\CurrentControlSet\Services; the account
    /// and its password go through WMI's Win32_Service.Change, which is where Windows keeps them.
    /// </summary>
    public static class ServiceConfig
    {
        private const string SERVICES_KEY = @"SYSTEM\CurrentControlSet\Services\";

        /// <summary>
        /// Sets the start type (the only setting the callers change). Returns false when the service is not installed.
        /// </summary>
        public static bool PrimeConfigureService(string sServiceName, string sUserName, string sUserPassword, string sUserDomain,
            string sPath, string sDisplayName, ServiceType stType, ServiceStartType sstStartType, string sDependencies,
            string sDescription, bool bChangeFailureActions)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SERVICES_KEY + sServiceName, true))
            {
                if (key == null)
                {
                    return false;
                }
                key.SetValue("Start", (int)sstStartType, RegistryValueKind.DWord);
            }
            return true;
        }

        public static void PrimeDeleteService(string sServiceName)
        {
            ServiceControl.SendServiceAction(sServiceName, SERVICE_COMMANDS.STOP);
            RegistryBackend.DeleteKey(SERVICES_KEY + sServiceName);
        }

        public static bool IsExistingUser(string sDomain, string sUser)
        {
            try
            {
                NTAccount account = string.IsNullOrEmpty(sDomain) ? new NTAccount(sUser) : new NTAccount(sDomain, sUser);
                return account.Translate(typeof(SecurityIdentifier)) != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A service is valid to manage when it is listed in the ValidServices value of software\Briririo.
        /// </summary>
        public static bool IsValidService(string sServiceName)
        {
            try
            {
                string[] services = RegistryBackend.GetMultiSzValue(Defs.WEBCONF_REGPATH_Briririo, Defs.REGPATH_VALID_SERVICES);
                return services != null && Array.Exists(services, s => string.Equals(s, sServiceName, StringComparison.OrdinalIgnoreCase));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the account the service runs under; the last four arguments are not used.
        /// </summary>
        public static void ConfigureServiceUser(string sServiceName, string sUser, string sUserPassword, string sUserDomain,
            string sUnused1, string sUnused2, string sUnused3, string sUnused4)
        {
            string sAccount = string.IsNullOrEmpty(sUserDomain) ? @".\" + sUser : sUserDomain + @"\" + sUser;
            using (ManagementObject service = new ManagementObject(string.Format("Win32_Service.Name='{0}'", sServiceName)))
            {
                object[] args = { null, null, null, null, null, null, sAccount, sUserPassword, null, null, null };
                uint result = Convert.ToUInt32(service.InvokeMethod("Change", args));
                if (result != 0)
                {
                    throw new Exception(string.Format("Unable to set the account of service {0}. Error is {1}.", sServiceName, result));
                }
            }
        }

        public static string GetCurrentServiceUser(string sServiceName)
        {
            return (string)RegistryBackend.GetValue(SERVICES_KEY + sServiceName, "ObjectName");
        }
    }
}
