/*
 * Runs as a Quartz job. When its trigger fires, it reads the job ID and UNC path from the job's
 * data map and records the trigger in the service log, the file-process log and the event log. It
 * then hands the whole data map to the JobManager singleton. Any exception is logged and
 * swallowed, so Quartz sees the run as finished.
 */
using System;
using System.Threading.Tasks;
using Quartz;
using IxdaDor.Helpers;

namespace IxdaDor
{
    /// <summary>
    /// Class to schedule and execute Pre-Population Jobs using the Quartz library.
    /// </summary>
    public class NewPrePopulationJob : IJob
    {
        private object UNCPathValue;
        private object JobID;

        async Task IJob.Execute(IJobExecutionContext context)
        {
            try
            {
                JobDataMap dataMap = context.JobDetail.JobDataMap;
                // TryGetValue leaves the field null when the key is absent; the null-conditional
                // ToString then adds an empty string to the messages instead of throwing.
                dataMap.TryGetValue("UNCPath", out this.UNCPathValue);
                dataMap.TryGetValue("JobID", out this.JobID);
                Program.log.Information("[NewPrepopulationJob] Job ID : " + JobID?.ToString() + " triggered successfully.");
                Program.fileProcessLog.Information("[NewPrepopulationJob] Job ID : " + JobID?.ToString() + " triggered successfully.");
                Program.EventLogger.WriteToLog("Job with Job ID : " + JobID?.ToString() + " triggered successfully.", System.Diagnostics.EventLogEntryType.Information, EventLoggerLib.EventIDModule.Ixdador, EventLoggerLib.EventIDLogDescription.System);
                // The full data map is passed on, not just the two values read above, so
                // JobManager sees every key the scheduler stored for this job.
                JobManager.getInstance().AddJob(dataMap);
                await Console.Out.WriteLineAsync("Hello, Job executed");
            }
            catch(Exception ex)
            {
                Program.log.Error("[NewPrepopulationJob] Error Occured while executing Job. Error Details : " + ex.Message);
                Program.EventLogger.WriteToLog("Error Occured while executing Job. Error Details : " + ex.Message, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.EventIDModule.Ixdador, EventLoggerLib.EventIDLogDescription.Cloud);
            }
        }
    }
}
