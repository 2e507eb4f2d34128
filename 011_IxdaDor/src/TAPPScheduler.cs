/*
 * Runs the edge-side worker that keeps the Quartz scheduler in line with a pre-population job XML
 * file and, on master nodes, hosts the publisher. Start stops early unless the registry marks the
 * machine as a client. Otherwise it starts two timers: one polls the XML file's lastUpdated
 * attribute and rebuilds the Quartz jobs through QuartzManager when it changes. The other runs
 * daily and asks the LMS API to delete one-time jobs whose start is more than a day old. Both
 * callbacks run on thread-pool threads; the static xmlLastModifiedTime is the only state kept
 * between polls.
 */
namespace IxdaDor
{
    using System;
    using System.Threading;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Net;
    using System.Net.Http;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.IO;
    using EventLoggerLib;
    using Microsoft.Win32;
    using RegistryManager;
    using System.Xml.Linq;
    using System.Threading.Tasks;
    using IxdaDor.Models;
    using IxdaDor.Helpers;

    /// <summary>
    /// This class acts a worker to schedule the Assets based on defined attributes in XML file as jobs.
    /// </summary>
    public class TappScheduler
    {
        /// <summary>
        /// Variable for Http Client.
        /// </summary>
        private static HttpClient client = new HttpClient();

        /// <summary>
        /// Variable for holding timer.
        /// </summary>
        private Timer _jobStateTimer;

        /// <summary>
        /// Daily timer for onJobRemoveTimerEvent. It is held in a field so the Timer stays
        /// referenced and is not garbage-collected while the service runs.
        /// </summary>
        private Timer _jobRemoveTimer;

        private string HostIPAddress = string.Empty;
        /// <summary>
        /// Variable for quartz manager
        /// </summary>
        private QuartzManager quartzManager = new QuartzManager(); //Scheduler object
        
        /// <summary>
        /// Variable for base url
        /// </summary>
        private static string baseURL = "https://127.0.0.1/lms";

        /// <summary>
        /// Variable for holding Prepopulation Xml Name
        /// </summary>
        private const string jobXMLName = "prepopjobs.xml";

        /// <summary>
        /// Replaced with a new XML data source on each tick of either timer before jobs are read.
        /// </summary>
        private IPrePopJobDataSource objDs;

        /// <summary>
        /// Created in Start only when the IsMaster registry value is exactly "Yes". Stop ends it if
        /// it exists.
        /// </summary>
        private PublisherEdge pubEdge;
        /// <summary>
        /// Created in Start whenever IsMaster has any non-blank value.
        /// </summary>
        private SubscriberEdge subEdge;

        /// <summary>
        /// Static, so it persists across timer ticks. Start resets it to DateTime.MinValue, and it
        /// changes only after a tick finishes syncing jobs.
        /// </summary>
        private static DateTime xmlLastModifiedTime;

        /// <summary>
        /// Method called to start the service.
        /// </summary>
        public bool Start()
        {
            Thread.Sleep(3000);
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                var serverrole = GetServerrole(hklm);
                // Only a machine whose Isclient value is "yes" counts as EDGE. Any other role ends
                // Start with false before any timer or hub is created.
                if (serverrole != SERVERROLE.EDGE)
                {
                    return false;

                }


                Program.log.Debug("[TAPP-Scheduler] Inside OnStart Event.");
                int interval;
                #region Reading the PrePopJobFetchInterval from AppConfig
                try
                {
                    // The setting is in minutes; for example, 10 becomes 600000 ms. A non-numeric
                    // value throws and falls back to 900000 ms (15 minutes), while a missing key
                    // converts to 0 without throwing.
                    interval = Convert.ToInt32(ConfigurationManager.AppSettings["PrePopJobFetchInterval"]);
                    interval = interval * 60 * 1000;//Setting time in milliseconds
                }
                catch
                {
                    interval = 900000;
                }
                #endregion
                Program.log.Debug("[TAPP-Scheduler] Setting the Interval of IxdaDor Service to " + interval + " milliseconds");
                TimerCallback cb = new TimerCallback(OnTimedEvent);
                // Reset before the timer starts, so the first tick sees a different time and loads
                // every job from the XML.
                xmlLastModifiedTime = DateTime.MinValue;
                // A due time of 0 runs the first poll immediately on a thread-pool thread, then
                // again every interval.
                _jobStateTimer = new Timer(cb, null, 0, interval);

                //Timer to remove expired one-time pre-population jobs from Quartz Manager after one day
                TimerCallback cbRemoveJob = new TimerCallback(onJobRemoveTimerEvent);
                // 24 * 3600 * 1000 is 86400000 ms, one day. The first sweep also runs immediately.
                _jobRemoveTimer = new Timer(cbRemoveJob, null, 0, (24 * 3600 * 1000));

                // GetRegistryValue returns string.Empty for a missing key or a blank value, so the
                // hubs start only when IsMaster holds text. The value is read a second time for
                // the "Yes" test, which is case-sensitive.
                if (this.GetRegistryValue(hklm, @"Briririo\Tum\Client\Sysid", "IsMaster") !=
                    string.Empty)
                {

                    if (this.GetRegistryValue(hklm, @"Briririo\Tum\Client\Sysid", "IsMaster") == "Yes")
                    {
                        Program.log.Debug("[TAPP-Scheduler] Publisher hosting started.");
                        this.pubEdge = new PublisherEdge();
                        this.pubEdge.InitializeHub();
                    }
                    // Every node with an IsMaster value, master or not, also starts a subscriber.
                    this.subEdge = new SubscriberEdge();
                    this.subEdge.Initialize();


                }
                // Returns true once the timers are running, even if no hub was started.
                return true;
            }
        }

