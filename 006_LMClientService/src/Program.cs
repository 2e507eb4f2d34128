/*
 * Runs the Windows service host. Static fields build a file logger before Main runs: the log path
 * comes from a 64-bit HKLM registry value or the application directory, and the level and size
 * limit come from app settings. Main writes one entry and then hands control to ServiceBase.Run.
 * Static initializers run in textual order, so pathValue is set before log is built.
 */
using System;
using System.ServiceProcess;
using EventLoggerLib;
using System.Diagnostics;
using Serilog;
using System.IO;
using System.Configuration;

namespace LMClientService
{
    static class Program
    {
        public static readonly EventViewerLogger EventLogger = new EventViewerLogger("Briririo", "LicenseManagerClient");
        private static string _baseLogPath = String.Empty;
        public const int minFileSizeLimitBytes = 10000000;
        public const int defaultFileSizeLimitBytes = 100000000;

        /// <summary>
        /// Falls back to LMClient.log in the application directory when the Briririo key is missing; a present key without DebugLogDir
        /// yields just "\LMClient.log".
        /// </summary>
        private static string getFilePath()
        {
			using (Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
			{
				// Registry64 makes this read the 64-bit view even when the process runs as 32-bit.
				Microsoft.Win32.RegistryKey briririoDebugDirKey = hklm.OpenSubKey(@"Software\Briririo");

				if (briririoDebugDirKey != null)
				{
					_baseLogPath = ((string)briririoDebugDirKey.GetValue("DebugLogDir")) + @"\LMClient.log";
				}
				else
				{
					_baseLogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LMClient.log");
				}
			}

            return _baseLogPath;
		}

        private static Serilog.Events.LogEventLevel GetLogLevel()
        {
			// The empty catch turns a configuration read failure into the Verbose default.
			try
            {
                String logLevel = ConfigurationManager.AppSettings["SerilogLevel"];

                // Matching is case-sensitive, so a missing setting (null) or "debug" matches no
                // case and falls through to Verbose.
                switch (logLevel)
                {
                    case "Information": return Serilog.Events.LogEventLevel.Information;
                    case "Verbose": return Serilog.Events.LogEventLevel.Verbose;
                    case "Debug": return Serilog.Events.LogEventLevel.Debug;
                    case "Warning": return Serilog.Events.LogEventLevel.Warning;
                    case "Error": return Serilog.Events.LogEventLevel.Error;
                    case "Fatal": return Serilog.Events.LogEventLevel.Fatal;
                }
            }
            catch
            {
            }

			return Serilog.Events.LogEventLevel.Verbose;
        }

        static string pathValue = getFilePath();

        /// <summary>
        /// When a file reaches the size limit, logging rolls to a new file, and at most 10 files
        /// are kept.
        /// </summary>
        public static Serilog.Core.Logger log = new LoggerConfiguration()
            .WriteTo.File(pathValue, GetLogLevel(), outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
            fileSizeLimitBytes: GetFileSize(), rollOnFileSizeLimit: true, retainedFileCountLimit: 10)
            .CreateLogger();

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            log.Information("Entered the main function");
            // Blocks until the service stops.
            ServiceBase.Run(new ServiceBase[] { new LMClientService() });
        }

        /// <summary>
        /// Gets file size for the log given
        /// </summary>
        private static long GetFileSize()
        {
            // Convert.ToInt64 throws on non-numeric text, and because this runs while log is
            // initialized, that exception surfaces from the static initializer.
            long fileSizeLimitBytes = !string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["FileSizeLimitBytes"])
                ? System.Convert.ToInt64(System.Configuration.ConfigurationManager.AppSettings["FileSizeLimitBytes"])
                : defaultFileSizeLimitBytes;

            // For example, a setting of "5000" is raised to 10000000 bytes, while an empty setting
            // gives 100000000.
            if (fileSizeLimitBytes < minFileSizeLimitBytes)
            {
                fileSizeLimitBytes = minFileSizeLimitBytes;
            }

            return fileSizeLimitBytes;

        }
    }
}
