/*
 * Joins this machine to a master's SignalR hub as a client. It forwards file-transfer completions
 * read from a Windows event log, and starts a fetch job for each path the master broadcasts.
 * Initialize reads the master and local IPs through RegistryHelper, builds the connection and
 * proxy, and registers the broadcast handler. It then blocks until Start finishes and subscribes
 * to the "Briririo" event log. Each matching log entry is parsed into key=value fields, filtered
 * by CheckForFTCompletion, and sent through the hub's Send, which the hub rebroadcasts to the
 * other clients. Each received path becomes a JobModel passed to JobManager.FetchFiles.
 */
using Microsoft.AspNet.SignalR.Client;
using Microsoft.Win32;
using RegistryManager;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using IxdaDor.Models;

namespace IxdaDor.Helpers
{
    public class SubscriberEdge
    {
        private List<HubConnection> connectionlist = new List<HubConnection>();
        IHubProxy ixdadorHub;
        RegistryHelper m_remote = new RegistryHelper();

        public void Initialize()
        {
            try
            {
                Program.log.Debug("[SubscriberEdge] Subscriber Initialization Process Started.");
                var masterIP = m_remote.GetMasterIPAddress();
                var clientIP = m_remote.GetIPAddress();
                // An empty master IP means this edge is not a subscriber. Nothing is connected and
                // no event log subscription is made.
                if (!string.IsNullOrEmpty(masterIP))
                {
                    var connection = new HubConnection("http://" + masterIP + ":6688/");
                    // The connection is kept so StopSubscriber can stop it. Calling Initialize
                    // again adds a second connection and overwrites ixdadorHub.
                    connectionlist.Add(connection);
                    ixdadorHub = connection.CreateHubProxy("IxdaDorHub");
                    // The proxy and its handler are set up before Start, because the .NET SignalR
                    // client subscribes only to hubs whose proxies exist when the connection
                    // starts.
                    RecieveBroadcastDelegate(ixdadorHub);
                    connection.Start().ContinueWith(task =>
                    {
                        if (task.IsFaulted)
                        {
                            Program.log.Error("[SubscriberEdge] There was an error opening the connection from the client edge " + clientIP
                                + ".Either the Master edge " + masterIP + " is not reachable or the Master IP entered is incorrect.");
                            Program.EventLogger.WriteToLog("There was an error opening the connection from the client edge " + clientIP + 
                                ".Either the Master edge " + masterIP + " is not reachable or the Master IP entered is incorrect. Error Details :"
                                + task.Exception.GetBaseException(), EventLogEntryType.Error, EventLoggerLib.EventIDModule.SubscriberEdge, EventLoggerLib.EventIDLogDescription.GEN_ERROR);
                        }
                        else
                        {
                            Program.log.Information("[SubscriberEdge] Client edge " + clientIP + " connected successfully to the server edge " + masterIP);
                            Program.EventLogger.WriteToLog("Client edge " + clientIP + " connected successfully to the server edge " + masterIP, EventLogEntryType.Information, EventLoggerLib.EventIDModule.SubscriberEdge, EventLoggerLib.EventIDLogDescription.EXE_STARTED);
                        }
                    }).Wait();
                    RegisteringFTMonitorEvent(ixdadorHub);
                }
                else
                {
                    Program.log.Error("[SubscriberEdge] Edge is not configured as a subscriber.No Master IPs present.");
                    Program.EventLogger.WriteToLog("Edge is not configured as a subscriber.No Master IPs present.", EventLogEntryType.Error, EventLoggerLib.EventIDModule.SubscriberEdge, EventLoggerLib.EventIDLogDescription.GEN_ERROR);
                }
            }
            catch (Exception e)
            {
                Program.log.Error("[SubscriberEdge] Error in creating the edge as the subscriber.Error Details : " + e.Message);
                Program.EventLogger.WriteToLog("Error in creating the edge as the subscriber.Error Details : " + e.Message, EventLogEntryType.Error, EventLoggerLib.EventIDModule.SubscriberEdge, EventLoggerLib.EventIDLogDescription.GEN_ERROR);
            }
        }