        /// <summary>
        /// Maps the Isclient value under the Client Sysid key to a role. "yes" in any letter case
        /// gives EDGE; a missing key, a missing value or any other text gives NOROLE.
        /// </summary>
        private SERVERROLE GetServerrole(RegistryKey hklm)
        {
            var isClient = string.Empty;

            var clientSysidKeyPath = string.Format(@"Briririo\Tum\{0}\Sysid", "Client");
            var clentSubKey = hklm.OpenSubKey(clientSysidKeyPath);
            if (clentSubKey != null)
            {
                isClient = (string)clentSubKey.GetValue("Isclient");
            }

            if (!string.IsNullOrEmpty(isClient) && isClient.ToLower() == "yes")
            {
                return SERVERROLE.EDGE;
            }
            return SERVERROLE.NOROLE;
        }

        /// <summary>
        /// Method called to stop the service.
        /// </summary>
        public void Stop()
        {
            Program.log.Debug("[TAPP-Scheduler] Inside onstop of TappScheduler.");

            if (_jobStateTimer != null)
            {
                _jobStateTimer.Dispose();
                Program.log.Debug("[TAPP-Scheduler] Disposing the timer");
            }

            // The hubs exist only if Start created them, so each is checked for null before it is
            // stopped.
            if (this.pubEdge != null)
            {
                this.pubEdge.StopPublisher();
            }

            if (this.subEdge != null)
            {
                this.subEdge.StopSubscriber();
            }
        }

        //This method will be executed for every tick of the timer.
        private void OnTimedEvent(object stateInfo)
        {
            Program.log.Debug("[TAPP-Scheduler] Timer for Reading XML Started...");
            try
            {
                string jobPolicyFilePath = GetJobFilePath();
                // GetJobFilePath returns an empty string only when building the path threw. A path
                // to a missing file still passes here, fails in GetXmlFileTime, and ends in the
                // catch below.
                if (jobPolicyFilePath != string.Empty)
                {
                    Program.log.Debug("[TAPP-Scheduler] Prepopulation Job XML file Path : " + jobPolicyFilePath);


                    Program.log.Debug("[TAPP-Scheduler] Last Modified Time in memory is : " + xmlLastModifiedTime.ToString());
                    DateTime xmlFileModifiedTime = GetXmlFileTime(jobPolicyFilePath);
                    Program.log.Debug("[TAPP-Scheduler] Last Modified Time of Prepopulation XML file is : " + xmlFileModifiedTime.ToString());

                    // Compares the file's own lastUpdated attribute, not its file-system
                    // timestamp. Any difference, earlier or later, causes a rebuild.
                    if (xmlLastModifiedTime != xmlFileModifiedTime)
                    {
                        Program.log.Debug("[TAPP-Scheduler] Start Reading the Prepopulation XML file");
                        //Get the list of all the jobs from quartz manager                        
                        List<PrePopulationJob> quartzJobList = quartzManager.GetJobSchedulerList();
                        Program.log.Debug("[TAPP-Scheduler] Getting the existing jobs from Quartz Manager.");
                        // Existing jobs are cleared first so the XML decides the schedule.
                        // RemoveAllJobsFromScheduler keeps the jobs that are executing.
                        if (quartzJobList.Count > 0)
                        {
                            Program.log.Debug("[TAPP-Scheduler] No. Of Jobs in Quartz Manager is : " + quartzJobList.Count);
                            //Delete the jobs from Quartz manager
                            quartzManager.RemoveAllJobsFromScheduler(quartzJobList);
                            Program.log.Debug("[TAPP-Scheduler] Deletion of non-executing jobs done.");
                        }
                        objDs = (IPrePopJobDataSource)(new PpJobXMLDataSource());
                        //Get the current list of all the jobs in policy xml file
                        Program.log.Debug("[TAPP-Scheduler] Reading Jobs from Prepopulation XML file");
                        // The Quartz list read just after this, following the removal, holds only
                        // jobs that were still executing. XML jobs with those JobIDs are skipped,
                        // and all others are added.
                        List<PrePopulationJob> prepopJobList = objDs.GetPrePopJobs(); 
                        //Get the current list of jobs in Quartz Scheduler
                        List<PrePopulationJob> quartzJobList1 = quartzManager.GetJobSchedulerList();

                        bool isPPJobAddSuccess = false;
                        //Updating all pre-population jobs to Quartz Manager
                        foreach (PrePopulationJob prepopJob in prepopJobList)
                        {
                            //Add jobs to Quartz Manager if job have new job id
                            if (quartzJobList1.Count > 0)
                            {
                                // Matching is by JobID alone, so a running job keeps its existing
                                // definition.
                                if (quartzJobList1.Find(x => x.JobID == prepopJob.JobID) == null)
                                {
                                    isPPJobAddSuccess = quartzManager.AddJobToScheduler(prepopJob);
                                }
                            }
                            else
                            {
                                isPPJobAddSuccess = quartzManager.AddJobToScheduler(prepopJob);
                            }
                            if (isPPJobAddSuccess)
                            {
                                Program.log.Information("[TAPP-Scheduler] Job with JobID : " + prepopJob.JobID + " added successfully in Quartz Scheduler.");
                            }
                        }
                        // Recorded only after every job is processed. If anything above throws,
                        // the stored time stays old and the next tick retries the whole sync.
                        this.updateXMLModifiedTime(jobPolicyFilePath);
                        Program.log.Information("[TAPP-Scheduler] Modified Time Updated Successfully in prepop.xml file.");
                    }
                }

            }
            catch (Exception ex)
            {
                // The failure is written to both the log and the event log, and the timer keeps
                // firing.
                Program.log.Error("[TAPP-Scheduler] Failed to get updated pre-population jobs from LMC.Error Message : " + ex.Message);
                Program.EventLogger.WriteToLog("Failed to get updated pre-population jobs from LMC. Please check the below error for details.\nSystem Error:\n" + ex.Message,
                   System.Diagnostics.EventLogEntryType.Error, EventIDModule.IxdaDorPush, EventIDLogDescription.PPJobReadFailure);
            }
        }

