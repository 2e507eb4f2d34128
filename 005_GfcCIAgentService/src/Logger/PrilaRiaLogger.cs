using Microsoft.Win32;
using System;
using System.Configuration;
using Serilog;
using Serilog.Events;

namespace GfcCIAgentService
{
    /// <summary>
    /// The service's Serilog file logger (GfcCIAPI.log under DebugLogDir), as 007's CIAPILogger
    /// writes it. Singleton; log stays null until Init has run.
    /// </summary>
    class PrilaRiaLogger
    {
        public const int minFileSizeLimitBytes = 10000000;
        public const int defaultFileSizeLimitBytes = 100000000;

        private static readonly Lazy<PrilaRiaLogger> LazyInstance =
            new Lazy<PrilaRiaLogger>(() => new PrilaRiaLogger());

        public Serilog.Core.Logger log;
        private string _logFileName = "GfcCIAPI.log";
        private string _lmsLogDirectory = "LMDebug";

        public static PrilaRiaLogger Instance
        {
            get
            {
                return LazyInstance.Value;
            }
        }

        private PrilaRiaLogger()
        {
        }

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

            log = new LoggerConfiguration()
                .WriteTo.File(logFile, restrictedToMinimumLevel: GetLogLevel(),
                                      outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                                      fileSizeLimitBytes: GetFileSize(), rollOnFileSizeLimit: true, retainedFileCountLimit: 10)
                .CreateLogger();
        }

        private static long GetFileSize()
        {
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
