/*
 * Reads new entries from the Briririo Windows event log and forwards them to CloudInsights: TUM
 * and TService entries as logs, and FileTransferParser summaries, parsed into typed records, as
 * core or edge metrics depending on Globals.GFCRole. Start takes one snapshot of entries from the
 * saved index on and passes the same list to each helper in turn. Only after all of them succeed
 * does it move Globals.LastEventLogIndex to the highest index seen. Each helper turns a rejected
 * upload into an exception and rethrows it, so any failure aborts the run. The parsers split
 * pipe-separated key:value text and set matching properties by reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GfcCIAgentService;

namespace GfcCIAgentService
{
    /// <summary>
    /// Forwards new entries from the "Briririo" event log and tracks progress in
    /// Globals.LastEventLogIndex.
    /// </summary>
    public class EventLogMonitor : IMonitor
    {
        #region Constructors

        public EventLogMonitor()
        {
        }
        #endregion

        #region IMonitor Members

        /// <summary>
        /// Entries are selected with Index &gt;= the saved index, so a run with no new writes still
        /// resends the last saved entry. The role check is an exact match after lowercasing, so a
        /// role other than core or edge, in any case, sends no file transfer data. Errors are
        /// logged and rethrown to the caller.
        /// </summary>
        public void Start()
        {
            PrilaRiaLogger.Instance.log.Information("&&&&& [EventLogMonitor.Start()] Execution started.");
            try
            {



                int LastEventLogIndex = Globals.LastEventLogIndex;

                // The entries are read once, so every upload below and the Max see the same
                // entries even when new ones are written meanwhile.
                IEnumerable<EventLogEntry> eventLogEntries = (from EventLogEntry x in new EventLog { Log = "Briririo" }.Entries
                                                              where x.Index >= LastEventLogIndex
                                                              select x).ToList();

                InjestTUMLogs(eventLogEntries);

                InjectTServiceLogs(eventLogEntries);


                if (Globals.GFCRole.ToLower() == "core")
                {
                    InjectCoreFileTransferData(eventLogEntries);
                }

                if (Globals.GFCRole.ToLower() == "edge")
                {
                    InjectEdgeFileTransferData(eventLogEntries);
                }

                // The entry at the saved index is always read again, so finding none means the log
                // was cleared, and the index starts over at 0. If any helper above throws first,
                // the index stays unchanged and the same entries are resent next run.
                Globals.LastEventLogIndex = eventLogEntries.Select(t => t.Index).DefaultIfEmpty(0).Max();
                PrilaRiaLogger.Instance.log.Information("[EventLogMonitor.Start()]Last event logindex that is logged in CI. LastEventLogIndex : " + Globals.LastEventLogIndex.ToString());
            }
            catch (Exception ex)
            {
                string errorMessage = "[EventLogMonitor.Start] Error occured while binding GFC EventLogs data.";
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
                throw ex;
            }
        }

        public void Stop()
        {
        }
        #endregion

        /// <summary>
        /// Sends every snapshot entry whose Source is "tum" in any case, tagged with a type built
        /// from the role, for example "globalfilecache_edge.tum" for role Edge. IngestLogs is
        /// called even when no entry matches, posting an empty array.
        /// </summary>
        private static void InjestTUMLogs(IEnumerable<EventLogEntry> eventLogEntries)
        {
            try
            {
                string logType = "globalfilecache_" + Globals.GFCRole.ToLower() + ".tum";

                if (!CloudInsightsAPIManager.IngestLogs(GetEventLogModelCollection(
                                                    from EventLogEntry x in eventLogEntries
                                                    where x.Source.ToLower() == "tum".ToLower()
                                                    select x, logType)))
                    throw new Exception("TUM EventLogs were not accepted by CloudInsights.");

            }
            catch (Exception ex)
            {
                string errorMessage = "[InjestTUMLogs] Error occured while injecting TUM EventLogs.";
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
                throw ex;
            }
        }
        /// <summary>
        /// Same flow as the TUM upload, for Source "tservice" in any case, with entries of event ID
        /// 768 left out and type "globalfilecache_&lt;role&gt;.tservice". An empty match still
        /// posts an empty array.
        /// </summary>
        private static void InjectTServiceLogs(IEnumerable<EventLogEntry> eventLogEntries)
        {
            try
            {
                string logType = "globalfilecache_" + Globals.GFCRole.ToLower() + ".tservice";

                if (!CloudInsightsAPIManager.IngestLogs(GetEventLogModelCollection((from EventLogEntry x in eventLogEntries
                                                                               where x.EventID != 768
                                                                               select x).Where(x => x.Source.ToLower() == "tservice"), logType)))
                    throw new Exception("TService EventLogs were not accepted by CloudInsights.");
            }
            catch (Exception ex)
            {
                string errorMessage = "[InjectTServiceLogs] Error occured while injecting TService EventLogs.";
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Maps each entry to a GFCEventLogEntry carrying its id, entry type name, index, instance
        /// id, machine, source, message and the given log type. On an exception it logs and returns
        /// the entries mapped so far. That partial batch is still uploaded, and if it is accepted
        /// the index still advances past the entries that were left out.
        /// </summary>
        private static List<Object> GetEventLogModelCollection(IEnumerable<EventLogEntry> eventLogEntries, string logType)
        {
            List<Object> data = new System.Collections.Generic.List<Object>();
            try
            {
                foreach (var item in eventLogEntries)
                {
                    // TimeGenerated is local time, and the cast to DateTimeOffset attaches the
                    // local offset, so ToUnixTimeSeconds yields UTC seconds since the epoch with
                    // any fraction dropped.
                    var datetimestamp = (DateTimeOffset)item.TimeGenerated;
                    long unixDateTime = datetimestamp.ToUnixTimeSeconds();

                    GFCEventLogEntry logEntry = new GFCEventLogEntry
                    {
                        eventid = item.EventID,
                        entrytype = item.EntryType.ToString(),
                        index = item.Index,
                        instanceid = item.InstanceId,
                        machinename = item.MachineName,
                        message = item.Message,
                        source = item.Source,
                        timestamp = unixDateTime,
                        type = logType
                    };

                    data.Add(logEntry);
                }
            }
            catch (Exception ex)
            {
                string errorMessage = "[GetEventLogModelCollection] Error occured while creating eventLog model data collection EventLogs.";
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
            }

            return data;
        }
        #region FileTransferSummary
        /// <summary>
        /// Sends one IngestMetadata batch to the core category, with one data point per
        /// FileTransferParser entry that has event ID 2. With no such entry nothing is sent. A
        /// rejected batch becomes an exception, which is logged and rethrown, so Start stops before
        /// saving the index.
        /// </summary>
        private static void InjectCoreFileTransferData(IEnumerable<EventLogEntry> eventLogEntries)
        {
            List<Object> dataPointList = new List<object>();

            try
            {
                var summaryEventLogs = from EventLogEntry x in eventLogEntries
                                       where x.Source.ToLower() == "FileTransferParser".ToLower()
                                       select x;

                summaryEventLogs = from EventLogEntry x in summaryEventLogs
                                   where x.EventID == 2
                                   select x;

                if (summaryEventLogs.Count() > 0)
                {
                    foreach (var entries in summaryEventLogs)
                    {
                        CoreFileTransferSummary coreFileTransfer = new CoreFileTransferSummary();
                        coreFileTransfer = GetCoreFileTransferSummaryDetails(entries.Message);

                        Type coreFileType = typeof(CoreFileTransferSummary);
                        InfluxDataFormat influxDataFormat = new InfluxDataFormat();
                        influxDataFormat = DataBuilderHelper.ObjectBasedDataBuilder(coreFileType, coreFileTransfer, true);

                        dataPointList.Add(influxDataFormat);
                    }
                    if (!CloudInsightsAPIManager.IngestMetadata(GFCLakeCategory.CORE, dataPointList))
                        throw new Exception("Core file transfer data was not accepted by CloudInsights.");
                }
            }
            catch (Exception ex)
            {
                string errorMessage = "[InjectCoreFileTransferData] Error occured while injecting Core file transfer data.";
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Parses text shaped like "Name: value | Other: value" into a CoreFileTransferSummary.
        /// Each segment is trimmed and split at its first colon only, so a value may itself contain
        /// colons. The key is compared, ignoring case, with each public property name. For example,
        /// a segment "Count: 12" would set an Int32 property named Count to 12. Keys that match no
        /// property are skipped.
        /// </summary>
        public static CoreFileTransferSummary GetCoreFileTransferSummaryDetails(string FileTransferSummaryRow)
        {
            CoreFileTransferSummary obj = new CoreFileTransferSummary();

            try
            {
                string[] KeyValue = FileTransferSummaryRow.Split('|');


                foreach (var item in KeyValue)
                {
                    // The key half is not trimmed again, so "Count : 12" yields the key "Count "
                    // and matches nothing. The value keeps its leading space, which numeric
                    // conversion ignores but a string property keeps.
                    string[] rowData = item.Trim().Split(new char[] { ':' }, 2);

                    foreach (var prop in typeof(CoreFileTransferSummary).GetProperties())
                    {
                        if (prop.Name.ToLower() == rowData[0].ToString().ToLower())
                        {
                            // Int32, UInt64 and Double values are converted with Convert, Double
                            // using the current culture's decimal separator. Every other property
                            // type receives the raw string, which throws for any non-string type.
                            if (prop.PropertyType == typeof(System.Int32))
                            {

                                prop.SetValue(obj, Convert.ToInt32(rowData[1]), null);
                            }
                            else if (prop.PropertyType == typeof(System.UInt64))
                            {
                                prop.SetValue(obj, Convert.ToUInt64(rowData[1]), null);
                            }
                            else if (prop.PropertyType == typeof(System.Double))
                            {

                                prop.SetValue(obj, Convert.ToDouble(rowData[1]), null);
                            }
                            else
                            {
                                prop.SetValue(obj, rowData[1]);
                            }
                        }
                    }
                }



            }
            catch (Exception ex)
            {
                // Any failure, such as a matching segment with no colon or a value that does not
                // parse, stops the loop and returns the object with the fields set so far. The
                // partly filled record is still uploaded.
                string errorMessage = "[GetCoreFileTransferSummaryDetails] Error occured while getting Core file transfer summary details.";
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
            }

            return obj;
        }
        /// <summary>
        /// Mirrors the core path for the edge category, reading the same source and event ID and
        /// sending EdgeFileTransferSummary points. The local variable names keep the core wording.
        /// </summary>
        private static void InjectEdgeFileTransferData(IEnumerable<EventLogEntry> eventLogEntries)
        {
            List<Object> dataPointList = new List<object>();
            try
            {
                var summaryEventLogs = from EventLogEntry x in eventLogEntries
                                       where x.Source.ToLower() == "FileTransferParser".ToLower()
                                       select x;

                summaryEventLogs = from EventLogEntry x in summaryEventLogs
                                   where x.EventID == 2
                                   select x;

                if (summaryEventLogs.Count() > 0)
                {
                    foreach (var entries in summaryEventLogs)
                    {
                        EdgeFileTransferSummary coreFileTransfer = new EdgeFileTransferSummary();
                        coreFileTransfer = GetEdgeFileTransferSummaryDetails(entries.Message);

                        Type coreFileType = typeof(EdgeFileTransferSummary);
                        InfluxDataFormat influxDataFormat = new InfluxDataFormat();
                        influxDataFormat = DataBuilderHelper.ObjectBasedDataBuilder(coreFileType, coreFileTransfer, true);

                        dataPointList.Add(influxDataFormat);
                    }
                    if (!CloudInsightsAPIManager.IngestMetadata(GFCLakeCategory.EDGE, dataPointList))
                        throw new Exception("Edge file transfer data was not accepted by CloudInsights.");
                }
            }
            catch (Exception ex)
            {
                string errorMessage = "[InjectEdgeFileTransferData] Error occured while injecting Edge file transfer data.";
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Parses the same key:value layout as the core parser into an EdgeFileTransferSummary and
        /// also logs each property it sets. A segment whose key is "edge" is also written, as a raw
        /// string, into a property named core if the type has one. So an edge key fills both an
        /// edge property and the core one when both exist.
        /// </summary>
        public static EdgeFileTransferSummary GetEdgeFileTransferSummaryDetails(string FileTransferSummaryRow)
        {
            EdgeFileTransferSummary obj = new EdgeFileTransferSummary();

            try
            {
                string[] KeyValue = FileTransferSummaryRow.Split('|');


                foreach (var item in KeyValue)
                {
                    string[] rowData = item.Trim().Split(new char[] { ':' }, 2);

                    foreach (var prop in typeof(EdgeFileTransferSummary).GetProperties())
                    {
                        if (prop.Name.ToLower() == rowData[0].ToString().ToLower())
                        {
                            if (prop.PropertyType == typeof(System.Int32))
                            {

                                prop.SetValue(obj, Convert.ToInt32(rowData[1]), null);
                            }
                            else if (prop.PropertyType == typeof(System.UInt64))
                            {
                                prop.SetValue(obj, Convert.ToUInt64(rowData[1]), null);
                            }
                            else if (prop.PropertyType == typeof(System.Double))
                            {

                                prop.SetValue(obj, Convert.ToDouble(rowData[1]), null);
                            }
                            else
                            {
                                prop.SetValue(obj, rowData[1]);
                            }
                            PrilaRiaLogger.Instance.log.Information(prop.Name + " : " + rowData[1]);
                        }
                        if (prop.Name.ToLower() == "core" && rowData[0].ToString().ToLower() == "edge")
                        {
                            prop.SetValue(obj, rowData[1]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string errorMessage = "[GetEdgeFileTransferSummaryDetails] Error occured while getting Edge file transfer summary details.";
                PrilaRiaLogger.Instance.log.Error(errorMessage);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
            }



            return obj;
        }
        #endregion
    }
}
