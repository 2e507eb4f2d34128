using System.ServiceProcess;
using EventLoggerLib;

namespace LMServerService
{
    static class Program
    {
        /// <summary>
        /// Event log of the License Manager Server; the monitoring agent reads entries of this source.
        /// </summary>
        public static readonly EventViewerLogger EventLogger = new EventViewerLogger("Briririo", "LicenseManagerServer");

        /// <summary>
        /// Name of the Windows service, used to restart it after an update.
        /// </summary>
        public static string ServiceName = "LMSService";

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase.Run(new ServiceBase[] { new LicenseMgrService() });
        }
    }
}
