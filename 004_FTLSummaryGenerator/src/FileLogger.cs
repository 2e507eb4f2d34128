/*
 * Writes timestamped diagnostic lines and exception chains to one text file through a single
 * shared instance, created the first time the class is used. The constructor finds the log folder
 * from a LocalMachine registry value, falls back to a fixed path, creates the folder and then sets
 * the ready flag. If any of that throws, the failure goes to the event log and file logging stays
 * off. Trace, Info and Error pass through FormatMessageAndLog, which adds the time and level and
 * hands the line to WriteLog; Exception goes straight to WriteException. Each write opens, appends
 * and closes the file, and write errors are reported to the event log rather than thrown.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace FTLSummaryGenerator
{
    public class FileLogger
    {
        /// <summary>
        /// Built by the static initializer, so the registry lookup and folder creation run once,
        /// the first time any member of FileLogger is touched.
        /// </summary>
        private static FileLogger _instance = new FileLogger();

        /// <summary>
        /// Checked by WriteLog; it stays false when Initialize fails, which turns every level-based
        /// write into a no-op.
        /// </summary>
        private bool _isLoggerInit = false;
        private string _baseLogPath = string.Empty;
        private string _LogDirectory = "FileTransferSummary";
        private string _LogName = "FTDebug.log";
        /// <summary>
        /// Millisecond timestamp put in front of every line and every exception header.
        /// </summary>
        private string _datetimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
        /// <summary>
        /// Full file path, built in Initialize and empty until then.
        /// </summary>
        private string _logFilePath = string.Empty;

        [Flags]
        enum LogLevel { TRACE, INFO, DEBUG, WARNING, ERROR, FATAL};

        FileLogger()
        {
            Initialize();
        }

        private void Initialize()
        {
            try
            {
                using (RegistryKey registryBaseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    // When this key is missing, the default log directory below is used.
                    RegistryKey registryBriririoKey = registryBaseKey.OpenSubKey(@"Software\Briririo");

                    // The value is cast to string, so a registry value of another type throws
                    // InvalidCastException and lands in the catch below, which disables logging.
                    // Example: a value of D:\Logs gives D:\Logs\FileTransferSummary\FTDebug.log.
                    _baseLogPath = registryBriririoKey != null ? (string)registryBriririoKey.GetValue("DebugLogDir") : null;
                    if (string.IsNullOrWhiteSpace(_baseLogPath))
                    {
                        _baseLogPath = @"C:\Program Files\LormeVan\FASTDebugLogs";
                    }
                    //Create file path.
                    _logFilePath = string.Format(@"{0}\{1}\{2}", _baseLogPath, _LogDirectory, _LogName);
                    //create directory
                    Directory.CreateDirectory(_baseLogPath + @"\" + _LogDirectory);
                }

                // Must be set before the WriteLog call below, which returns at once while the flag
                // is false; CreateDirectory above leaves an existing folder as it is.
                _isLoggerInit = true;
                //log entry for first time this file is created.
                if (!File.Exists(_logFilePath))
                {
                    // Runs only when the file does not exist yet, so this start-up line becomes
                    // the first line of the file; passing false opens the writer in overwrite
                    // mode.
                    WriteLog(DateTime.Now.ToString(_datetimeFormat) + " Initializing File Transfer logger.", false);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the steps above, whether registry access, the cast or folder
                // creation, is reported to the Windows event log through Program.EventLogger
                // instead of being rethrown.
                Program.EventLogger.WriteToLog(string.Format("[FileLogger] Failed to initialize logger. File logging is disabled. System Error: \n{0}", ex.Message),
                    System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.EXCEPTION, EventLoggerLib.EventIdType.EXCEPTION);
                _isLoggerInit = false;
            }

        }


        /// <summary>
        /// Get log instance.
        /// </summary>
        public static FileLogger Instance { get { return _instance; } }

        //Format message based on Log Type and pass on to Log method
        private void FormatMessageAndLog(LogLevel level, string message)
        {
            // Levels with no case below keep this empty prefix, so their message is written with
            // no timestamp or tag.
            string messageFormat = string.Empty;

            switch (level)
            {
                case LogLevel.TRACE:
                    messageFormat = DateTime.Now.ToString(_datetimeFormat) + " [TRACE] ";
                    break;
                case LogLevel.INFO:
                    messageFormat = DateTime.Now.ToString(_datetimeFormat) + " [INFO] ";
                    break;
                case LogLevel.ERROR:
                    messageFormat = DateTime.Now.ToString(_datetimeFormat) + " [ERROR] ";
                    break;
            }

            //Call log method
            WriteLog(messageFormat + message);
        }

        /// <summary>
        /// Drops the text when the logger is not initialised or when the text is null, empty or
        /// whitespace; otherwise it writes the text as one UTF-8 line.
        /// </summary>
        private void WriteLog(string text, bool append = true)
        {
            if (!_isLoggerInit)
                return;

            if (string.IsNullOrWhiteSpace(text))
                return;


            try
            {
                // A new writer on each call closes the file after every line, so no file handle
                // outlives the call.
                using (var writer = new StreamWriter(_logFilePath, append, Encoding.UTF8))
                {
                    writer.WriteLine(text);
                }
            }
            catch (Exception ex)
            {
                Program.EventLogger.WriteToLog(string.Format("[FileLogger] Exception occuered when writing log. System Error: \n{0}", ex.Message),
                    System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.EXCEPTION, EventLoggerLib.EventIdType.EXCEPTION);
            }
        }

        /// <summary>
        /// Writes a dashed separator and a timestamped [EXCEPTION] header, then every exception in
        /// the InnerException chain from outermost to innermost, each with its full type name,
        /// message and stack trace; a null ex writes only the header.
        /// </summary>
        private void WriteException(Exception ex, bool append = true)
        {

            try
            {
                using (var writer = new StreamWriter(_logFilePath, append, Encoding.UTF8))
                {
                    writer.WriteLine("-----------------------------------------------------------------------------");
                    writer.WriteLine(DateTime.Now.ToString(_datetimeFormat) + " [EXCEPTION] ");
                    writer.WriteLine();

                    while (ex != null)
                    {
                        writer.WriteLine(ex.GetType().FullName);
                        writer.WriteLine("Message : " + ex.Message);
                        writer.WriteLine("StackTrace : " + ex.StackTrace);
                        ex = ex.InnerException;
                    }

                }
            }
            catch (Exception exception)
            {
                Program.EventLogger.WriteToLog(string.Format("[FileLogger] Exception occured when writing log. System Error: \n{0}", exception.Message),
                    System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.EXCEPTION, EventLoggerLib.EventIdType.EXCEPTION);
            }
        }

        /// <summary>
        /// Logs the message to the file with TRACE log level
        /// </summary>
        /// <param name="message"></param>
        public void Trace(string message)
        {
            FormatMessageAndLog(LogLevel.TRACE, message);
        }

        /// <summary>
        /// Logs the message to the file with INFO log level
        /// </summary>
        /// <param name="message"></param>
        public void Info(string message)
        {
            FormatMessageAndLog(LogLevel.INFO, message);
        }

        /// <summary>
        /// Logs the message to the file with ERROR log level
        /// </summary>
        /// <param name="message"></param>
        public void Error(string message)
        {
            FormatMessageAndLog(LogLevel.ERROR, message);
        }

        /// <summary>
        /// Logs the exception and its inner exceptions to the file
        /// </summary>
        /// <param name="ex"></param>
        public void Exception(Exception ex)
        {
            WriteException(ex);
        }
    }
}
