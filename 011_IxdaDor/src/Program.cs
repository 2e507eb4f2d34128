/*
 * Entry point of the IxdaDor Windows service and home of its shared logging: a general log and a
 * file-process log, both Serilog file loggers, share one level switch and a log folder read from
 * the registry. Static field initializers run in textual order, so levelSwitch and logDir are set
 * before the loggers that use them are built; moving those fields below the loggers would build
 * them with a null switch and folder. Main writes to the log, starts watching the app's config
 * file, and then hands control to the service host.
 */
global using LMServerService.Models;
global using IxdaDor.Models;
using System;
using System.Configuration;
using System.ServiceProcess;
using EventLoggerLib;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace IxdaDor
{
    static class Program
    {
        public static readonly EventViewerLogger EventLogger = new EventViewerLogger("Briririo", "IxdaDor");

        /// <summary>
        /// Shared by both loggers; ConfigFileMonitor changes it when serilog:minimum-level is edited.
        /// </summary>
        public static LoggingLevelSwitch levelSwitch = new LoggingLevelSwitch(GetLogLevel());

        static string logDir = getLogDir();

        /// <summary>
        /// Rolls to a new file at 100,000,000 bytes and keeps at most 10 files, so this log takes
        /// about 1 GB of disk at most; the file-process log below uses the same limits but has no
        /// {Exception} in its template, so exceptions passed to it are not written.
        /// </summary>
        public static Logger log = new LoggerConfiguration()
            .MinimumLevel.ControlledBy(levelSwitch)
            .WriteTo.File(logDir + @"\IxdaDor.log", outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
            fileSizeLimitBytes: 100000000, rollOnFileSizeLimit: true, retainedFileCountLimit: 10)
            .CreateLogger();

        /// <summary>
        /// Log of the pre-population jobs that ran and the files they fetched.
        /// </summary>
        public static Logger fileProcessLog = new LoggerConfiguration()
            .MinimumLevel.ControlledBy(levelSwitch)
            .WriteTo.File(logDir + @"\IxdaDorFileProcess.log", outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}",
            fileSizeLimitBytes: 100000000, rollOnFileSizeLimit: true, retainedFileCountLimit: 10)
            .CreateLogger();

        static void Main()
        {
            log.Information("Entered the main function");
            // Started before ServiceBase.Run, because Run blocks until the service stops.
            ConfigFileMonitor.BeginConfigFilesMonitor(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            ServiceBase.Run(new ServiceBase[] { new IxdaDorService() });
        }

        private static string getLogDir()
        {
            // Registry64 reads the 64-bit view even from a 32-bit process.
            using (Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
            {
                // A missing Software\Briririo key gives null through ?., which, like an empty or
                // blank value, falls back to the default folder.
                string dir = (string)hklm.OpenSubKey(@"Software\Briririo")?.GetValue("DebugLogDir");
                return string.IsNullOrWhiteSpace(dir) ? @"C:\Program Files\BriririoFAST\FASTDebugLogs" : dir;
            }
        }

        private static LogEventLevel GetLogLevel()
        {
            // Read once, when the class initialises; the match is exact and case-sensitive, so
            // "Error", "Fatal", "debug", a missing key or any other text all give Information.
            switch (ConfigurationManager.AppSettings["serilog:minimum-level"])
            {
                case "Verbose": return LogEventLevel.Verbose;
                case "Debug": return LogEventLevel.Debug;
                case "Warning": return LogEventLevel.Warning;
                default: return LogEventLevel.Information;
            }
        }
    }
}
