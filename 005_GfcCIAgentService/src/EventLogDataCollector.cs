/*
 * Reads new entries from a Windows event log, turns entries from chosen sources into
 * GFCEventLogEntry records and appends them to a list that it returns. Collect copies the entries
 * past Globals.LastEventLogIndex into one list and passes that list to injectors picked by role.
 * Afterwards it saves the highest index it read, so the next call starts after it. Each injector
 * filters by source, and some also by event ID, gets a type name from GetLogType, maps the matches
 * through GetEventLogModelCollection and appends the result to DataCollection. The saved index in
 * Globals and DataCollection are the state that carries over between calls.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using static System.Net.Mime.MediaTypeNames;

namespace GfcCIAgentService
{
    /// <summary>
    /// Reads the "Briririo" event log from the saved index onward and adds one record for each
    /// selected entry to DataCollection. Which sources are read depends on Globals.GFCRole.
    /// </summary>
    public class EventLogDataCollector : IDataCollectorHelper<object>
    {
        /// <summary>
        /// Starts as a copy of the constructor's list, and the injectors append to it. Nothing here
        /// clears it, so records from earlier Collect calls stay in it and are returned again.
        /// </summary>
        public List<object> DataCollection { get; private set; }
        public EventLogDataCollector(IList<object> dataList)
        {
            // ToList builds a new list, so appends never change the caller's list; a null argument
            // throws ArgumentNullException.
            this.DataCollection = dataList.ToList<object>();
        }

        /// <summary>
        /// This is an explicit interface implementation, so callers reach it only through an
        /// IDataCollectorHelper&lt;object&gt; reference.
        /// </summary>
        IList<object> IDataCollectorHelper<object>.Collect()
        {
            try
            {
                int lastEventLogIndex = Globals.LastEventLogIndex;
                // Only entries after the saved index are read, once, so Count, Max and the injectors
                // all see the same entries even when new ones are written meanwhile.
                IEnumerable<EventLogEntry> queryable = new EventLog { Log = "Briririo" }.Entries.Cast<EventLogEntry>().Where<EventLogEntry>((x => x.Index > lastEventLogIndex)).ToList();
                // With no new entries no injector runs, and the saved index stays as it was.
                if (queryable.Count<EventLogEntry>() > 0)
                {
                    // The role test is a lower-cased substring match, so a role of "Core-East"
                    // becomes "core-east" and gets TUM and TService records. Roles containing
                    // neither word add nothing here but still move the index forward.
                    if (Globals.GFCRole.ToLower().Contains("core") || Globals.GFCRole.ToLower().Contains("edge"))
                    {
                        // The TUM and TService injectors log and swallow their own errors, so a
                        // failure in either one still lets the index advance below.
                        this.InjestTUMLogs(queryable);
                        this.InjestTServiceLogs(queryable);

                        // The pre-population injector rethrows. If it fails, Collect rethrows
                        // before the index is saved, so the next call reads the same entries
                        // again, while TUM and TService records already appended stay in
                        // DataCollection.
                        if(Globals.GFCRole.ToLower().Contains("edge"))
                            this.InjectPrePopulationLogs(queryable);
                    }
                    // Saves the highest index read: with a saved index of 100 and new entries 101
                    // to 105, it becomes 105.
                    Globals.LastEventLogIndex = queryable.Max<EventLogEntry>((t => t.Index));
                }

                PrilaRiaLogger.Instance.log.Information("[EventLogDataCollector.Collect()] LastEventLogIndex : " + Globals.LastEventLogIndex.ToString());
            }
            catch (Exception ex)
            {
                string message = "[EventLogDataCollector.Collect] Error occured while binding GFC EventLogs data.";
                PrilaRiaLogger.Instance.log.Error(message);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
                // Errors from reading the log or from the pre-population injector are logged here
                // and then reach the caller.
                throw ex;
            }
            return this.DataCollection;
        }

        private static string GetLogType(GFCLogTypes logSource)
        {
            // For example, GFCLogTypes.Tum gives "logs.galdalor_gfc.tum" and GFCLogTypes.TService
            // gives "logs.galdalor_gfc.tservice".
            return "logs.galdalor_gfc." + logSource.ToString().ToLower();
        }
        private void InjestTUMLogs(IEnumerable<EventLogEntry> eventLogEntries)
        {
            try
            {
                string logTypeName = GetLogType(GFCLogTypes.Tum);
                // The Where filter is deferred and only runs inside GetEventLogModelCollection's
                // loop. An error there, such as a null Source, is caught by that method, and the
                // records built before it are still added.
                List<object> modelCollection = EventLogDataCollector.GetEventLogModelCollection(eventLogEntries.Where<EventLogEntry>((x => x.Source.ToLower() == "tum".ToLower())), logTypeName);

                // The count is logged even when it is zero.
                PrilaRiaLogger.Instance.log.Information("[EventLogDataCollector.InjestTUMLogs()] " + logTypeName + " Log Count : " + modelCollection.Count.ToString());
                if (modelCollection.Count > 0)
                    this.DataCollection.AddRange(modelCollection);
            }
            catch (Exception ex)
            {
                string message = "[EventLogDataCollector.InjestTUMLogs] Error occured while injecting TUM EventLogs.";
                PrilaRiaLogger.Instance.log.Error(message);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
            }
        }
        private void InjestTServiceLogs(IEnumerable<EventLogEntry> eventLogEntries)
        {
            try
            {
                string logTypeName = GetLogType(GFCLogTypes.TService);
                // Keeps entries whose source is "tservice" in any letter case and drops those with
                // event ID 768.
                List<object> modelCollection = EventLogDataCollector.GetEventLogModelCollection(eventLogEntries.Where<EventLogEntry>((x => x.EventID != (long)768)).Where(x => x.Source.ToLower() == "tservice"), logTypeName);

                PrilaRiaLogger.Instance.log.Information("[EventLogDataCollector.InjestTServiceLogs()] " + logTypeName + " Log Count : " + modelCollection.Count.ToString());
                if (modelCollection.Count > 0)
                    this.DataCollection.AddRange(modelCollection);
            }
            catch (Exception ex)
            {
                string message = "[EventLogDataCollector.InjectTServiceLogs] Error occured while injesting TService EventLogs.";
                PrilaRiaLogger.Instance.log.Error(message);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
            }
        }
        private void InjectPrePopulationLogs(IEnumerable<EventLogEntry> eventLogEntries)
        {
            try
            {
                string logTypeName = GetLogType(GFCLogTypes.PrePopulation);
                // Keeps entries whose source is "ixdador" in any letter case and drops those with
                // event ID 0.
                List<object> modelCollection = EventLogDataCollector.GetEventLogModelCollection(eventLogEntries.Where<EventLogEntry>((x => x.EventID != (long)0)).Where(x => x.Source.ToLower() == "ixdador"), logTypeName);

                PrilaRiaLogger.Instance.log.Information("[EventLogDataCollector.InjectPrePopulationLogs] " + logTypeName + " Log Count : " + modelCollection.Count.ToString());
                if (modelCollection.Count > 0)
                    this.DataCollection.AddRange(modelCollection);
            }
            catch (Exception ex)
            {
                string message = "[EventLogDataCollector.InjectTServiceLogs] Error occured while injecting TService EventLogs.";
                PrilaRiaLogger.Instance.log.Error(message);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
                // Unlike the TUM and TService injectors, this one passes the error on to Collect.
                throw ex;
            }
        }
        /// <summary>
        /// Collects LicenseManagerServer entries under the "logs.galdalor_gfc.licenseserver" type.
        /// Errors are logged and not rethrown.
        /// </summary>
        private void InjestLMSLogs(IEnumerable<EventLogEntry> eventLogEntries)
        {
            try
            {
                string logTypeName = GetLogType(GFCLogTypes.LicenseServer);
                List<object> modelCollection = EventLogDataCollector.GetEventLogModelCollection(eventLogEntries.Where<EventLogEntry>(
                    (x => x.Source.ToLower() == "LicenseManagerServer".ToLower())), logTypeName);

                PrilaRiaLogger.Instance.log.Information("[EventLogDataCollector.InjestLMSLogs] " + logTypeName + " Log Count : " + modelCollection.Count.ToString());
                if (modelCollection.Count > 0)
                    this.DataCollection.AddRange(modelCollection);
            }
            catch (Exception ex)
            {
                string message = "[EventLogDataCollector.InjestLMSLogs] Error occured while injesting LicenseManagerServer eventLogs.";
                PrilaRiaLogger.Instance.log.Error(message);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
            }
        }
        /// <summary>
        /// Works like InjestLMSLogs, but selects source LicenseManagerClient in any letter case and
        /// uses the licenseclient type name; errors are logged and not rethrown.
        /// </summary>
        private void InjestLMCLogs(IEnumerable<EventLogEntry> eventLogEntries)
        {
            try
            {
                string logTypeName = GetLogType(GFCLogTypes.LicenseClient);
                List<object> modelCollection = EventLogDataCollector.GetEventLogModelCollection(eventLogEntries.Where<EventLogEntry>(
                    (x => x.Source.ToLower() == "LicenseManagerClient".ToLower())), logTypeName);

                PrilaRiaLogger.Instance.log.Information("[EventLogDataCollector.InjestLMCLogs] " + logTypeName + " Log Count : " + modelCollection.Count.ToString());
                if (modelCollection.Count > 0)
                    this.DataCollection.AddRange(modelCollection);
            }
            catch (Exception ex)
            {
                string message = "[EventLogDataCollector.InjestLMCLogs] Error occured while injesting LicenseManagerClient eventLogs.";
                PrilaRiaLogger.Instance.log.Error(message);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
            }
        }
        /// <summary>
        /// Returns whole seconds since 1970-01-01, with the fraction cut toward zero, so 00:01:30.9
        /// on that day gives 90 and earlier times give negative values. The subtraction ignores the
        /// argument's Kind, which is why callers pass a time already converted to UTC.
        /// </summary>
        public static long ToEpoch(DateTime dateTime)
        {
            return (long)(dateTime - new DateTime(1970, 1, 1)).TotalSeconds;
        }
        /// <summary>
        /// Builds one GFCEventLogEntry per input entry, in input order. Any exception, from a
        /// deferred filter or from reading an entry, stops the loop and is logged, and the records
        /// built so far are returned instead of none.
        /// </summary>
        private static List<object> GetEventLogModelCollection(IEnumerable<EventLogEntry> eventLogEntries, string logType)
        {
            List<object> objectList = new List<object>();
            try
            {
                foreach (EventLogEntry el in eventLogEntries)
                {
                    // timestamp is the time the entry was generated, in UTC.
                    GFCEventLogEntry gfcEvenLogEntry = new GFCEventLogEntry
                    {
                         eventid = el.EventID,
                         entrytype = el.EntryType.ToString(),
                         index = el.Index,
                         instanceid = el.InstanceId,
                         machinename = el.MachineName,
                         message = el.Message,
                         gfcrole = Globals.GFCRole.ToLower(),
                         source = el.Source,
                         timestamp = ToEpoch(el.TimeGenerated.ToUniversalTime()), 
                         @type = logType
                    };
                    objectList.Add(gfcEvenLogEntry);
                }
            }
            catch (Exception ex)
            {
                string message = "[EventLogDataCollector.GetEventLogModelCollection] Error occured while creating eventLog model data collection EventLogs.";
                PrilaRiaLogger.Instance.log.Error(message);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
            }
            return objectList;
        }
    }
}
