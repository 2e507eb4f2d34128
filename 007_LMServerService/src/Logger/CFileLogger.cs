/*
 * Appends timestamped text lines to one UTF-8 log file whose folder comes from the 64-bit HKLM
 * registry view. The private constructor runs Initialize, which builds the path, creates the
 * folder, enables the logger and seeds a new file. Trace, Info and Error go through
 * FormatMessageAndLog to WriteLog, and Exception goes to WriteException. Each write opens and
 * closes its own StreamWriter, so no file handle is held between calls. Write and setup failures
 * are caught and reported through Program.EventLogger, so they never reach the caller.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace LMServerService.Logger
{
    public class CFileLogger
    {
        private static CFileLogger _instance;
        /// <summary>
        /// Gates WriteLog. It is set to true once Initialize has done its path setup and set back
        /// to false if Initialize throws, and while it is false WriteLog does nothing.
        /// </summary>
        private bool _isLoggerInit;
        private string _baseLogPath = string.Empty;
        private string _lmsLogDirectory = "LMDebug";
        private string _lmsLogName = "LMServer.log";
        /// <summary>
        /// Millisecond-precision timestamp pattern used as the prefix of each line.
        /// </summary>
        private string _datetimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
        /// <summary>
        /// Built as base\LMDebug\LMServer.log, and left empty when the registry key is absent.
        /// </summary>
        private string _logFilePath = string.Empty;

        public static CFileLogger Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Only TRACE, INFO and ERROR get a tag in FormatMessageAndLog, and the other members fall
        /// into its default branch.
        /// </summary>
        [Flags]
        enum LogLevel
        {
            TRACE = 0x0000000,
            INFO = 0x00000001,
            DEBUG = 0x00000002,
            WARNING = 0x00000003,
            ERROR = 0x00000004,
            FATAL = 0x00000005
        }

        private CFileLogger()
        {
            Initialize();
        }

        private void Initialize()
        {
            try
            {
                // Registry64 makes the lookup read the 64-bit view of HKLM even when the process
                // runs as 32-bit.
                using (RegistryKey keyStore = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    RegistryKey key = keyStore.OpenSubKey(@"Software\Briririo");
                    if (key != null)
                    {
                        _baseLogPath = (string)key.GetValue("DebugLogDir");
                        // A missing or blank DebugLogDir value falls back to the fixed default
                        // folder.
                        if (string.IsNullOrWhiteSpace(_baseLogPath))
                        {
                            _baseLogPath = @"C:\Program Files\BriririoFAST\FASTDebugLogs";
                        }
                        _logFilePath = string.Format("{0}\\{1}\\{2}", _baseLogPath, _lmsLogDirectory, _lmsLogName);
                        // CreateDirectory does nothing when the folder already exists, so repeated
                        // starts are harmless. It must run before the first write because
                        // StreamWriter does not create folders.
                        System.IO.Directory.CreateDirectory(_baseLogPath + "\\" + _lmsLogDirectory);
                    }
                }

                // Set before the seed write below, because WriteLog returns at once while this
                // flag is false.
                _isLoggerInit = true;
                if (!File.Exists(_logFilePath))
                {
                    // append false creates the file. This line only runs when the file is missing,
                    // so an existing log is never truncated here.
                    WriteLog(DateTime.Now.ToString(_datetimeFormat) + " Initializing LMS logger.", false);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the setup above, such as a denied registry read or a failed
                // folder creation, leaves file logging off for this instance.
                Program.EventLogger.WriteToLog("[FileLogger] Failed to initialize logger. File logging is disabled. System Error: \n" + ex.Message, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.Utility, EventLoggerLib.EventIdType.Utility);
                _isLoggerInit = false;
            }
        }

        private void FormatMessageAndLog(LogLevel level, string message)
        {
            string logMsg = string.Empty;
            // A level outside the three handled cases leaves logMsg empty, so the message is
            // written with no timestamp or tag.
            switch (level)
            {
                case LogLevel.TRACE:
                    logMsg = DateTime.Now.ToString(_datetimeFormat) + " [TRACE] ";
                    break;
                case LogLevel.INFO:
                    logMsg = DateTime.Now.ToString(_datetimeFormat) + " [INFO] ";
                    break;
                case LogLevel.ERROR:
                    logMsg = DateTime.Now.ToString(_datetimeFormat) + " [ERROR] ";
                    break;
                default:
                    break;
            }

            WriteLog(logMsg + message, true);
            return;
        }

        private void WriteLog(string text, bool append = true)
        {
            if (!_isLoggerInit)
            {
                return;
            }

            // Null, empty or whitespace-only text is skipped. A handled level always adds a
            // prefix, so only an unprefixed blank message stops here.
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            try
            {
                // Opening the file with append true adds one line at the end and then releases the
                // file.
                using (StreamWriter tw = new StreamWriter(_logFilePath, append, System.Text.Encoding.UTF8))
                {
                    tw.WriteLine(text);
                }
            }
            catch (Exception ex)
            {
                // Errors here, such as a locked file or an empty path, are sent to the event log
                // and the line is lost.
                Program.EventLogger.WriteToLog("[FileLogger] Exception occuered when writing log. System Error: \n" + ex.Message, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.Utility, EventLoggerLib.EventIdType.Utility);
            }
        }

        private void WriteException(Exception ex, bool append = true)
        {
            try
            {
                using (StreamWriter tw = new StreamWriter(_logFilePath, append, System.Text.Encoding.UTF8))
                {
                    tw.WriteLine("-----------------------------------------------------------------------------");
                    tw.WriteLine(DateTime.Now.ToString(_datetimeFormat) + " [EXCEPTION] ");
                    tw.WriteLine();
                    // Walks the InnerException chain from outermost to innermost, writing type
                    // name, message and stack trace for each level under one separator and
                    // timestamp header.
                    while (ex != null)
                    {
                        tw.WriteLine(ex.GetType().FullName);
                        tw.WriteLine("Message : " + ex.Message);
                        tw.WriteLine("StackTrace : " + ex.StackTrace);
                        ex = ex.InnerException;
                    }
                }
            }
            catch (Exception e)
            {
                Program.EventLogger.WriteToLog("[FileLogger] Exception occured when writing log. System Error: \n" + e.Message, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.Utility, EventLoggerLib.EventIdType.Utility);
            }
        }

        public void Trace(string message)
        {
            FormatMessageAndLog(LogLevel.TRACE, message);
        }

        public void Info(string message)
        {
            FormatMessageAndLog(LogLevel.INFO, message);
        }

        public void Error(string message)
        {
            FormatMessageAndLog(LogLevel.ERROR, message);
        }

        public void Exception(Exception ex)
        {
            WriteException(ex);
        }
    }
}