        private void RegisteringFTMonitorEvent(IHubProxy ixdaDorHub)
        {
            var currentLog = new EventLog("Briririo");
            // The lambda captures the hub proxy, so each entry written to the log can be forwarded
            // through it.
            currentLog.EntryWritten += (source, e) => OnEntryWritten(source, e, ixdaDorHub);
            // EntryWritten fires only after EnableRaisingEvents is set, so this follows the
            // handler registration.
            currentLog.EnableRaisingEvents = true;
        }

        private void OnEntryWritten(object source, EntryWrittenEventArgs e, IHubProxy ixdadorHub)
        {
            // Parsing and the hub call run on a thread-pool task, not on the event-log
            // notification thread.
            Task.Run(() =>
            {
                if (e.Entry.InstanceId.Equals(SubConstants.EVNT_INST_ID) && e.Entry.Message.Contains("TafsMtPt:"))
                {
                    Program.log.Debug("[SubscriberEdge] Inside On Entry Written Event with EventID : " + e.Entry.InstanceId.ToString());
                    var convertedString = e.Entry.Message;
                    if (convertedString.Contains("TafsMtPt:"))
                    {
                        // The marker's own colon would otherwise be taken as a field separator.
                        // For example, "Result=SUCCESS:Filename=TafsMtPt:\d\f.txt:SID=S-1-5-21"
                        // becomes "Result=SUCCESS:Filename=TafsMtPt\d\f.txt:SID=S-1-5-21", which
                        // splits into three fields. Replace changes every occurrence.
                        convertedString = convertedString.Replace("TafsMtPt:", "TafsMtPt");
                    }                   
                    string[] dictValues = convertedString.Split(':');                    
                    Dictionary<string, string> messageFields = new Dictionary<string, string>();
                    foreach (string dictVal in dictValues)
                    {
                        var dicValSplit = dictVal.Split('=');
                        // The text before the first '=' is the key and the text up to the second
                        // '=' is the value, so a value containing '=' is cut short. A repeated
                        // key, or a field with no '=', throws inside the task, and that exception
                        // is not logged here.
                        messageFields.Add(dicValSplit[0], dicValSplit[1]);
                    }
                    string filePath = CheckForFTCompletion(messageFields);
                    if (filePath != string.Empty)
                    {
                        if (filePath.Contains("TafsMtPt"))
                        {
                            // Puts back the colon removed before the split, in every "TafsMtPt"
                            // occurrence in the path. In the example, this gives
                            // "TafsMtPt:\d\f.txt".
                            filePath = filePath.Replace("TafsMtPt", "TafsMtPt:");
                        }
                        SendToPublisher(ixdadorHub, filePath);
                    }
                    else
                    {
                        Program.log.Information("[SubscriberEdge] File Path is empty.No Message sent to Master Edge.");
                    }
                }
            });
        }