        /// <summary>
        /// Builds &lt;install dir&gt;\policies\client\prepopjobs.xml, using a fixed default install
        /// folder when the InstallationDir registry value is missing or blank. It does not check
        /// that the file exists.
        /// </summary>
        private string GetJobFilePath()
        {
            try
            {
                RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                string briririoInstallationFilePath = this.GetRegistryValue(hklm, @"Software\Briririo", "InstallationDir");

                if (briririoInstallationFilePath == string.Empty)
                {
                    briririoInstallationFilePath = @"C:\Program Files\BriririoFAST";
                }
                briririoInstallationFilePath = briririoInstallationFilePath + @"\policies\client\";
                string jobPolicyFilePath = Path.Combine(briririoInstallationFilePath, jobXMLName);
                Program.log.Debug("[TAPP-Scheduler] Getting xml file path...." + jobPolicyFilePath);
                return jobPolicyFilePath;
            }
            catch (Exception e)
            {
                Program.log.Error("[TAPP-Scheduler] Error in getting the prepopulation xml file.Error Details : " + e.Message);
                return string.Empty;
            }
        }

        //Updating last modified time from memory (live process)
        private void updateXMLModifiedTime(string jobPolicyFilePath)
        {
            // Loads the XML again to read lastUpdated and stores it in the static field that
            // OnTimedEvent compares against.
            xmlLastModifiedTime = GetXmlFileTime(jobPolicyFilePath); //get the xml file last updated time
            Program.log.Debug("[TAPP-Scheduler] Last Modified Time in memory is updated to : " + xmlLastModifiedTime.ToString());
        }

