using System;
using System.Diagnostics;
using System.ServiceProcess;
using CommonModules;
using EventLoggerLib;
using LMServerService.AutoUpdater;
using LMServerService.LMSCacher;
using LMServerService.LMSWorkflow;
using LMServerService.Logger;
using Microsoft.Win32;

namespace LMServerService
{
    /// <summary>
    /// The License Manager Server service: serves the REST API on https://+:443/lms/ and runs the
    /// cache sync, the licence update and the auto-update in the background.
    /// </summary>
    class LicenseMgrService : ServiceBase
    {
        public const string ListenerPrefix = "https://+:443/lms/";

        /// <summary>
        /// Registry key that holds the install values of the product, and this server's identifier.
        /// </summary>
        private const string _briririoKey = @"Software\Briririo";

        /// <summary>
        /// Identifier of this License Manager Server (row key of its lmsMaster entry). Made once and
        /// kept under HKLM\Software\Briririo, value LicenseManagerGUID.
        /// </summary>
        public static string LicenseManagerGUID { get; private set; }

        private HttpListenerHost _host;
        private CacherScheduler _cacherScheduler;
        private AutoUpdateScheduler _autoUpdateScheduler;

        public LicenseMgrService()
        {
            ServiceName = Program.ServiceName;
        }

        /// <summary>
        /// Reads the identifier of this server, making and storing it on the first start.
        /// </summary>
        private static void LoadLicenseManagerGUID()
        {
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey key = hklm.CreateSubKey(_briririoKey))
            {
                string guid = key.GetValue("LicenseManagerGUID") as string;
                if (string.IsNullOrWhiteSpace(guid))
                {
                    guid = Guid.NewGuid().ToString();
                    key.SetValue("LicenseManagerGUID", guid);
                }
                LicenseManagerGUID = guid;
            }
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                PrilaRiaLogger.Instance.Init();
                PrilaRiaLogger.Instance.log.Information("[LicenseMgrService] Starting the License Manager Server.");

                LoadLicenseManagerGUID();

                _host = new HttpListenerHost(ListenerPrefix, StartUp.CreateConfiguration());
                _host.Start();
                PrilaRiaLogger.Instance.log.Information("[LicenseMgrService] Listening on {0}.", ListenerPrefix);

                _cacherScheduler = new CacherScheduler();
                _cacherScheduler.Start();

                _autoUpdateScheduler = new AutoUpdateScheduler();
                _autoUpdateScheduler.Start();

                GaldaLorCloudHelperMgr.Instance.InitializeCloudHelperManager();
            }
            catch (Exception ex)
            {
                Program.EventLogger.WriteToLog("Error starting the License Manager Server. Error details:\n" + ex.Message,
                                               EventLogEntryType.Error, CategoryType.Service, EventIdType.ServiceWorker);
                PrilaRiaLogger.Instance.log?.Error(ex, "[LicenseMgrService] Error starting the License Manager Server.");
                throw;
            }
        }

        protected override void OnCustomCommand(int command)
        {
            PrilaRiaLogger.Instance.log.Information("[LicenseMgrService] Custom command [{0}] received.", command);
            CommandCenter.Execute(command);
        }

        protected override void OnStop()
        {
            _autoUpdateScheduler?.Stop();
            _cacherScheduler?.Stop();
            _host?.Stop();
            PrilaRiaLogger.Instance.log.Information("[LicenseMgrService] Stopped the License Manager Server.");
        }
    }
}
