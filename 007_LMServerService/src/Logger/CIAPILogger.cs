/*
 * Builds a Serilog file logger for GfcCIAPI.log on demand. Instance hands out one lazily created
 * object, and Init must run once before the public log field is used, since log stays null until
 * then. Init combines the folder from GetFASTLogDir, the minimum level from GetLogLevel and the
 * size cap from GetFileSize into one rolling file sink.
 */
using System;
using Microsoft.Win32;
using System.Configuration;
using Serilog; //Serilog
using Serilog.Core;
using Serilog.Events;

namespace LMServerService.Logger
{
    class CIAPILogger
    {
        /// <summary>
        /// Per-file byte bounds. A configured FileSizeLimitBytes below 10,000,000 is raised to it,
        /// and 100,000,000 is used when nothing is configured.
        /// </summary>
        public const int minFileSizeLimitBytes = 10000000;
        public const int defaultFileSizeLimitBytes = 100000000;

        /// <summary>
        /// In its default mode, Lazy&lt;T&gt; runs the constructor once even when several threads
        /// read Instance at the same time.
        /// </summary>
        private static readonly Lazy<CIAPILogger> LazyInstance =
            new Lazy<CIAPILogger>(() => new CIAPILogger());

        public Serilog.Core.Logger log; //Serilog
        private string _logFileName = "GfcCIAPI.log";
        private string _lmsLogDirectory = "LMDebug";
        public static CIAPILogger Instance
        {
            get
            {
                return LazyInstance.Value;
            }
        }
        private CIAPILogger()
        {

        }

        /// <summary>
        /// Returns the DebugLogDir registry value, or the default when the key, the value or the
        /// read is missing, and makes sure the LMDebug subfolder under that base exists.
        /// </summary>
        private string GetFASTLogDir()
        {
            string basePath = @"C:\Program Files\BriririoFAST\FASTDebugLogs";  // Default path

            try
            {
                using (RegistryKey keyStore = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    RegistryKey key = keyStore.OpenSubKey(@"Software\Briririo");
                    if (key != null)
                    {
                        basePath = (string)key.GetValue("DebugLogDir");
                        if (string.IsNullOrWhiteSpace(basePath))
                        {
                            basePath = @"C:\Program Files\BriririoFAST\FASTDebugLogs";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On a registry error basePath keeps the default, because the cast result is only
                // assigned after a successful read.
                Program.EventLogger.WriteToLog("[FileLogger] Error while fetching the FAST log directory. System Error: \n" + ex.Message, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.Utility, EventLoggerLib.EventIdType.Utility);
            }

            string serilogDirectory = basePath + @"\" + _lmsLogDirectory;
            if (!System.IO.Directory.Exists(serilogDirectory))
            {
                System.IO.Directory.CreateDirectory(serilogDirectory);
            }
            return basePath;
        }

        private LogEventLevel GetLogLevel()
        {
            try
            {
                string lvl = ConfigurationManager.AppSettings["SerilogLevel"];
                // Matching is case-sensitive, so "information", a missing key or any other text
                // falls through to Verbose, which lets every event through.
                switch (lvl)
                {
                    case "Information": return LogEventLevel.Information;
                    case "Verbose": return LogEventLevel.Verbose;
                    case "Debug": return LogEventLevel.Debug;
                    case "Warning": return LogEventLevel.Warning;
                    case "Error": return LogEventLevel.Error;
                    case "Fatal": return LogEventLevel.Fatal;
                }
            }
            catch { }

            //default
            return LogEventLevel.Verbose;
        }

        public void Init()
        {
            string fastLogDir = GetFASTLogDir();
            string logFile = fastLogDir + @"\" + _logFileName;

            // rollOnFileSizeLimit starts a new numbered file when the cap is reached, and
            // retainedFileCountLimit keeps the ten newest. {Level:u3} prints a three-letter
            // upper-case level such as INF.
            log = new LoggerConfiguration()
                .WriteTo.File(logFile, restrictedToMinimumLevel: GetLogLevel(),
                                      outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                                      fileSizeLimitBytes: GetFileSize(), rollOnFileSizeLimit: true, retainedFileCountLimit:10)

                .CreateLogger();
        }

        private static long GetFileSize()
        {
            // Convert.ToInt64 throws on non-numeric text, and Init does not catch it. Example:
            // "5000000" is raised to 10000000, and an unset key gives 100000000.
            long fileSize = (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["FileSizeLimitBytes"]))
                            ? Convert.ToInt64(ConfigurationManager.AppSettings["FileSizeLimitBytes"])
                            : defaultFileSizeLimitBytes;

            if (fileSize < minFileSizeLimitBytes)
            {
                fileSize = minFileSizeLimitBytes;
            }

            return fileSize;
        }
    }
}
