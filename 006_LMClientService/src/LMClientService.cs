using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using EventLoggerLib;
using LMClientService.LicenseValidators;
using Microsoft.Win32;

namespace LMClientService
{
    /// <summary>
    /// The License Manager Client service: validates each configured role with the License Manager Server
    /// on a timer and enforces the implicit grace period.
    /// </summary>
    class LMClientService : ServiceBase
    {
        /// <summary>
        /// Registry key written by the licence cmdlets (LicenseServer, CustomerID, IntendedRole).
        /// </summary>
        private const string _licenseClientKey = "Software\\Briririo\\LicenseClient";

        /// <summary>
        /// Registry key that holds the site GUID beside the licence key.
        /// </summary>
        private const string _licenseKey = "Software\\Briririo\\LicenseKey";

        /// <summary>
        /// Port of the License Manager Server, the same for every client of the product.
        /// </summary>
        private const string _serverPort = "443";

        private readonly List<IRoleLicenseValidator> _validators = new List<IRoleLicenseValidator>();

        /// <summary>
        /// The roles' checks run one at a time: they save their grace state to the same exe config file.
        /// </summary>
        private static readonly object _checkLock = new object();

        public LMClientService()
        {
            ServiceName = "LMCService";
        }

        protected override void OnStart(string[] args)
        {
            Program.log.Information("Starting the License Manager Client service.");
            try
            {
                string serverIP, customerID, siteGUID = null;
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (RegistryKey clientKey = hklm.OpenSubKey(_licenseClientKey))
                    {
                        serverIP = clientKey?.GetValue("LicenseServer") as string;
                        customerID = clientKey?.GetValue("CustomerID") as string;
                    }
                    using (RegistryKey siteKey = hklm.OpenSubKey(_licenseKey))
                    {
                        siteGUID = siteKey?.GetValue("siteGUID") as string;
                    }
                }

                // Normal validation frequency in minutes (30 by default); grace mode changes it per role.
                if (!int.TryParse(ConfigurationManager.AppSettings["ExpiryTimerInterval"], out int interval) || interval <= 0)
                {
                    interval = 30;
                }

                foreach (IRoleLicenseValidator validator in new IRoleLicenseValidator[] { new CoreLicenseValidator(), new EdgeLicenseValidator(), new CSGLicenseValidator() })
                {
                    if (!validator.IsRoleConfigured())
                    {
                        continue;
                    }

                    validator.ServerIP = serverIP;
                    validator.ServerPort = _serverPort;
                    validator.CustomerID = customerID;
                    validator.SiteGUID = siteGUID;
                    MutexCache.Map[validator.Role] = new LicenseSignal(validator.Role);
                    validator.LicenseScheduler = new Timer(Validate, validator, Timeout.Infinite, Timeout.Infinite);
                    _validators.Add(validator);
                    Program.log.Information("[{0}] role configured; validating every {1} min(s).", validator.Role, interval);
                    validator.LicenseScheduler.Change(0, interval * 60000);
                }

                if (_validators.Count == 0)
                {
                    Program.log.Warning("No role is configured for this site; nothing to validate.");
                }
            }
            catch (Exception exp)
            {
                Program.EventLogger.WriteToLog("Error starting the License Manager Client service. Error details:\n" + exp.Message,
                                               EventLogEntryType.Error, CategoryType.None, EventIdType.None);
                Program.log.Error("Error starting the License Manager Client service. Error details : {0}", exp.Message);
                throw;
            }
        }

        /// <summary>
        /// Timer callback: one licence check of a role and the action its result calls for.
        /// </summary>
        private static void Validate(object state)
        {
            IRoleLicenseValidator validator = (IRoleLicenseValidator)state;
            lock (_checkLock)
            {
                validator.GetLicenseStatus();
                validator.ExecuteValidateAction();
            }
        }

        protected override void OnStop()
        {
            foreach (IRoleLicenseValidator validator in _validators)
            {
                validator.LicenseScheduler.Dispose();
            }
            _validators.Clear();
            Program.log.Information("Stopped the License Manager Client service.");
        }
    }
}
