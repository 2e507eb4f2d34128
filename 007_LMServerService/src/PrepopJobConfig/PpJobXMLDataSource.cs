using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using Microsoft.Win32;
using LMServerService.Models;

namespace LMServerService.PrepopJobConfig
{
    /// <summary>
    /// Class that handles Prepop job's data source operations.
    /// This class is used in Prepopulation Job CRUD operations.
    /// </summary>
    public class PpJobXMLDataSource : IPrePopJobDataSource
    {
        /// <summary>
        /// File name of prepop jobs
        /// </summary>
        private const string jobsXMLName = "prepopjobs.xml";

        /// <summary>
        /// Xml document of prepopulation jobs.
        /// </summary>
        private XDocument xDoc;
        
        /// <summary>
        /// Loads the prepopulation jobs from the XML file.
        /// </summary>
        private void LoadXML()
        {
            try
            {
                string filepath = GetDefaultInstallDir() +
                                  "\\policies\\server\\" + jobsXMLName;

                // A missing file is created as an empty job list with a fresh timestamp. A first
                // read on a new install therefore writes to disk.
                if (File.Exists(filepath))
                {
                    if (xDoc != null)
                    {
                        xDoc = null;
                    }
                    // The whole document is read from disk on every public call, so changes made
                    // to the file outside this service are picked up.
                    xDoc = XDocument.Load(filepath);
                }
                else
                {
                    //Create new empty xml
                    xDoc = new XDocument(
                        new XDeclaration("1.0", "utf-8", "yes"),
                        new XElement("PrePopJobs",
                            new XAttribute("version", "1.0"),
                            new XAttribute("lastUpdated", DateTime.UtcNow.ToString("s")),
                            new XElement("Jobs")
                        )
                    );
                    // This save fails if the policies\server folder does not exist. Only
                    // FileNotFoundException is translated below, and DirectoryNotFoundException is
                    // a separate type.
                    xDoc.Save(filepath);
                }
            }
            catch (FileNotFoundException)
            {
                // File cannot be found
                Program.EventLogger.WriteToLog("[Get-PrePopJobDETAIL] Error loading Pre-population Job file. Please verify that the Pre-population Job file exists in the installation folder.",
                    System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.DBError);
                // Only FileNotFoundException is translated here. Parse errors from Load surface as
                // XmlException and are thrown before the callers' try blocks, so callers do not
                // log or wrap them.
                throw new PrepopJobManagementException("ERROR_PREPOP_JOB_FILE_NOT_FOUND");
            }
        }

        private void UnloadXML()
        {
            xDoc = null;
        }

