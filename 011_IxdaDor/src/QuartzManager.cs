/*
 * Wraps a Quartz.NET scheduler that runs pre-population jobs, converting between the
 * PrePopulationJob model and Quartz jobs, triggers and JobDataMaps. Every public method first gets
 * the scheduler through ConstructScheduler, which creates the factory on first use and starts the
 * scheduler. AddJobToScheduler joins a job's relative path to each server ID listed in the
 * registry and keeps only the directories that exist. It then schedules one Quartz job per
 * remaining path, using a cron expression from FrequencyToCronString. GetJobSchedulerList reads
 * the stored JobDataMaps back into models, and the two removal methods delete jobs by key;
 * RemoveAllJobsFromScheduler leaves jobs that are executing.
 */
namespace IxdaDor
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Configuration;
    using System.Net;
    using Quartz;
    using Quartz.Impl;
    using System.Text.RegularExpressions;
    using Quartz.Impl.Matchers;
    using Microsoft.Win32;
    using IxdaDor.Models;

    /// <summary>
    /// The Quartz Manager.
    /// </summary>
    public class QuartzManager
    {

        /// <summary>
        /// Variable for holding Quartz Scheduler Factory
        /// </summary>
        private ISchedulerFactory schedulerFactory;

        /// <summary>
        /// Returns a started scheduler to callers that run synchronously. GetScheduler is awaited
        /// inside Task.Run and read with .Result, so the calling thread blocks until the scheduler
        /// is available.
        /// </summary>
        private IScheduler ConstructScheduler()
        {
            if (this.schedulerFactory == null)
            {
                this.schedulerFactory = new StdSchedulerFactory();
            }

            // On later calls, StdSchedulerFactory returns the scheduler it has already created, so
            // jobs added through one method are visible to the others.
            IScheduler quartzScheduler = System.Threading.Tasks.Task.Run(async () => await this.schedulerFactory.GetScheduler()).Result;
            quartzScheduler.Start();
            return quartzScheduler;
        }

        /// <summary>
        /// Get the job list from the job scheduler
        /// </summary>
        /// <returns>List of PrePopulation Jobs</returns>
        public List<PrePopulationJob> GetJobSchedulerList()
        {
            // Holds one model per Quartz job in any group. AddJobToScheduler registers a JobID
            // once per valid path, so the same JobID can appear several times here.
            List<PrePopulationJob> prePopulationJobList = new List<PrePopulationJob>();

            // Any failure, such as a missing key or a value of an unexpected type in a job's map,
            // is logged and rethrown, so the caller gets no partial list.
            try
            {
                //create scheduler
                IScheduler quartzScheduler = ConstructScheduler();
                //get the list of jobs
                foreach (var jobKey in quartzScheduler.GetJobKeys(GroupMatcher<JobKey>.AnyGroup()).Result)
                {
                    //get the list of triggers
                    var jobDet = quartzScheduler.GetJobDetail(jobKey);
                    var triggerDetailsForJob = quartzScheduler.GetTriggersOfJob(jobKey);

                    // The map holds the values written by AddJobToScheduler. CacheName is cast
                    // back to string[], the array type stored there.
                    JobDataMap JobDet = jobDet.Result.JobDataMap;
                    PrePopulationJob prePopulationJob = new PrePopulationJob();
                    //JobID
                    prePopulationJob.JobID = jobDet.Result.Key.Name;

                    //CacheName
                    prePopulationJob.CacheName = (string[])JobDet.Get("CacheName");

                    //Frequency                    
                    prePopulationJob.Frequency = new JobFrequency();
                    // Convert.ToUInt32 accepts whichever numeric type the map holds. A missing key
                    // gives null, which converts to 0, the one-time job type.
                    prePopulationJob.Frequency.JobType = Convert.ToUInt32(JobDet.Get("JobType"));
                    prePopulationJob.Frequency.Value = JobDet.GetString("Value");
                    prePopulationJob.Frequency.ExecuteAt = JobDet.GetString("ExecuteAt");

                    //Filters

                    prePopulationJob.Filters = new PathFilters();
                    // This is the full prefixed path stored for each job, not the relative path
                    // the model held before AddJobToScheduler expanded it.
                    prePopulationJob.Filters.UNCPath = JobDet.GetString("UNCPath");
                    prePopulationJob.Filters.Recursive = Convert.ToUInt32(JobDet.Get("Recursive"));
                    prePopulationJob.Filters.MetadataOnly = Convert.ToUInt32(JobDet.Get("MetadataOnly"));
                    prePopulationJob.Filters.LastModifiedTime = Convert.ToUInt64(JobDet.Get("LastModifiedTime"));
                    prePopulationJob.Filters.Extensions = JobDet.GetString("Extensions");
                    // A stored flag of 0 maps to NoVal and 1 to Include. Any other number, for
                    // example 2, becomes Exclude.
                    int extensionFlag = JobDet.GetInt("ExtensionFlag");
                    if (extensionFlag == 0)
                    {
                        prePopulationJob.Filters.ExtensionFlag = ExtensionType.NoVal;
                    }
                    else if (extensionFlag == 1)
                    {
                        prePopulationJob.Filters.ExtensionFlag = ExtensionType.Include;
                    }
                    else
                    {
                        prePopulationJob.Filters.ExtensionFlag = ExtensionType.Exclude;
                    }

                    //Start-Time and Stop-Time
                    foreach (ITrigger trigger in triggerDetailsForJob.Result)
                    {
                        // Each trigger overwrites these values, so a job with several triggers
                        // reports the last one. The text is the UTC DateTimeOffset from ToString,
                        // not the MMddyyyyHHmmss form that AddJobToScheduler parses. A trigger
                        // with no end time gives an empty StopTime.
                        prePopulationJob.StartTime = trigger.StartTimeUtc.ToString();
                        prePopulationJob.StopTime = trigger.EndTimeUtc.ToString();
                    }

                    prePopulationJobList.Add(prePopulationJob);
                }
            }
            catch (Exception ex)
            {
                Program.log.Error("[QuartzManager] Error in getting the job scheduler list.");
                throw ex;
            }
            return prePopulationJobList;
        }

        /// <summary>
        /// Add job to the job scheduler
        /// </summary>
        /// <param name="prePopulationJob"></param>
        /// <returns></returns>
        public bool AddJobToScheduler(PrePopulationJob prePopulationJob)
        {
            // Becomes true once any path's job is scheduled. When no path passes validation, the
            // loop never runs and the method returns false without scheduling anything.
            bool isJobAddSuccess = false;

            try
            {
                IScheduler quartzScheduler = ConstructScheduler();

                // Candidate roots: one for each subkey name under the Serverdb registry key, each
                // joined with the job's relative UNCPath.
                List<string> UNCPathPrefixList = new List<string>();
                
                //For converting manually file url to UNC path
                if (ConfigurationManager.AppSettings["ManualFileOpen"] == "1")
                {
                    // Manual mode reaches the share over the network through this machine's IPv4
                    // address, giving \\<ip>\<share>\<server id>\<relative path>.
                    string host = Dns.GetHostName();                    
                    // OpenSubKey returns null when the key is absent. GetSubKeyNames then throws,
                    // and the catch below logs and rethrows.
                    string[] srvIdValue = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"Briririo\tum\Client\Serverdb").GetSubKeyNames();
                    foreach (string x in srvIdValue)
                    {
                        UNCPathPrefixList.Add(@"\\" + GetIpv4Address(host) + @"\FASTData\" + x + "\\" + prePopulationJob.Filters.UNCPath);
                    }
                }
                else
                {
                    RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    // Local mode reads the CacheMountPoint value and builds paths with the \\?\
                    // extended-length prefix, so long joined paths are not cut at the usual
                    // MAX_PATH limit.
                    string cacheMountPointValue = (string)hklm.OpenSubKey(@"Briririo\Tafs").GetValue("CacheMountPoint");
                    string[] srvIdValue = hklm.OpenSubKey(@"Briririo\tum\Client\Serverdb").GetSubKeyNames();
                    foreach (string x in srvIdValue)
                    {
                        UNCPathPrefixList.Add(@"\\?\" + cacheMountPointValue + @"\" + x + "\\" + prePopulationJob.Filters.UNCPath);
                    }
                }
                // Stays empty when no path is valid. The loop below then never runs, so the empty
                // expression is never used.
                string cronExpression = string.Empty;
                

                // Only directories that exist at this moment get a job. A share that is offline
                // now is dropped for this call.
                List<string> validUNCPathPrefixList = GetValidUNCPathPrefixList(UNCPathPrefixList);
                
                if (validUNCPathPrefixList.Count > 0)
                {
                    // Computed once per job and shared by every path's trigger, because it depends
                    // only on the frequency and the start time.
                    cronExpression = FrequencyToCronString(prePopulationJob.Frequency, prePopulationJob.StartTime);
                    Program.log.Debug("[QuartzManager] Cron Expression for JobID  " + prePopulationJob.JobID + " is : " + cronExpression);
                }
                foreach (string x in validUNCPathPrefixList)
                {
                    // Each path gets its own map, identical to the others apart from the UNCPath
                    // entry.
                    JobDataMap jobparameters = new JobDataMap();
                    #region Setting Parameter data to Quartz Job
                    //JobID
                    jobparameters.Add("JobID", prePopulationJob.JobID);

                    //Cache Name
                    jobparameters.Add("CacheName", prePopulationJob.CacheName);

                    //Job Frequency
                    jobparameters.Add("JobType", prePopulationJob.Frequency.JobType);
                    jobparameters.Add("Value", prePopulationJob.Frequency.Value);
                    jobparameters.Add("ExecuteAt", prePopulationJob.Frequency.ExecuteAt);

                    //Path Filters
                    jobparameters.Add("UNCPath", x);
                    jobparameters.Add("Recursive", prePopulationJob.Filters.Recursive);
                    jobparameters.Add("MetadataOnly", prePopulationJob.Filters.MetadataOnly);
                    jobparameters.Add("LastModifiedTime", prePopulationJob.Filters.LastModifiedTime);
                    jobparameters.Add("ExtensionFlag", prePopulationJob.Filters.ExtensionFlag);
                    jobparameters.Add("Extensions", prePopulationJob.Filters.Extensions);
                    #endregion
                    //Job Creation                    
                    // One job per valid path: the path goes into the group, the name stays the JobID.
                    IJobDetail job = JobBuilder.Create<NewPrePopulationJob>().WithIdentity(prePopulationJob.JobID, "group1" + x).SetJobData(jobparameters).Build();
                    Program.log.Debug("[QuartzManager] Job with JobID : " + prePopulationJob.JobID + "created successfully in Quartz Manager.");

                    //Trigger Creation
                    DateTime jobStartDateTime = DateTime.ParseExact(prePopulationJob.StartTime, "MMddyyyyHHmmss", null);
                    // Both times must use the MMddyyyyHHmmss format. StopTime is parsed even for
                    // one-time jobs, so a null StopTime throws ArgumentNullException and a
                    // malformed one throws FormatException; any job already scheduled for an
                    // earlier path stays.
                    DateTime jobEndDateTime = DateTime.ParseExact(prePopulationJob.StopTime, "MMddyyyyHHmmss", null);
                    // DateBuilder.DateOf rebuilds the parsed parts as a DateTimeOffset, which is
                    // converted to UTC for StartAt and EndAt.
                    DateTimeOffset convertedstartTime = DateBuilder.DateOf(jobStartDateTime.Hour, jobStartDateTime.Minute, jobStartDateTime.Second, jobStartDateTime.Day, jobStartDateTime.Month, jobStartDateTime.Year);
                    DateTimeOffset convertedendTime = DateBuilder.DateOf(jobEndDateTime.Hour, jobEndDateTime.Minute, jobEndDateTime.Second, jobEndDateTime.Day, jobEndDateTime.Month, jobEndDateTime.Year);
                    ITrigger trigger = null;
                    // Recurring types 1 to 3 are limited to the window between start and stop
                    // time. A one-time job (type 0) starts now and relies on its cron, which names
                    // one exact second and year.
                    if (prePopulationJob.Frequency.JobType != 0)
                    {
                        // The trigger's name is the JobID and its group is "IDG" plus the path,
                        // matching the job's "group1" plus path, so keys stay unique per path. The
                        // DoNothing misfire setting skips fire times missed while the scheduler
                        // was not running and waits for the next one.
                        trigger = TriggerBuilder.Create()
                            .WithIdentity(prePopulationJob.JobID, "IDG" + x)
                            .WithSchedule(CronScheduleBuilder.CronSchedule(cronExpression).WithMisfireHandlingInstructionDoNothing())
                            .StartAt(convertedstartTime.ToUniversalTime())
                            .EndAt(convertedendTime.ToUniversalTime())
                            .WithPriority(priorityCounter)
                            .Build();
                        Program.log.Debug("[QuartzManager] Trigger created successfully for  Job with JobID : " + prePopulationJob.JobID);
                    }
                    else
                    {
                        //Creating One time Job
                        trigger = TriggerBuilder.Create()
                             .WithIdentity(prePopulationJob.JobID, "IDG" + x)
                             .WithSchedule(CronScheduleBuilder.CronSchedule(cronExpression).WithMisfireHandlingInstructionDoNothing())
                             .StartNow()
                             .WithPriority(priorityCounter)
                            .Build();
                        Program.log.Debug("[QuartzManager] Trigger created successfully for One time Job JobID : " + prePopulationJob.JobID);
                    }
                    // Rises with every trigger this instance builds and is never reset.
                    // Later-scheduled triggers therefore get higher priority, and Quartz fires the
                    // higher one first when fire times coincide.
                    priorityCounter++;
                    //add job
                    quartzScheduler.ScheduleJob(job, trigger);
                    Program.log.Debug("[QuartzManager] Job with JobID : " + prePopulationJob.JobID + " scheduled with Quartz Manager");

                    // Set after each path is scheduled, so one success among several paths makes
                    // the result true.
                    isJobAddSuccess = true;
                }
            }
            catch (Exception ex)
            {
                Program.log.Error("[QuartzManager] Error in adding JobID : " + prePopulationJob.JobID + " in Quartz ManagerError Message : " + ex.Message + ex.StackTrace);
                throw ex;
            }
            return isJobAddSuccess;
        }

        /// <summary>
        /// Filters candidates with Directory.Exists, which returns false instead of throwing for
        /// missing, unreachable or access-denied paths. Such paths are only logged, and the input
        /// order is kept.
        /// </summary>
        private List<string> GetValidUNCPathPrefixList(List<string> UNCPathPrefixList)
        {
            List<string> validUNCPathPrefixList = new List<string>();
            foreach (string x in UNCPathPrefixList)
            {
                if (Directory.Exists(x))
                {
                    validUNCPathPrefixList.Add(x);
                    Program.log.Information("[QuartzManager] " + x + " is a valid path.");
                }
                else
                {
                    Program.log.Information("[QuartzManager] " + x + " is an invalid path.");
                }
            }
            return validUNCPathPrefixList;
        }

        /// <summary>
        /// Remove all the jobs from the job scheduler
        /// </summary>        
        public void RemoveAllJobsFromScheduler(List<PrePopulationJob> prepopjobList)
        {

            Program.log.Debug("[QuartzManager] Removing all the non-exceuting jobs from Quartz Manager one by one.");
            
            IScheduler quartzScheduler = ConstructScheduler();
            #region Getting currently executing jobs
            // A snapshot of running jobs. Each job key in the loop is deleted unless some context
            // here carries an equal JobDetail key.
            var currentJobKeys = quartzScheduler.GetCurrentlyExecutingJobs();
            #endregion
            #region Deleting currently not executing jobs            
            foreach (var jobKey in quartzScheduler.GetJobKeys(GroupMatcher<JobKey>.AnyGroup()).Result)
            {
                // When nothing is running, every job is deleted. Otherwise a key is deleted only
                // if no executing context has it. Deleting a job also removes its triggers.
                if (currentJobKeys.Result.Count() == 0)
                {
                    quartzScheduler.DeleteJob(jobKey);
                    Program.log.Debug("[QuartzManager] Job with Key : " + jobKey + " deleted from Quartz Manager.");
                }
                else if (currentJobKeys.Result.FirstOrDefault(x => x.JobDetail.Key.Equals(jobKey)) == null)
                {
                    quartzScheduler.DeleteJob(jobKey);
                    Program.log.Debug("[QuartzManager] Job with Key : " + jobKey + " deleted from Quartz Manager.");
                }
            }
            #endregion
        }

        /// <summary>
        /// Jobs are added under "group1" and their path, so the job is deleted from each such group.
        /// </summary>
        public void RemoveJobFromScheduler(PrePopulationJob prePopulationJob)
        {
            IScheduler quartzScheduler = ConstructScheduler();
            var job = quartzScheduler.GetJobDetail(new JobKey(prePopulationJob.JobID));
            // Matches by name within groups that start with "group1", so every per-path copy of
            // the JobID is removed. A JobID with no jobs leaves the scheduler unchanged.
            foreach (JobKey jobKey in quartzScheduler.GetJobKeys(GroupMatcher<JobKey>.GroupStartsWith("group1")).Result.Where(k => k.Name == prePopulationJob.JobID))
                quartzScheduler.DeleteJob(jobKey);
        }

        /// <summary>
        /// Builds a Quartz cron string with the fields seconds, minutes, hours, day of month,
        /// month, day of week and an optional year. Quartz requires ? in exactly one of the two day
        /// fields, which is why each branch places it where it does.
        /// </summary>
        private string FrequencyToCronString(JobFrequency objFreq, string startTime)
        {
            if (objFreq.JobType == 0) //Convert One Time Job to cron
            {
                // One-time jobs fix every field to the start time, including the year, so the
                // expression matches a single second. For example, a start at 08:30:05 gives "5 30
                // 8 <day> <month> ? <year>", without leading zeros.
                DateTime jobStartTime = DateTime.ParseExact(startTime, "MMddyyyyHHmmss", null);
                return jobStartTime.Second.ToString() + " " + jobStartTime.Minute.ToString() + " " + jobStartTime.Hour.ToString() + " " + jobStartTime.Day.ToString() + " " + jobStartTime.Month.ToString() + " ? " + jobStartTime.Year.ToString();
            }
            if (objFreq.JobType == 1) //Convert Daily Job to cron 
            {
                string value = objFreq.Value;
                string daycount = "*";
                if (value == "day")
                {
                    daycount = "*";
                }
                if (value == "two days")
                {
                    daycount = "*/2";
                }
                if (value == "three days")
                {
                    daycount = "*/3";
                }
                if (value == "four days")
                {
                    daycount = "*/4";
                }
                if (value == "five days")
                {
                    daycount = "*/5";
                }
                if (value == "six days")
                {
                    daycount = "*/6";
                }
                if (value == "ten days")
                {
                    daycount = "*/10";
                }
                if (value == "fifteen days")
                {
                    daycount = "*/15";
                }

                // ExecuteAt must be hh:mm:ss, and its parts are used as written. Fewer than three
                // parts throws IndexOutOfRangeException, and the same holds for the weekly and
                // monthly branches.
                string[] paramValue = objFreq.ExecuteAt.Split(':');
                return paramValue[2] + " " + paramValue[1] + " " + paramValue[0] + " " + daycount + " * ?";
            }
            if (objFreq.JobType == 2) //Convert Weekly Job to cron
            {
                // Quartz numbers weekdays from 1 for Sunday to 7 for Saturday. The match ignores
                // case, and an unknown name gives "*", which fires every day. For example,
                // "Monday" at "22:00:00" gives "00 00 22 ? * 2".
                string value = objFreq.Value.ToString();
                string days = "*";
                switch (value.ToLower())
                {
                    case "sunday":
                        days = "1"; break;
                    case "monday":
                        days = "2"; break;
                    case "tuesday":
                        days = "3"; break;
                    case "wednesday":
                        days = "4"; break;
                    case "thursday":
                        days = "5"; break;
                    case "friday":
                        days = "6"; break;
                    case "saturday":
                        days = "7"; break;
                    default:
                        days = "*"; break;
                }
                string[] paramValue = objFreq.ExecuteAt.Split(':');
                return paramValue[2] + " " + paramValue[1] + " " + paramValue[0] + " ? * " + days;
            }
            if (objFreq.JobType == 3) //Convert Monthly Job to cron
            {
                string value = objFreq.Value.ToString();
                // Keeps only the digits of Value as the day of month, so "15th" at "06:00:00"
                // gives "00 00 06 15 * ?". A Value with no digits leaves the day field empty.
                value = ExtractNumbers(value);
                string[] paramValue = objFreq.ExecuteAt.Split(':');
                return paramValue[2] + " " + paramValue[1] + " " + paramValue[0] + " " + value + " * ?";

            }
            // Any JobType other than 0 to 3 yields an empty string.
            return "";
        }

        private string ExtractNumbers(string expr)
        {
            // Splitting on every non-digit character and joining the pieces with no separator
            // keeps just the digits in their order; for example, "day 15" gives "15".
            return string.Join(null, System.Text.RegularExpressions.Regex.Split(expr, "[^\\d]"));
        }

        //Converting host name to Ip address
        private static string GetIpv4Address(string hostName)
        {
            // Starts from a fallback host name. The loop keeps the last InterNetwork (IPv4)
            // address in the host entry, and a failed lookup returns "N.A" instead.
            string ipAddress = "localhost";
            try
            {
                foreach (var ip in Dns.GetHostEntry(hostName).AddressList)
                {
                    if (ip.AddressFamily.ToString() == "InterNetwork")
                    {
                        ipAddress = ip.ToString();
                    }
                }
            }
            catch (Exception)
            {
                ipAddress = "N.A";
            }
            return ipAddress;
        }
        /// <summary>
        /// Shared by all AddJobToScheduler calls on this instance and starts at 1.
        /// </summary>
        private int priorityCounter = 1;
    }
}
