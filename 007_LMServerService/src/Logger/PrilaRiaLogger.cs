/*
 * Provides a lazily created Serilog logger that writes LMServer.log. It has two steps: Instance
 * returns an empty object, then Init must be called before the public log field is used, or log is
 * null. Init takes the folder from the registry, reads the level and size cap from app settings,
 * and builds a file sink that rolls by size.
 */
using Microsoft.Win32;
using System;
using System.Configuration;
using Serilog; //Serilog
using Serilog.Core;
using Serilog.Events;

namespace LMServerService.Logger
{
    class PrilaRiaLogger
    {
        /// <summary>
        /// FileSizeLimitBytes is raised to at least 10,000,000 bytes, and 100,000,000 applies when
        /// the setting is absent or empty.
        /// </summary>
        public const int minFileSizeLimitBytes = 10000000;
        public const int defaultFileSizeLimitBytes = 100000000;

        private static readonly Lazy<PrilaRiaLogger> LazyInstance =
            new Lazy<PrilaRiaLogger>(() => new PrilaRiaLogger());

        public Serilog.Core.Logger log; //Serilog
        private string _logFileName = "LMServer.log"; // Output file name of the Service logging. When update Service Log name convention, should update name here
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

        /// <summary>
        /// Reads DebugLogDir from the 64-bit HKLM view. A missing key, a blank value or a read
        /// error keeps the default base path. The LMDebug subfolder is created if absent, but the
        /// value returned is the base path itself.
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
                Program.EventLogger.WriteToLog("[FileLogger] Error while fetching the FAST log directory. System Error: \n" + ex.Message, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.Utility, EventLoggerLib.EventIdType.Utility);
            }

            string serilogDirectory = basePath + @"\" + _lmsLogDirectory;
            if (!System.IO.Directory.Exists(serilogDirectory))
            {
                // This call sits outside the try, so a failure to create the folder propagates out
                // to Init.
                System.IO.Directory.CreateDirectory(serilogDirectory);
            }
            return basePath;
        }

        /// <summary>
        /// Unrecognized, missing or differently cased SerilogLevel text, or a configuration read
        /// error, yields Verbose.
        /// </summary>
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

            // The template writes a millisecond timestamp with UTC offset, the three-letter level
            // and the message on one line, then any attached exception on the lines that follow.
            log = new LoggerConfiguration()
                .WriteTo.File(logFile, restrictedToMinimumLevel: GetLogLevel(), 
                                      outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                                      fileSizeLimitBytes: GetFileSize(), rollOnFileSizeLimit: true, retainedFileCountLimit:10)

                .CreateLogger();
        }

        /// <summary>
        /// Trace: "20000000" stays 20000000, "1" is raised to 10000000, and non-numeric text throws
        /// FormatException out of Init.
        /// </summary>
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