        private string GetDefaultInstallDir()
        {
            const string TALONINSTFOLDER = "C:\\Program Files\\BriririoFAST";
            string retVal;

            // The 64-bit view is read explicitly, so a 32-bit process still sees the 64-bit
            // registry entries.
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                // The path uses a backslash, the registry path separator. If the key is not
                // found, the hard-coded folder below is used.
                RegistryKey productKey = hklm.OpenSubKey("Software\\Briririo");
                if (productKey == null)
                {
                    //Did not find the product registry key under LOCAL_MACHINE
                    //Attempt BRIRIRIO default hardcoded path
                    retVal = TALONINSTFOLDER;
                }
                else
                {
                    //Get the installation directory

                    string installDir = (string)productKey.GetValue("InstallationDir");

                    // An empty or whitespace InstallationDir is treated the same as a missing key.
                    if (string.IsNullOrWhiteSpace(installDir))
                    {
                        //Not found in Registry directory
                        //Attempt BRIRIRIO default hardcoded path
                        retVal = TALONINSTFOLDER;
                    }
                    else
                    {
                        retVal = installDir;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Save prepopulation jobs as xml to the file.
        /// </summary>
        /// <param name="loadAfterSave">loadAfterSave if true then reload the xml after save.</param>
        private void SaveXML(bool loadAfterSave = false)
        {
            try
            {
                string filepath = GetDefaultInstallDir() +
                                  "\\policies\\server\\" + jobsXMLName;

                xDoc.Save(filepath);
                // When loadAfterSave is true, the in-memory tree is replaced by what was actually
                // written.
                if (loadAfterSave)
                {
                    xDoc = null;
                    xDoc = XDocument.Load(filepath);
                }
            }
            catch (FileNotFoundException)
            {
                // File cannot be found
                Program.EventLogger.WriteToLog("[Get-PrePopJobDETAIL] Error loading Pre-population Job file. Please verify that the Pre-population Job file exists in the installation folder.",
                    System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.DBError);
                throw new PrepopJobManagementException("ERROR_PREPOP_JOB_FILE_NOT_FOUND");
            }
        }

        /// <summary>
        /// Generates JobId
        /// </summary>
        /// <param name="lastId">jobId if exists.</param>
        /// <returns>Returns generated jobId.</returns>
        private int GenerateJobId(XAttribute lastId)
        {
            //check xml jobs last id
            if (lastId == null || String.IsNullOrEmpty(lastId.Value))
            {
                Program.EventLogger.WriteToLog("[Get-PrePopJobDetails] Error generating jobId. The base JobID attribute/value missing from the <Jobs> node.", System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.DBError);
                return 0;
            }

            int lastJobId = 0;
            try
            {
                lastJobId = Convert.ToInt32(lastId.Value);
            }
            catch
            {
                Program.EventLogger.WriteToLog("[Get-PrePopJobDetails] Error generating JobId. Invalid base jobID Value.",
                    System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.DBError);
            }
            // If the value could not be parsed, lastJobId stays 0 and the result is 1. The result
            // is also 1 when the attribute is missing, since 0 is returned above. An attribute
            // value of int.MaxValue wraps to int.MinValue, because the increment is unchecked.
            return ++lastJobId;
        }

        /// <summary>
        /// Find the details of job by id as xml element.
        /// </summary>
        /// <param name="jobId">Job ID to be queried.</param>
        /// <param name="notFoundErrorMsg">Customized error message specifying reason of failure to fetch job details.</param>
        /// <returns>Return the requested job.</returns>
        private XElement QueryXMLJobById(string jobId, string notFoundErrorMsg)
        {
            // Only direct Job elements under Jobs are matched. A Job without a JobID element
            // throws NullReferenceException here, and that exception is not turned into
            // ERROR_JOB_NOT_FOUND. If two jobs share an id, only the first in document order is
            // returned, updated or deleted.
            var xmlJob = (from r in xDoc.Root.Elements("Jobs").Descendants("Job")
                        where r.Element("JobID").Value == jobId.ToString()
                        select r).FirstOrDefault();

            if (xmlJob == null)
            {
                //Did not find the JobID in the XML document
                Program.EventLogger.WriteToLog(notFoundErrorMsg + "Pre-Population job with id [" + jobId + "] not found.", System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.DBError);
                throw new PrepopJobDetailsException("ERROR_JOB_NOT_FOUND");
            }

            return xmlJob;
        }

        /// <summary>
        /// Convert the xml element to prepop job object.
        /// </summary>
        /// <param name="xmlJob">XML element representation of prepop job</param>
        /// <returns>Return job details.</returns>
        private PrePopulationJob GetJobDetails(XElement xmlJob)
        {
            PrePopulationJob jobDetails;
            try
            {
                PathFilters pathFilters;
                // ExtensionFlag "0" means no Extensions element is present, so the overload
                // without extensions is used. Any other value requires Extensions, or Value throws
                // NullReferenceException.
                if (xmlJob.Element("PathFilters").Element("ExtensionFlag").Value == "0")
                {
                    pathFilters = new PathFilters(
                    xmlJob.Element("PathFilters").Element("UNCPath").Value,
                    xmlJob.Element("PathFilters").Element("Recursive").Value,
                    xmlJob.Element("PathFilters").Element("MetadataOnly").Value,
                    xmlJob.Element("PathFilters").Element("ExtensionFlag").Value,
                    xmlJob.Element("PathFilters").Element("LastModifiedTime").Value
                    );
                }
                else
                {
                    pathFilters = new PathFilters(
                    xmlJob.Element("PathFilters").Element("UNCPath").Value,
                    xmlJob.Element("PathFilters").Element("Recursive").Value,
                    xmlJob.Element("PathFilters").Element("MetadataOnly").Value,
                    xmlJob.Element("PathFilters").Element("ExtensionFlag").Value,
                    xmlJob.Element("PathFilters").Element("Extensions").Value,
                    xmlJob.Element("PathFilters").Element("LastModifiedTime").Value
                    );
                }
                JobFrequency Frequency = new JobFrequency(
                    xmlJob.Element("Frequency").Element("Type").Value,
                    xmlJob.Element("Frequency").Element("Value").Value,
                    xmlJob.Element("Frequency").Element("ExecuteAt").Value
                    );

                IEnumerable<XElement> cachenames = xmlJob.Elements("CacheNames").Elements("CacheName");
                // The array is sized from a first enumeration of the query and filled on a second
                // one. Both walk the same unchanged tree, so the counts match.
                string[] cacheCollection = new string[cachenames.Count()];
                int arrayIndex = 0;
                foreach (var cache in cachenames)
                {
                    cacheCollection[arrayIndex] = cache.Value;
                    arrayIndex++;
                }

                jobDetails = new PrePopulationJob(
                    xmlJob.Element("JobID").Value,
                    cacheCollection,
                    pathFilters,
                    Frequency,
                    xmlJob.Element("StartTime").Value,
                    xmlJob.Element("StopTime").Value
                    );
            }
            catch(PrepopJobDetailsException)
            {
                throw;
            }

            return jobDetails;
        }

        /// <summary>
        /// Update timestamp of prepop jobs xml document. Call this function after every change (insert, update or delete) in the XML document.
        /// </summary>
        private void UpdateTimeStamp()
        {
            try
            {
                // A missing lastUpdated attribute is skipped without error. Clients then keep
                // comparing against whatever value the file has, or get "changed" if it cannot be
                // read.
                xDoc.Root.Attribute("lastUpdated").SetValue(DateTime.UtcNow.ToString("s"));
            }
            catch
            {
                //Skip the TimeStamp update
            }
        }
        #region Public Methods

        /// <summary>
        /// Gets all the Pre-population jobs with their details.
        /// </summary>
        /// <returns>Returns the list of Pre-population jobs.</returns>
        public List<PrePopulationJob> GetPrePopJobs()
        {
            List<PrePopulationJob> jobs = new List<PrePopulationJob>();
            LoadXML();

            try
            { 
                // Every grandchild of the root is read as a job, not only the Job elements under
                // Jobs. Any other element nested one level down will fail inside GetJobDetails.
                foreach (var xmlJob in xDoc.Root.Elements().Elements())
                {
                    var jobDetails = GetJobDetails(xmlJob);

                    //Append to the return list
                    jobs.Add(jobDetails);
                }
            }
            catch (System.Xml.XmlException ex)
            {
                //Log the error.
                Program.EventLogger.WriteToLog("[Get-PrePopulationJobLIST] Invalid XML operation." +
                    "Please check the below error for details.\nSystem Error:\n" + ex.Message,
                    System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.DBError);
                throw new PrepopJobManagementException("ERROR_INVALID_XML_OPERATION");
            }
            finally
            {
                // The document is released after each public call, whether it succeeded or failed.
                // The next call reloads it from disk.
                UnloadXML();
            }

            return jobs;
        }

        /// <summary>
        /// Get Pre-Population job details based on JobID
        /// </summary>
        /// <param name="jobId">Job Id of prepop job to be queried.</param>
        /// <returns>PrePopulationJob object which holds details of the Prepop job.</returns>
        public PrePopulationJob GetPrePopJobDetails(string jobId)
        {
            // This default is returned only if no exception escapes. A job that is not found
            // throws ERROR_JOB_NOT_FOUND instead.
            PrePopulationJob prepoptulationJob = new PrePopulationJob();

            LoadXML();
            //Must reload here, so that when a View Job Details operation comes then
            //the latest file data will show up on the client dialog.
            //Otherwise the timestamp and the data returned will not be synched

            try
            {
                var xmlJob = QueryXMLJobById(jobId, "[Get-PrePopJobDetails] Job details fetching failed.");
                prepoptulationJob = GetJobDetails(xmlJob);
            }
            catch (System.Xml.XmlException ex)
            {
                Program.EventLogger.WriteToLog("[Get-PrePopulationJobDetails] Invalid XML operation." +
                    "Please check the below error for details.\nSystem Error:\n" + ex.Message,
                    System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.DBError);
                throw new PrepopJobManagementException("ERROR_INVALID_XML_OPERATION");
            }
            finally
            {
                UnloadXML();
            }

            return prepoptulationJob;
        }

        /// <summary>
        /// Gets whether the job list xml file has been modified or not.
        /// This is done by having the clients send over their last known
        /// recorded lastUpdated time stamp.
        /// </summary>
        /// <param name="receivedTS">String containing the last known timestamp.</param>
        /// <returns>Bool indicating yes or no to updated job list.</returns>
        public bool GetJobModifiedStatus(string receivedTS)
        {
            // The default is "changed", so any path that does not prove equality makes the client
            // refresh.
            bool statusChanged = true;
            string xDocTimestamp = string.Empty;

            LoadXML();

            try
            {
                xDocTimestamp = xDoc.Root.Attribute("lastUpdated").Value;

                // A null, empty or whitespace timestamp always reports "changed", so a new client
                // fetches the full list.
                if (!string.IsNullOrWhiteSpace(receivedTS))
                {
                    //DateTime based comparison
                    DateTime xDocTimestampDT;
                    // The TryParse results are ignored. A value that fails to parse becomes
                    // DateTime.MinValue, so two unparseable timestamps compare equal and report
                    // "not changed".
                    DateTime.TryParse(xDocTimestamp, out xDocTimestampDT);
                    DateTime receivedTSDT;
                    DateTime.TryParse(receivedTS, out receivedTSDT);
                    // The stored value is written with format "s", which is whole seconds and UTC
                    // with no zone marker. The client should send back exactly the value it last
                    // received. A string that parses to a different instant reports "changed".
                    if (receivedTSDT == xDocTimestampDT)
                    {
                       statusChanged = false;
                    }
                }
            }
            catch (System.Xml.XmlException ex)
            {
                Program.EventLogger.WriteToLog("[Get-PrePopJobSummary] Invalid XML operation." +
                    "Please check the below error for details.\nSystem Error:\n" + ex.Message,
                    System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.DBError);
                throw new PrepopJobManagementException("ERROR_INVALID_XML_OPERATION");
            }
            finally
            {
                UnloadXML();
            }

            return statusChanged;
        }

        /// <summary>
        /// Gets the prepopulation job xml file's string sequence. This method is used for synchronising peer servers.
        /// </summary>
        /// <returns>The prepopulation jobs as string.</returns>
        public string GetPrePopJobAsString()
        {
            string prepopJobAsString = string.Empty;
            LoadXML();

            try
            {
                // This is the in-memory tree, formatted without the XML declaration. It is not the
                // raw file bytes.
                prepopJobAsString = xDoc.ToString();
            }
            catch (System.Xml.XmlException ex)
            {
                Program.EventLogger.WriteToLog("[Get-PrePopJobSummary] Invalid XML operation." +
                    "Please check the below error for details.\nSystem Error:\n" + ex.Message,
                    System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.DBError);
                throw new PrepopJobManagementException("ERROR_INVALID_XML_OPERATION");
            }
            finally
            {
                UnloadXML();
            }

            return prepopJobAsString;
        }

        /// <summary>
        /// Create a Pre-Population Job
        /// </summary>
        /// <param name="jobParams">New Pre-Population Job to be created</param>
        public void CreatePrePopJob(PrePopulationJob jobParams)
        {            

            LoadXML();

            try
            {
                // The JobID is taken from the caller as given. There is no check for an existing
                // job with the same id before adding.
                xDoc.Root.Element("Jobs").Add(
                    new XElement("Job",
                        new XElement("JobID", jobParams.JobID),
                        new XElement("CacheNames",
                            jobParams.CacheName.Select(
                                l => new XElement("CacheName", l))
                        ),
                        new XElement("PathFilters",
                            new XElement("UNCPath", jobParams.Filters.UNCPath),
                            new XElement("Recursive", jobParams.Filters.Recursive),
                            new XElement("MetadataOnly", jobParams.Filters.MetadataOnly),
                            new XElement("ExtensionFlag", (int)jobParams.Filters.ExtensionFlag),
                            ((int)jobParams.Filters.ExtensionFlag == 0) ? null : new XElement("Extensions", jobParams.Filters.Extensions),
                            new XElement("LastModifiedTime", jobParams.Filters.LastModifiedTime)
                        ),
                        new XElement("Frequency",
                            new XElement("Type", jobParams.Frequency.JobType),
                            new XElement("Value", jobParams.Frequency.Value),
                            new XElement("ExecuteAt", jobParams.Frequency.ExecuteAt)
                        ),
                        new XElement("StartTime", jobParams.StartTime),
                        new XElement("StopTime", jobParams.StopTime)
                    )
                );

                // The timestamp is set before saving, so the file and its lastUpdated value are
                // written together in one save.
                UpdateTimeStamp();
                SaveXML();
            }
            catch (System.Xml.XmlException ex)
            {
                //Log the error.
                Program.EventLogger.WriteToLog("[Create-PrePopulationJob] Invalid XML operation." +
                    "Please check the below error for details.\nSystem Error:\n" + ex.Message,
                    System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.DBError);
                throw new PrepopJobManagementException("ERROR_INVALID_XML_OPERATION");
            }
            finally
            {
                UnloadXML();
            }
        }

        /// <summary>
        /// Update a Pre-Population Job
        /// </summary>
        /// <param name="jobId">Job ID of the Pre-Population Job</param>
        /// <param name="jobParams">Job Parameters to update the job</param>
        public void UpdatePrePopJob(string jobId, PrePopulationJob jobParams)
        {
            LoadXML();

            try
            {
                var xmlJob = QueryXMLJobById(jobId, "[Update-PrePopJobDetails] Failed to update Pre-Population Job.");

                // JobID and CacheNames are not changed by an update. Only the filters, start and
                // stop times and frequency are rewritten.
                xmlJob.Element("PathFilters").Element("UNCPath").ReplaceNodes(jobParams.Filters.UNCPath.ToString());
                xmlJob.Element("StartTime").ReplaceNodes(jobParams.StartTime.ToString());
                xmlJob.Element("StopTime").ReplaceNodes(jobParams.StopTime.ToString());
                xmlJob.Element("PathFilters").Element("Recursive").ReplaceNodes(jobParams.Filters.Recursive.ToString());
                xmlJob.Element("PathFilters").Element("MetadataOnly").ReplaceNodes((jobParams.Filters.MetadataOnly).ToString());
                // A metadata-only job does not keep filters. LastModifiedTime and ExtensionFlag
                // are reset to 0 and Extensions is removed, whatever the request carries.
                if (jobParams.Filters.MetadataOnly != 0)
                {
                    xmlJob.Element("PathFilters").Element("LastModifiedTime").ReplaceNodes(0);
                    xmlJob.Element("PathFilters").Element("ExtensionFlag").ReplaceNodes(0);
                    if (xmlJob.Element("PathFilters").Element("Extensions") != null)
                    {
                        xmlJob.Element("PathFilters").Element("Extensions").Remove();
                    }
                }
                else
                {
                    xmlJob.Element("PathFilters").Element("LastModifiedTime").ReplaceNodes((jobParams.Filters.LastModifiedTime).ToString());
                    xmlJob.Element("PathFilters").Element("ExtensionFlag").ReplaceNodes((int)jobParams.Filters.ExtensionFlag);
                    // Extensions exists only while ExtensionFlag is non-zero, the same rule
                    // CreatePrePopJob and GetJobDetails use. So the element is replaced, removed
                    // or added to keep the two in step.
                    if (xmlJob.Element("PathFilters").Element("Extensions") != null)
                    {
                        if ((int)jobParams.Filters.ExtensionFlag != 0)
                        {
                            xmlJob.Element("PathFilters").Element("Extensions").ReplaceNodes(jobParams.Filters.Extensions);
                        }
                        else
                        {
                            xmlJob.Element("PathFilters").Element("Extensions").Remove();
                        }
                    }
                    else if ((int)jobParams.Filters.ExtensionFlag != 0)
                    {
                        xmlJob.Element("PathFilters").Add(new XElement("Extensions", jobParams.Filters.Extensions));
                    }
                }
                // Frequency values are updated only when a Type element exists. A job missing it
                // keeps its old schedule, and the update still saves.
                if (xmlJob.Element("Frequency").Element("Type") != null)
                {
                    xmlJob.Element("Frequency").Element("Type").ReplaceNodes(jobParams.Frequency.JobType.ToString());
                    xmlJob.Element("Frequency").Element("Value").ReplaceNodes(jobParams.Frequency.Value);
                    xmlJob.Element("Frequency").Element("ExecuteAt").ReplaceNodes(jobParams.Frequency.ExecuteAt);
                }

                UpdateTimeStamp();
                SaveXML();
            }
            catch (System.Xml.XmlException ex)
            {
                Program.EventLogger.WriteToLog("[Update-PrePopulationJob] Invalid XML operation." +
                    "Please check the below error for details.\nSystem Error:\n" + ex.Message,
                    System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.DBError);
                throw new PrepopJobManagementException("ERROR_INVALID_XML_OPERATION");
            }
            finally
            {
                UnloadXML();
            }
        }

        /// <summary>
        /// Deletes all the Pre-Population Jobs stored in the XML file.
        /// </summary>
        public void DeleteAllPrePopJobs()
        {
            LoadXML();
            try
            {
                //Delete all pPJobIds
                xDoc.Root.Elements("Jobs").Descendants("Job").Remove();                
                UpdateTimeStamp();
                SaveXML();
            }
            catch (System.Xml.XmlException ex)
            {
                //Log the error.
                Program.EventLogger.WriteToLog("[Delete-AllPrePopulationJobs] Invalid XML operation." +
                    "Please check the below error for details.\nSystem Error:\n" + ex.Message,
                    System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.DBError);
                throw new PrepopJobManagementException("ERROR_INVALID_XML_OPERATION");
            }
            finally
            {
                UnloadXML();
            }
        }

        /// <summary>
        /// DELETE the a specific Pre-Population Job
        /// based on JobID
        /// </summary>
        public void DeletePrePopJobDetails(string jobId)
        {
            LoadXML();

            try
            {
                var xmlJob = QueryXMLJobById(jobId, "[Delete-PrePopJobDetails] Failed to delete Pre-Population Job.");

                // Removing a job leaves the other ids as they are. No renumbering is done.
                xmlJob.Remove();

                UpdateTimeStamp();
                SaveXML();
            }
            catch (System.Xml.XmlException ex)
            {
                //Log the error.
                Program.EventLogger.WriteToLog("[Delete-PrePopJobDetails] Invalid XML operation." +
                    "Please check the below error for details.\nSystem Error:\n" + ex.Message,
                    System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.DBError);
                throw new PrepopJobManagementException("ERROR_INVALID_XML_OPERATION");
            }
            finally
            {
                UnloadXML();
            }

        }

        #endregion
    }
}