        /// <summary>
        /// Returns the Filename value only when Result is exactly "SUCCESS" and SID differs from
        /// DIC_VAL_SID; otherwise it returns an empty string. A missing key leaves its variable
        /// empty, so a missing Result always gives empty. In the example, SID "S-1-5-21" differs
        /// and Result is "SUCCESS", so "TafsMtPt\d\f.txt" is returned.
        /// </summary>
        private string CheckForFTCompletion(Dictionary<string, string> dicValues)
        {
            string filePath = string.Empty;
            string filename = string.Empty;
            string sid = string.Empty;
            try
            {
                if (dicValues.ContainsKey(SubConstants.DIC_KEY_RESULT))
                {
                    filePath = dicValues[SubConstants.DIC_KEY_RESULT];
                }
                if (dicValues.ContainsKey(SubConstants.DIC_KEY_FILE_NAME))
                {
                    filename = dicValues[SubConstants.DIC_KEY_FILE_NAME];
                }
                if (dicValues.ContainsKey(SubConstants.DIC_KEY_SID))
                {
                    sid = dicValues[SubConstants.DIC_KEY_SID];
                }
                ///Process Func to start a Publisher File Transfer only if Result contains only path with correct ID.
                if (sid != SubConstants.DIC_VAL_SID && filePath == SubConstants.SUCCESS_RESULT)
                {
                    return filename;
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception e)
            {
                Program.log.Error("[SubscriberEdge] Error occured while checking the Event Viewer for log completion. Error Details :" + e.Message);
                Program.EventLogger.WriteToLog("Error occured while checking the Event Viewer for log completion. Error Details :" + e.Message, EventLogEntryType.Error, EventLoggerLib.EventIDModule.SubscriberEdge, EventLoggerLib.EventIDLogDescription.GEN_ERROR);
                return string.Empty;
            }
        }

        private void SendToPublisher(IHubProxy ixdaDorHub, string filePath)
        {
            try
            {
                // The Task from Invoke is not awaited. The catch sees only errors thrown
                // synchronously, and the log line records that the call began, not that it
                // finished.
                ixdaDorHub.Invoke("Send", filePath);
                Program.log.Information("[SubscriberEdge] File Path Send to the Publisher is " + filePath);
            }
            catch (Exception e)
            {
                Program.log.Error("[SubscriberEdge] Unable to send the filePath to the Publisher.Error Details : " + e.Message);
                Program.EventLogger.WriteToLog("Unable to send the filePath to the Publisher.Error Details : " + e.Message, EventLogEntryType.Error, EventLoggerLib.EventIDModule.SubscriberEdge, EventLoggerLib.EventIDLogDescription.GEN_ERROR);
            }
        }

        private void RecieveBroadcastDelegate(IHubProxy ixdaDorHub)
        {
            // The event name must match the hub's Clients.Others.RecieveBroadcastMessage call.
            ixdaDorHub.On<string>("RecieveBroadcastMessage", fullFilePath =>
            {
                Program.log.Information("[SubscriberEdge] File path Received from server : " + fullFilePath);

                JobModel job = new JobModel();
                // The 64-bit registry view is opened for each message, so a change to MetaDataOnly
                // takes effect on the next broadcast. Any value other than "Yes" leaves the job's
                // default.
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    if (m_remote.GetRegistryValue(baseKey, "Briririo\\Tum\\Client\\Sysid", "MetaDataOnly") == "Yes")
                    {
                        job.MetaDataOnly = 1;
                    }
                }
                // Adds the extended-length prefix, giving, for example, "\\?\TafsMtPt:\d\f.txt"
                // for the path above.
                job.UNCPath = SubConstants.FILE_PATH_PREFIX + fullFilePath;
                JobManager.FetchFiles(job);
            });
            Program.log.Information("[SubscriberEdge] Broadcast Receiver Delegate initialized successfully.");
        }

        public void StopSubscriber()
        {
            try
            {
                Program.log.Debug("[SubscriberEdge] Disposing subscriber started. ");
                if (connectionlist.Count > 0)
                {
                    // A Stop that throws ends the loop, so the remaining connections are not
                    // stopped. The list is not cleared afterwards.
                    foreach (var connection in connectionlist)
                    {
                        connection.Stop();
                    }
                    Program.log.Information("[SubscriberEdge] Subscriber connection/s disposed successfully.");
                    Program.EventLogger.WriteToLog("Subscriber connection/s disposed successfully.", EventLogEntryType.Information, EventLoggerLib.EventIDModule.SubscriberEdge, EventLoggerLib.EventIDLogDescription.EXE_STARTED);
                }
            }
            catch (Exception e)
            {
                Program.log.Error("[SubscriberEdge] Error in disposing the subscriber connections.Error details : " + e.Message);
                Program.EventLogger.WriteToLog("Error in disposing the subscriber connections.Error details : " + e.Message, EventLogEntryType.Error, EventLoggerLib.EventIDModule.SubscriberEdge, EventLoggerLib.EventIDLogDescription.GEN_ERROR);
            }
        }
    }
}
