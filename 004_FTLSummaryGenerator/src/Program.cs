/*
 * Console entry point that registers the summary job with the TaskScheduler twice and then blocks
 * so the scheduled callbacks can run. Each callback logs a start line and runs ExecuteTask, which
 * picks the output target from the app settings, builds an FTLSummaryManager with it and starts
 * the summary.
 */
using System;
using System.Configuration;
using EventLoggerLib;

namespace FTLSummaryGenerator
{
    class Program
    {
        /// <summary>
        /// Shared event log writer, which FileLogger uses when file logging fails.
        /// </summary>
        public static EventViewerLogger EventLogger = new EventViewerLogger("Briririo", "FileTransferParser");
        private static void ExecuteTask()
        {
            LogType logtype = LogType.EVENTLOG;
            string eventtype = ConfigurationManager.AppSettings["SummaryGeneratorType"];
            if (!string.IsNullOrEmpty(eventtype))
            {
                // On text that does not parse, TryParse sets logtype to default(LogType), which is
                // FILE, not EVENTLOG. Matching is case-sensitive, and numeric text such as 1 also
                // parses.
                Enum.TryParse(eventtype, out logtype);
            }
            
            FTLSummaryManager ftlsummaryManager = new FTLSummaryManager(logtype);
            ftlsummaryManager.TriggerFileTransferSummary();
            FileLogger.Instance.Info("Summary generation execution completed.");
        }

        static void Main(string[] args)
        {
            FileLogger.Instance.Info("FileTransferLog Summary Generator project execution started after TService restart.");
            TaskScheduler.Instance.ScheduleTask(0, 0, 24, () =>
            {
                FileLogger.Instance.Info("FTLSummaryGenerator initiated.");
                ExecuteTask();
            });
            TaskScheduler.Instance.ScheduleTask(12, 0, 24, () =>
            {
                FileLogger.Instance.Info("FTLSummaryGenerator initiated.");
                ExecuteTask();
            });
            // Keeps the process alive so the scheduled tasks can fire. Any key press ends it; with no
            // console to read (input redirected, as under a service host) it waits for ever.
            if (Console.IsInputRedirected) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            Console.ReadKey();
        }

    }
}