        /// <summary>
        /// Event on timer to remove one-time pre-population jobs after one day from start creation
        /// </summary>
        private void onJobRemoveTimerEvent(object stateInfo)
        {
            try
            {
                string jobPolicyFilePath = GetJobFilePath();
                if (jobPolicyFilePath != string.Empty)
                {
                    objDs = (IPrePopJobDataSource)(new PpJobXMLDataSource());
                    Program.log.Debug("[TAPP-Scheduler] Reading Jobs from Prepopulation XML file");
                    List<PrePopulationJob> prepopJobList = objDs.GetPrePopJobs();

                    foreach (PrePopulationJob prepopJob in prepopJobList)
                    {
                        Program.log.Debug("[TAPP-Scheduler] Inside for loop of prepoplation");
                        //Delete One-time jobs if they were expired from start last day
                        if (prepopJob.Frequency.JobType == 0)
                        {
                            // StartTime uses the MMddyyyyHHmmss format and is compared with local
                            // DateTime.Now. For example, a start 30 hours ago gives 30 > 24 and
                            // sends a delete request; exactly 24 hours does not qualify.
                            DateTime jobStartDateTime = DateTime.ParseExact(prepopJob.StartTime, "MMddyyyyHHmmss", null);
                            TimeSpan timeDiff = DateTime.Now - jobStartDateTime;
                            Program.log.Debug("[TAPP-Scheduler] Time difference : " + timeDiff.TotalHours);

                            //One time job older than more than 24 hours
                            if (timeDiff.TotalHours > 24)
                            {
                                // .Result blocks this timer thread until the HTTP call finishes.
                                // This path only asks the LMS API to delete the job and does not
                                // touch the Quartz scheduler.
                                if (IsPrePopDeleted(prepopJob.JobID).Result)
                                {
                                    Program.log.Information("[TAPP-Scheduler] One Time Job with Job ID : " + prepopJob.JobID + " successfully deleted.");
                                }
                                else
                                {
                                    Program.log.Information("[TAPP-Scheduler] One Time Job with Job ID : " + prepopJob.JobID + " unable to be deleted.");
                                }

                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception, for example an unparsable StartTime, ends the sweep for the
                // remaining jobs until the next daily tick.
                Program.log.Error("[TAPP-Scheduler]  Error in Deleting one-time job. Error Details : " + e.Message);
            }
        }

        /// <summary>
        /// Only 200 OK counts as deleted. Any other code is logged and returns false, including the
        /// 500 that DeletePrePopJob returns in place of a thrown exception.
        /// </summary>
        private async Task<bool> IsPrePopDeleted(string jobID)
        {
            var statusCode = await this.DeletePrePopJob(jobID);

            if (statusCode != HttpStatusCode.OK)
            {
                Program.log.Error("[TAPP-Scheduler] Job with job ID :" + jobID + " could not be deleted. Please try again. Status code : " + statusCode.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Method to send delete request to LMS for delete pre-population job.
        /// </summary>
        /// <returns></returns>
        public async Task<HttpStatusCode> DeletePrePopJob(string jobID)
        {
            HttpResponseMessage response = null;
            try
            {
                // Sends DELETE to <base>/api/v1/pplmsjob/<jobID> through the shared static
                // HttpClient. Any exception, such as a connection or TLS failure, is reported as
                // InternalServerError instead of being thrown.
                string formattedURL = this.CreateBaseURL(baseURL);
                response = await client.DeleteAsync(formattedURL + "/api/v1/pplmsjob/" + jobID);

            }
            catch (Exception)
            {
                return HttpStatusCode.InternalServerError;
            }

            return response.StatusCode;
        }

        /// <summary>
        /// Create LMS base URL by adding details in address
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private string CreateBaseURL(string url)
        {
            // Starts from the built-in default and replaces the host with the LMS IP from
            // RegistryHelper when that value is non-null. If that lookup throws, the error is
            // logged and the default is returned.
            string URL = @"https://127.0.0.1/lms";
            try
            {
                RegistryHelper reg = new RegistryHelper();
                string ipAddr = reg.GetLMSIP();
                if (ipAddr != null)
                {
                    URL = @"https://" + ipAddr + "/lms";
                }
                Program.log.Debug("[TAPP-Scheduler] Base URL created successfully with value " + URL);
            }
            catch (Exception e)
            {
                Program.log.Error("[TAPP-Scheduler] Error in creating base URL.Error : " + e.Message);
            }
            return URL;
        }

        /// <summary>
        /// Gets the sub key.
        /// </summary>
        /// <param name="hklm"></param>
        /// <param name="subKey"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private String GetRegistryValue(RegistryKey hklm, string subKey, string value)
        {
            // Returns string.Empty for a missing subkey, a missing value or a blank one, so
            // callers test for a single empty marker. A non-string value makes the cast throw.
            RegistryKey key = hklm.OpenSubKey(subKey);
            if (key == null)
            {
                return string.Empty;
            }
            string path = (string)key.GetValue(value);

            if (string.IsNullOrWhiteSpace(path))
            {
                return string.Empty;
            }
            return path;
        }

        /// <summary>
        /// Gets the xml file updated time.
        /// </summary>
        /// <param name="jobPolicyFilePath"></param>
        /// <returns></returns>
        private DateTime GetXmlFileTime(string jobPolicyFilePath)
        {
            // Reads the root element's lastUpdated attribute and parses it with Convert.ToDateTime
            // under the current culture. A missing attribute throws NullReferenceException, and
            // unparsable text throws FormatException.
            return Convert.ToDateTime(XDocument.Load(jobPolicyFilePath).Root.Attribute("lastUpdated").Value);
        }

        /// <summary>
        /// Only EDGE lets Start continue.
        /// </summary>
        private enum SERVERROLE
        {
            EDGE = 0,
            NOROLE = 1,
        }
    }
}
