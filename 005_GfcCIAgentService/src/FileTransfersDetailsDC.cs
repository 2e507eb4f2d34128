/*
 * Reads new entries from a Windows event log and turns file-transfer entries into InfluxDataFormat
 * rows, which are appended to DataCollection. Collect copies the entries past
 * Globals.LastFileTransferLogIndex into a list and passes it to InjestFileTransferEventLogs. It
 * then passes the list to the core and edge summary helpers according to role, and finally saves
 * the highest index it read. Transfer entries are parsed by FileTransferEntryParser, and summary
 * rows by CoreFileTransferSummary or GetEdgeFileTransferSummaryDetails. Each row is built by
 * DataBuilderHelper.ObjectBasedDataBuilder from the filled object and its type. The helpers log
 * and swallow their own errors, so a failure in one of them does not keep the index from
 * advancing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;
using Serilog;
using Serilog.Core;

namespace GfcCIAgentService
{
    /// <summary>
    /// Turns file-transfer entries from the "Briririo" event log into InfluxDataFormat records. TUM
    /// transfer entries are read on every role, and summary rows are added on core and edge roles.
    /// </summary>
    public class FileTransfersDetailsDC : IDataCollectorHelper<InfluxDataFormat>
    {
        /// <summary>
        /// A copy of the constructor's list. Nothing here clears it, so rows from earlier calls
        /// stay in it and are returned again.
        /// </summary>
        public List<InfluxDataFormat> DataCollection { get; private set; }
        public FileTransfersDetailsDC(IList<InfluxDataFormat> influxDatas)
        {
            // ToList makes a new list, so the caller's list is left unchanged.
            this.DataCollection = influxDatas.ToList<InfluxDataFormat>();
        }
        public IList<InfluxDataFormat> Collect()
        {
            // The saved index is this collector's own, so EventLogDataCollector moving its index
            // forward does not hide entries from it. It starts after the last entry it read.
            int lastFileTransferLogIndex = Globals.LastFileTransferLogIndex;
            EventLog eventLog = new EventLog() { Log = "Briririo" };
            try
            {
                // The entries are read once, so Count, Max and the helpers all see the same entries
                // even when new ones are written meanwhile.
                IEnumerable<EventLogEntry> eventLogEntries = eventLog.Entries.Cast<EventLogEntry>().Where<EventLogEntry>((Func<EventLogEntry, bool>)(x => x.Index > lastFileTransferLogIndex)).ToList();

                // With no new entries nothing runs, and the saved index stays as it was.
                if (eventLogEntries.Count() > 0)
                {
                    // Runs for every role; only the summary helpers below depend on the role.
                    this.InjestFileTransferEventLogs(eventLogEntries);



                    // For core based sites, extract File transfer summary 
                    if (Globals.GFCRole.ToLower().Contains("core"))
                    {
                        // Both summary helpers select the same entries, so a role containing both
                        // "core" and "edge" gets one core row and one edge row for each summary
                        // entry.
                        this.InjectCoreFileTransferData(eventLogEntries);
                    }

                    // For edge based sites, extract File transfer summary 
                    if (Globals.GFCRole.ToLower().Contains("edge"))
                    {
                        this.InjectEdgeFileTransferData(eventLogEntries);
                    }

                    // For example, a saved index of 40 and new entries 41 to 48 saves 48, even if
                    // some of those entries failed to parse or matched no filter.
                    Globals.LastFileTransferLogIndex = eventLogEntries.Max<EventLogEntry>(t => t.Index);
                }

                PrilaRiaLogger.Instance.log.Information("[FileTransfersDetailsDC.Collect()]Last event logindex that is logged in CI. LastEventLogIndex : " + Globals.LastFileTransferLogIndex.ToString());

            }
            catch (Exception ex)
            {
                string message = "[FileTransfersDetailsDC.Collect] Error occured while binding GFC file transfer data.";
                PrilaRiaLogger.Instance.log.Error(message);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
                // The error reaches the caller after logging, and the index is not saved, so these
                // entries are read again next time.
                throw ex;
            }
            return this.DataCollection;
        }

        /// <summary>
        /// Turns each TUM entry with event ID 280 into a FileTransferDetails row. Each entry has
        /// its own try, so a bad message is skipped while the rest still go through. The final log
        /// line compares how many entries matched with how many were parsed.
        /// </summary>
        private void InjestFileTransferEventLogs(IEnumerable<EventLogEntry> eventLogEntries)
        {
            int entryParsedCount = 0;
            List<object> objectList = new List<object>();
            try
            {
                if (eventLogEntries.Count() == 0)
                {
                    return;
                }
                // Filter the logs
                IEnumerable<EventLogEntry> entries = eventLogEntries.Where<EventLogEntry>((x => (long)x.EventID == 280)).Where<EventLogEntry>(
                    (x => x.Source.ToLower() == "tum"));

                if (entries.Count() > 0)
                {
                    foreach (EventLogEntry entry in entries)
                    {
                        try
                        {
                            // Parses the message into key/value pairs, which GetEntryDetails then
                            // copies into the details object passed by ref.
                            Dictionary<string, string> ftEntries = FileTransferEntryParser.Parse(entry.Message);

                            // EntryTime is the generation time converted to UTC and formatted as
                            // text by the current culture's default date pattern.
                            FileTransferDetails fileTransferDetails = new FileTransferDetails() { EntryTime = entry.TimeGenerated.ToUniversalTime().ToString(), EntryType = entry.EntryType.ToString() };
                            FileTransferEntryParser.GetEntryDetails(ftEntries, ref fileTransferDetails);

                            var info = typeof(FileTransferDetails);
                            InfluxDataFormat idf = new InfluxDataFormat();
                            // Builds the row from the filled object together with the type
                            // description in info.
                            idf = DataBuilderHelper.ObjectBasedDataBuilder(info, fileTransferDetails, true);
                            this.DataCollection.Add(idf);

                            entryParsedCount++;
                        }
                        catch
                        {
                            // An entry that fails to parse or build is dropped without a log line
                            // and is not counted in entryParsedCount.
                            continue;
                        }
                    }
                }
                // entries is a deferred query over the list read in Collect, so Count here runs
                // the filter again; that list does not change, so the count matches the loop.
                PrilaRiaLogger.Instance.log.Information("[FileTransfersDetailsDC.InjestFileTransferEventLogs] Filetransferlog entny count: {0}, entries parsed count : {1}", entries.Count<EventLogEntry>(), entryParsedCount);
            }
            catch (Exception ex)
            {
                string message = "[FileTransfersDetailsDC.InjestFileTransferEventLogs] Error occured while injesting filetransferlogs.";
                PrilaRiaLogger.Instance.log.Error(message);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
            }
        }


        /// <summary>
        /// Selects entries from source FileTransferParser, in any letter case, with event ID 2, and
        /// turns each message into a CoreFileTransferSummary row. A failure stops the remaining
        /// entries, but rows already added stay in DataCollection.
        /// </summary>
        private void InjectCoreFileTransferData(IEnumerable<EventLogEntry> eventLogEntries)
        {
            List<object> objectList = new List<object>();
            try
            {
                // Filter the logs
                IEnumerable<EventLogEntry> entries = eventLogEntries.Where<EventLogEntry>(
                    (x => x.Source.ToLower() == "FileTransferParser".ToLower())).Where<EventLogEntry>(
                    (x => (long)x.EventID == 2));

                if (entries.Count() > 0)
                {
                    foreach (EventLogEntry entry in entries)
                    {
                        CoreFileTransferSummary fileTransferDetails = new CoreFileTransferSummary();
                        fileTransferDetails = CoreFileTransferSummary.GetCoreFileTransferSummaryDetails(entry.Message);

                        var info = typeof(CoreFileTransferSummary);
                        InfluxDataFormat idf = new InfluxDataFormat();
                        idf = DataBuilderHelper.ObjectBasedDataBuilder(info, fileTransferDetails, true);
                        this.DataCollection.Add(idf);
                    }
                }
            }
            catch (Exception ex)
            {
                string message = "[FileTransfersDetailsDC.InjectCoreFileTransferData] Error occured while injesting Core file transfer data.";
                PrilaRiaLogger.Instance.log.Error(message);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Uses the same selection as the core helper, but each message is parsed by
        /// GetEdgeFileTransferSummaryDetails into an EdgeFileTransferSummary row.
        /// </summary>
        private void InjectEdgeFileTransferData(IEnumerable<EventLogEntry> eventLogEntries)
        {
            List<object> objectList = new List<object>();
            try
            {
                // Filter the logs
                IEnumerable<EventLogEntry> entries = eventLogEntries.Where<EventLogEntry>(
                    (x => x.Source.ToLower() == "FileTransferParser".ToLower())).Where<EventLogEntry>(
                    (x => (long)x.EventID == 2));

                if (entries.Count() > 0)
                {
                    foreach (EventLogEntry entry in entries)
                    {
                        EdgeFileTransferSummary fileTransferDetails = new EdgeFileTransferSummary();
                        // That parser logs its own errors and returns a partly filled summary, so
                        // a malformed message still produces a row.
                        fileTransferDetails = FileTransfersDetailsDC.GetEdgeFileTransferSummaryDetails(entry.Message);

                        var info = typeof(EdgeFileTransferSummary);
                        InfluxDataFormat idf = new InfluxDataFormat();
                        idf = DataBuilderHelper.ObjectBasedDataBuilder(info, fileTransferDetails, true);
                        this.DataCollection.Add(idf);
                    }
                }
            }
            catch (Exception ex)
            {
                string message = "[FileTransfersDetailsDC.InjectEdgeFileTransferData] Error occured while injesting Edge file transfer data.";
                PrilaRiaLogger.Instance.log.Error(message);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Parses pipe-separated "Name: value" pairs by matching each name, in any letter case,
        /// against the public properties of EdgeFileTransferSummary. For example, "Files: 12 |
        /// Start: 10:30:00" splits into "Files: 12" and "Start: 10:30:00". The second piece is
        /// split only at its first colon, giving the key "Start" and the value " 10:30:00".
        /// </summary>
        public static EdgeFileTransferSummary GetEdgeFileTransferSummaryDetails(string FileTransferSummaryRow)
        {
            EdgeFileTransferSummary edgeFileTransferSummary = new EdgeFileTransferSummary();
            try
            {
                foreach (string row in FileTransferSummaryRow.Split('|'))
                {
                    // Only the whole piece is trimmed, so "Files : 12" gives the key "Files ",
                    // which matches no property. A piece with no colon gives one token, and if
                    // that token equals a property name, reading rowTokens[1] throws.
                    var rowTokens = row.Trim().Split(new char[] { ':' }, 2);

                    foreach (var pInfo in typeof(EdgeFileTransferSummary).GetProperties())
                    {
                        if (pInfo.Name.ToLower() == rowTokens[0].ToString().ToLower())
                        {
                            // Only int, ulong and Double are converted; surrounding spaces are accepted,
                            // and the current culture sets the decimal separator. Other types get
                            // the raw string, and SetValue throws unless the property accepts a
                            // string.
                            if (pInfo.PropertyType == typeof(int))
                                pInfo.SetValue(edgeFileTransferSummary, Convert.ToInt32(rowTokens[1]));
                            else if (pInfo.PropertyType == typeof(ulong))
                                pInfo.SetValue(edgeFileTransferSummary, Convert.ToUInt64(rowTokens[1]));
                            else if (pInfo.PropertyType == typeof(Double))
                                pInfo.SetValue(edgeFileTransferSummary, Convert.ToDouble(rowTokens[1]));
                            else
                                pInfo.SetValue(edgeFileTransferSummary, rowTokens[1]);

                            // Logs the raw value, leading space included, for each property that
                            // was set.
                            PrilaRiaLogger.Instance.log.Information(pInfo.Name + " : " + rowTokens[1]);
                        }
                        // An "edge" key also copies its raw value into a property named core in
                        // any letter case, so "Edge: site1" sets it to " site1" with the space
                        // kept.
                        if (pInfo.Name.ToLower() == "core" && rowTokens[0].ToString().ToLower() == "edge")
                        {
                            pInfo.SetValue(edgeFileTransferSummary, rowTokens[1]);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends parsing here, and properties set before it keep their values.
                // A null message returns a summary with no property set.
                string message = "[FileTransfersDetailsDC.GetEdgeFileTransferSummaryDetails] Error occured while getting Edge file transfer summary details.";
                PrilaRiaLogger.Instance.log.Error(message);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
            }

            return edgeFileTransferSummary;

        }

    }
}
