/*
 * Holds three separate parts of the service. ConfigFileMonitor watches the application's
 * configuration file and, on each change, rereads appSettings to move the shared Serilog level
 * switch. PpJobXMLDataSource reads pre-population job definitions from an XML file under an
 * install directory taken from the registry. Each of its public methods loads the file into the
 * shared xDoc field, reads it and clears the field in a finally block, so no document is kept
 * between calls. ProjectInstaller registers the process as an automatically starting Windows
 * service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Serilog.Events;
using EventLoggerLib; //Added for EventLogger Support
using Microsoft.Win32;
using IxdaDor.Models;

namespace IxdaDor
{
    /// <summary>
    /// Monitors the configuration file to change log level on the fly.
    /// </summary>
    public class ConfigFileMonitor
    {
        /// <summary>
        /// Static so the watcher stays referenced for the life of the process and keeps raising
        /// events after BeginConfigFilesMonitor returns.
        /// </summary>
        private static FileSystemWatcher _watcher;
        private static string _configFilePath = "";
        private static string _configFileName = "";

        /// <summary>
        /// Static method used to begin watching file for changes.
        /// </summary>
        /// <param name="fileToMonitor"></param>
        public static void BeginConfigFilesMonitor(String fileToMonitor)
        {

            // Splits the full path into folder and file name: for "C:\svc\app.config" the name is
            // "app.config" and the folder, the text before the first occurrence of that name, is
            // "C:\svc\".
            _configFileName = Path.GetFileName(fileToMonitor);
            _configFilePath = fileToMonitor.Substring(0, fileToMonitor.IndexOf(_configFileName));
            WatchConfigFiles(_configFilePath, _configFileName);
        }

        /// <summary>
        /// Watches only the single file named by filteredBy inside targetDir and sends its change
        /// events to FileChanged.
        /// </summary>
        private static void WatchConfigFiles(string targetDir, string filteredBy)
        {
            _watcher = new FileSystemWatcher();
            _watcher.Path = targetDir;
            //Filtering out files we don't need to see.
            _watcher.Filter = filteredBy;
            //watch these things for changes.
            _watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.LastAccess;

            _watcher.EnableRaisingEvents = true;

            //If any of the above changes we'll handle it.
            _watcher.Changed += new FileSystemEventHandler(FileChanged);
        }

        /// <summary>
        /// Runs on a watcher thread each time the file's write or access time changes; each run
        /// rereads the setting from disk, so repeated events for one save set the same level again.
        /// </summary>
        protected static void FileChanged(Object sender, FileSystemEventArgs e)
        {
            try
            {
                // RefreshSection drops the cached appSettings so the next read comes from the file
                // on disk rather than from the values loaded at startup.
                ConfigurationManager.RefreshSection("appSettings");

                // Only these four names are recognised, compared case-sensitively; any other
                // value, such as "Error", or a missing key (null) falls to default and leaves the
                // current level unchanged.
                switch (ConfigurationManager.AppSettings["serilog:minimum-level"])
                {
                    case "Information":
                        Program.levelSwitch.MinimumLevel = LogEventLevel.Information;
                        break;
                    case "Verbose":
                        Program.levelSwitch.MinimumLevel = LogEventLevel.Verbose;
                        break;
                    case "Warning":
                        Program.levelSwitch.MinimumLevel = LogEventLevel.Warning;
                        break;
                    case "Debug":
                        Program.levelSwitch.MinimumLevel = LogEventLevel.Debug;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {

                // Errors are logged and not rethrown, so a bad edit to the file does not end the
                // handling of later changes.
                Program.log.Error("[ConfigFileMonitor] Error in Config File Monitor : " + ex.Message);
                Program.EventLogger.WriteToLog("Error in Config File Monitor : " + ex.Message, System.Diagnostics.EventLogEntryType.Error, EventIDModule.ConfigFileMonitor, EventIDLogDescription.Configuration);
            }
        }

    }

    /// <summary>
    /// Class to manage pre-population job using XML operations.
    /// </summary>
    public class PpJobXMLDataSource : IPrePopJobDataSource
    {
        /// <summary>
        /// File name of the job definitions, looked up in the policies\client folder under the
        /// install directory.
        /// </summary>
        private const string jobsXMLName = "prepopjobs.xml";
        /// <summary>
        /// Shared by all methods of the instance; it holds a document only between a LoadXML call
        /// and the matching UnloadXML, and is null otherwise.
        /// </summary>
        private XDocument xDoc = null;

        /// <summary>
        /// Loads Pre-population Job xml file into an XML Document format
        /// </summary>
        private void LoadXML()
        {
            try
            {
                // The install directory comes without a trailing backslash, so the literal
                // supplies it, giving <install dir>\policies\client\prepopjobs.xml.
                string jobXMLPath = GetDefaultInstallDir() + @"\policies\client\" + jobsXMLName;

                if (File.Exists(jobXMLPath))
                {
                    if (xDoc != null)
                    {
                        xDoc = null;
                    }
                    // Parse errors from XDocument.Load are not FileNotFoundException, so they are
                    // not caught here and reach the caller unchanged.
                    xDoc = XDocument.Load(jobXMLPath);
                }
                else
                {
                    // Sends a missing file through the same catch as a file that vanishes between
                    // the check and the load, so both end as PrepopJobManagementException.
                    throw new FileNotFoundException();
                }
            }
            catch (FileNotFoundException)
            {
                Program.log.Error("[Get-JobList] Error loading Pre-population Job file. Please verify that the Pre-population Job file exists in the installation folder.", EventLogEntryType.Error, CategoryType.Cached_Content_Retrieval, EventIdType.Conflict_or_Duplicate_Specified);
                Program.EventLogger.WriteToLog("[Get-JobList] Error loading Pre-population Job file. Please verify that the Pre-population Job file exists in the installation folder.", EventLogEntryType.Error, CategoryType.Cached_Content_Retrieval, EventIdType.Conflict_or_Duplicate_Specified);
                // Callers receive this exception carrying an error code string instead of the
                // framework exception.
                throw new PrepopJobManagementException("ERROR_PREPOP_JOB_FILE_NOT_FOUND");
            }
        }

        /// <summary>
        /// Unloads the Pre-population Job XML file
        /// </summary>
        private void UnloadXML()
        {
            // Every public method calls this in its finally block so the document is released
            // after each read.
            xDoc = null;
        }

        /// <summary>
        /// Gets the installation directory from the registry, or the default one.
        /// </summary>
        /// <returns></returns>
        private string GetDefaultInstallDir()
        {
            // This hard-coded folder is kept when the registry key is absent or its
            // InstallationDir value is empty or whitespace.
            string defaultInstallDir = @"C:\Program Files\BriririoFAST";

            // Opens the 64-bit view of HKLM explicitly, so a 32-bit process reads the same key as
            // a 64-bit one instead of being redirected to the Wow6432Node branch.
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry64))
            {

                RegistryKey briririoKey = hklm.OpenSubKey(@"Software\Briririo");
                if (briririoKey != null)
                {
                    String installDir = (String)briririoKey.GetValue("InstallationDir");
                    if (!String.IsNullOrWhiteSpace(installDir))
                    {
                        defaultInstallDir = installDir;
                    }
                }
            }
            return defaultInstallDir;
        }
        /// <summary>
        /// Returns the job XML element for the given job ID value
        /// </summary>
        /// <param name="jobId">Job ID of the required job</param>
        /// <returns></returns>
        private XElement QueryXMLJobById(int jobId, String notFoundErrorMsg)
        {

            // Searches every Job element at any depth and compares the id attribute as text, so
            // jobId 7 matches id="7" but not id="07". Each Job checked before the match must carry
            // an id attribute, and the first match wins if ids repeat.
            XElement requiredXMLJob = xDoc.Root.Descendants("Job")
                                          .FirstOrDefault(r => r.Attribute("id").Value == jobId.ToString());
            if (requiredXMLJob == null)
            {
                // The caller's message prefix comes first so the log shows which operation failed.
                Program.EventLogger.WriteToLog(notFoundErrorMsg +
                    $"Pre-Population job with id [{jobId}] not found.", EventLogEntryType.Error, CategoryType.Cached_Content_Retrieval, EventIdType.Conflict_or_Duplicate_Specified);
                throw new PrepopJobDetailsException("ERROR_JOB_NOT_FOUND");
            }
            return requiredXMLJob;
        }

        /// <summary>
        /// Returns a Pre-Population Job model object for the required xml element.
        /// </summary>
        /// <returns></returns>
        private PrePopulationJob GetJobDetails(XElement xmlJob)
        {
            PrePopulationJob ppJob=null;
            try
            {
                // Each Frequency child (Type, Value, ExecuteAt) must exist; a missing element
                // makes .Value throw, and this method's catch does not handle that, so it goes to
                // the caller.
                JobFrequency jobFrequency = new JobFrequency(xmlJob.Element("Frequency").Element("Type").Value,
                                                xmlJob.Element("Frequency").Element("Value").Value,
                                                xmlJob.Element("Frequency").Element("ExecuteAt").Value);

                PathFilters pathFilters;
                // ExtensionFlag "0" selects the constructor without an extensions list; any other
                // value, for example "1", also requires an Extensions element.
                if (xmlJob.Element("PathFilters").Element("ExtensionFlag").Value == "0")
                {
                    pathFilters = new PathFilters(xmlJob.Element("PathFilters").Element("UNCPath").Value,
                                                  xmlJob.Element("PathFilters").Element("Recursive").Value,
                                                  xmlJob.Element("PathFilters").Element("MetadataOnly").Value,
                                                  xmlJob.Element("PathFilters").Element("ExtensionFlag").Value,
                                                  xmlJob.Element("PathFilters").Element("LastModifiedTime").Value);
                }

                else
                {
                    pathFilters = new PathFilters(xmlJob.Element("PathFilters").Element("UNCPath").Value,
                                                   xmlJob.Element("PathFilters").Element("Recursive").Value,
                                                   xmlJob.Element("PathFilters").Element("MetadataOnly").Value,
                                                   xmlJob.Element("PathFilters").Element("ExtensionFlag").Value,
                                                   xmlJob.Element("PathFilters").Element("Extensions").Value,
                                                   xmlJob.Element("PathFilters").Element("LastModifiedTime").Value);
                }

                // Collects every CacheName under any CacheNames element, in document order, into
                // an array sized from the count.
                IEnumerable<XElement> cacheNameArr = xmlJob.Elements("CacheNames").Elements("CacheName");
                String[] caches = new String[cacheNameArr.Count()];
                int i = 0;

                foreach (XElement xe in cacheNameArr)
                {
                    caches[i] = xe.Value;
                    i++;
                }
          
                // The job is kept only for this machine or for all machines. The host name is
                // upper-cased and matched exactly, so for host "edge01" the entry must read
                // "EDGE01"; the literal "*All*" matches any host.
                if (caches.Contains(Dns.GetHostName().ToUpper()) || caches.Contains("*All*"))
                {
                    ppJob = new PrePopulationJob(xmlJob.Element("JobID").Value,
                                                caches,
                                                pathFilters,
                                                jobFrequency,
                                                xmlJob.Element("StartTime").Value,
                                                xmlJob.Element("StopTime").Value);
                    // Checked first, so a job listing both "*All*" and this host is logged as an
                    // all-edges job.
                    if (caches.Contains("*All*"))
                    {
                        Program.log.Debug("Job Added for All Edges");
                    }
                    else if (caches.Contains(Dns.GetHostName().ToUpper()))
                    {
                        Program.log.Debug("Job Added for " + Dns.GetHostName() + " Edge");
                    }
                }
                else
                {
                    // Null marks a job not assigned to this host; GetPrePopJobs skips it, and
                    // GetJobDetails(int) returns it as is.
                    ppJob = null;
                }

            }
            catch(PrepopJobDetailsException ex)
            {
                throw ex;
            }
            return ppJob;
        }

        /// <summary>
        /// Returns a list of pre-population jobs stored in an XML File.
        /// </summary>
        /// <returns></returns>
        public List<PrePopulationJob> GetPrePopJobs()
        {
            List<PrePopulationJob> populationJobs = new List<PrePopulationJob>();
            // LoadXML is outside the try, so a missing file surfaces as its own
            // PrepopJobManagementException rather than the invalid-XML one, and the finally does
            // not run for it.
            this.LoadXML();
            try
            {
                // Reads only the direct children of the root's Jobs element. Any exception while
                // building them, including a missing element, becomes ERROR_INVALID_XML_OPERATION
                // and the partly built list is discarded.
                foreach (XElement xmlJob in xDoc.Root.Element("Jobs").Elements())
                {
                    PrePopulationJob ppJob = GetJobDetails(xmlJob);
                    if (ppJob != null)
                    {
                        populationJobs.Add(ppJob);
                    }
                }

            }
            catch (Exception ex)
            {
                Program.log.Error("[Get-PrePopulationJobLIST] Invalid XML operation.Please check the below error for details.\nSystem Error:\n" + ex.Message, EventLogEntryType.Error, CategoryType.Cached_Content_Retrieval, EventIdType.Conflict_or_Duplicate_Specified);
                Program.EventLogger.WriteToLog("[Get-PrePopulationJobLIST] Invalid XML operation.Please check the below error for details.\nSystem Error:\n" + ex.Message, EventLogEntryType.Error, CategoryType.Cached_Content_Retrieval, EventIdType.Conflict_or_Duplicate_Specified);
                throw new PrepopJobManagementException("ERROR_INVALID_XML_OPERATION");
            }
            finally
            {
                this.UnloadXML();
            }
            return populationJobs;
        }

        /// <summary>
        /// Returns the job details for the specified job ID
        /// </summary>
        /// <param name="jobId">Job ID of the required job</param>
        /// <returns></returns>
        public PrePopulationJob GetJobDetails(int jobId)
        {
            // This placeholder is replaced by the result of GetJobDetails, which is null when the
            // job exists but is not assigned to this host.
            PrePopulationJob requiredJob = new PrePopulationJob();
            this.LoadXML();
            try
            {
                // Unlike GetPrePopJobs, this finds the job by the id attribute of Job elements. A
                // missing id raises PrepopJobDetailsException, which passes through because only
                // XmlException is caught.
                XElement xmlJob = this.QueryXMLJobById(jobId, "[Get-PrePopJobDetails] Job details fetching failed.");
                requiredJob = GetJobDetails(xmlJob);
            }
            catch (System.Xml.XmlException ex)
            {
                Program.log.Error("[Get-PrePopulationJobDetails] Invalid XML operation.Please check the below error for details.\nSystem Error:\n" + ex.Message, EventLogEntryType.Error, CategoryType.Cached_Content_Retrieval, EventIdType.Conflict_or_Duplicate_Specified);
                Program.EventLogger.WriteToLog("[Get-PrePopulationJobDetails] Invalid XML operation.Please check the below error for details.\nSystem Error:\n" + ex.Message, EventLogEntryType.Error, CategoryType.Cached_Content_Retrieval, EventIdType.Conflict_or_Duplicate_Specified);
                throw new PrepopJobManagementException("ERROR_INVALID_XML_OPERATION");
            }
            finally
            {
                this.UnloadXML();
            }
            return requiredJob;
        }

        /// <summary>
        /// Returns the XML file modified status, based on the latest modified timestamp stored in the received string against the timestamp stored in the
        /// XML Document.
        /// </summary>
        /// <returns></returns>
        public bool GetXMLModifiedStatus(String receivedTS)
        {
            // Starts as true, so an empty or whitespace receivedTS always reports the file as
            // modified.
            bool isModified = true;
            this.LoadXML();
            try
            {
                // The root element must carry a lastUpdated attribute holding the stored
                // timestamp.
                String latestTS = xDoc.Root.Attribute("lastUpdated").Value;

                if (!String.IsNullOrWhiteSpace(receivedTS))
                {
                    DateTime caTimestamp;
                    // Parse failures are ignored: a string that does not parse leaves
                    // DateTime.MinValue. So a received "abc" against a stored "xyz" compares equal
                    // and the result is false.
                    DateTime.TryParse(latestTS, out caTimestamp);
                    DateTime caReceivedTimestamp;
                    DateTime.TryParse(receivedTS, out caReceivedTimestamp);
                    // Equality is on the parsed instants, so the same time written in two formats
                    // counts as unmodified.
                    if (caReceivedTimestamp == caTimestamp)
                    {
                        isModified = false;
                    }
                }

            }
            catch (System.Xml.XmlException ex)
            {
                Program.log.Error("[Get-XMLModifiedStatus] Invalid XML operation.Please check the below error for details.\nSystem Error:\n" + ex.Message, EventLogEntryType.Error, CategoryType.Cached_Content_Retrieval, EventIdType.Conflict_or_Duplicate_Specified);
                Program.EventLogger.WriteToLog("[Get-XMLModifiedStatus] Invalid XML operation.Please check the below error for details.\nSystem Error:\n" + ex.Message, EventLogEntryType.Error, CategoryType.Cached_Content_Retrieval, EventIdType.Conflict_or_Duplicate_Specified);
                throw new PrepopJobManagementException("ERROR_INVALID_XML_OPERATION");
            }
            finally
            {
                this.UnloadXML();
            }
            return isModified;
        }

    }

    /// <summary>
    /// RunInstaller(true) lets the installer tool find this class and run it when the assembly is
    /// installed.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private System.ComponentModel.IContainer components;
        private System.ServiceProcess.ServiceInstaller serviceInstaller1;
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Disposes the designer container, when present, before the base installer's own cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Creates the service and process installers and sets the service to start automatically
        /// after the HTTP service and to run as LocalSystem. Both are added to Installers so
        /// installation registers the service.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.Description = "Executes and Manages the GFC Pre-population jobs. See the Global File Cache user" +
    " guide for more information.";
            this.serviceInstaller1.DisplayName = "GFC Pre-Population Client";
            this.serviceInstaller1.ServiceName = "IxdaDorService";
            this.serviceInstaller1.ServicesDependedOn = new string[] {
        "HTTP"};
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceInstaller1,
            this.serviceProcessInstaller1});

        }
    }

}
