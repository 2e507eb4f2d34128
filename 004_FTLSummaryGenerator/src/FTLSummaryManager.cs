/*
 * Gathers, aggregates, writes, then persists resume markers, in that fixed order:
 * TriggerFileTransferSummary reads the new lines of the log file, then the new events, both
 * through AddRecord into _summaries, writes the rows, and only then saves the markers that
 * ParseLogFile and ParseEventLog left in fields. Any exception in that chain is logged and stops
 * before the markers are saved, so the next run reads the same records again. A record that fails
 * to parse is dropped on its own and does not hold back the markers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using EventLoggerLib;

namespace FTLSummaryGenerator
{
    /// <summary>
    /// Turns the file-transfer records written since the last run into one FTLSummary row per
    /// FTLKey and writes the rows to the target that LogType selects. Records are read from
    /// FAST_File_Transfer.log under DebugLogDir (one record a line) and from TUM's transfer events
    /// (log Briririo, source tum, event 280). A record is "Key=Value" fields joined by ':', e.g.
    /// Result=SUCCESS:Peer=edge1:TransferType=Download:Backend=fs1:Share=projects:FileType=docx:FileSize=2048:TransferEfficiencyPerc=75.5:SID=...
    /// The resume markers under HKLM\SOFTWARE\Briririo are saved once the rows are written, so no
    /// record is counted twice.
    /// </summary>
    public class FTLSummaryManager
    {
        private const string TRANSFER_LOG_NAME = "Briririo";
        private const string TRANSFER_EVENT_SOURCE = "tum";
        private const int TRANSFER_EVENT_ID = 280;
        /// <summary>
        /// Ten placeholders, one per column of the CSV header WriteSummary writes.
        /// </summary>
        private const string SUMMARY_FILE_FORMAT = "{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}";

        private LogType _logType;
        /// <summary>
        /// One row per distinct key, in the order the keys were first seen.
        /// </summary>
        private List<FTLSummary> _summaries = new List<FTLSummary>();
        /// <summary>
        /// Stays null when no log file exists, which tells TriggerFileTransferSummary to leave the
        /// file markers unchanged.
        /// </summary>
        private string _logFile;
        /// <summary>
        /// Number of lines the file had when read, which is the zero-based index of the first line
        /// to read next run.
        /// </summary>
        private int _lastParsedLine;
        private int _lastParsedLogIndex;

        public FTLSummaryManager(LogType logType)
        {
            _logType = logType;
        }

        public void TriggerFileTransferSummary()
        {
            try
            {
                // Falls back to the default folder when the registry value is missing.
                string logDir = (string)RegistryHelper.GetRegistryValue(HelperStrings.REGSTR_KEY_BRIRIRIO, HelperStrings.REGSTR_VAL_DEBUG_LOG_DIR) ?? @"C:\Program Files\LormeVan\FASTDebugLogs";
                ParseLogFile(logDir + @"\" + HelperStrings.DEFAULT_LOG_FILE);
                ParseEventLog();
                WriteSummary(logDir);

                if (_logFile != null)
                {
                    RegistryHelper.SetRegistryValue(HelperStrings.REGSTR_KEY_BRIRIRIO, HelperStrings.REGSTR_VAL_LAST_PARSED_FILE, _logFile);
                    RegistryHelper.SetRegistryValue(HelperStrings.REGSTR_KEY_BRIRIRIO, HelperStrings.REGSTR_VAL_LAST_PARSED_LINE, _lastParsedLine);
                }
                // Saved on every run that gets this far; when no event log exists this is the
                // value just read back, so it is unchanged.
                RegistryHelper.SetRegistryValue(HelperStrings.REGSTR_KEY_BRIRIRIO, HelperStrings.REGSTR_VAL_LAST_PARSED_LOG_INDEX, _lastParsedLogIndex);
            }
            catch (Exception ex)
            {
                FileLogger.Instance.Error("[FTLSummaryManager] File transfer summary generation failed: " + ex.Message);
                FileLogger.Instance.Exception(ex);
            }
        }

        /// <summary>
        /// Reads the lines after LastParsedLine; from the first line when LastParsedFile names
        /// another file or the file is shorter than the marker (it started over).
        /// </summary>
        private void ParseLogFile(string logFile)
        {
            if (!File.Exists(logFile))
            {
                FileLogger.Instance.Info("[FTLSummaryManager] No file transfer log at " + logFile);
                return;
            }

            int lastLine = 0;
            // A plain string compare: the same file under a differently spelled path counts as
            // another file and is read from its first line.
            if (logFile == (string)RegistryHelper.GetRegistryValue(HelperStrings.REGSTR_KEY_BRIRIRIO, HelperStrings.REGSTR_VAL_LAST_PARSED_FILE))
            {
                lastLine = Convert.ToInt32(RegistryHelper.GetRegistryValue(HelperStrings.REGSTR_KEY_BRIRIRIO, HelperStrings.REGSTR_VAL_LAST_PARSED_LINE) ?? 0);
            }

            List<string> lines = new List<string>();
            // TUM keeps the log open for writing.
            using (StreamReader reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lines.Add(line);
                }
            }
            // The file shrank below the marker, e.g. marker 120 but 30 lines now, so all 30 lines
            // are read.
            if (lines.Count < lastLine)
            {
                lastLine = 0;
            }

            for (int i = lastLine; i < lines.Count; i++)
            {
                AddRecord(lines[i]);
            }
            _logFile = logFile;
            _lastParsedLine = lines.Count;
            FileLogger.Instance.Info(string.Format("[FTLSummaryManager] Parsed lines {0} to {1} of {2}", lastLine + 1, lines.Count, logFile));
        }

        /// <summary>
        /// Reads TUM's transfer events with an index above LastParsedLogIndex.
        /// </summary>
        private void ParseEventLog()
        {
            // Read before the existence check so the field holds the old marker even when there is
            // no log to scan.
            _lastParsedLogIndex = Convert.ToInt32(RegistryHelper.GetRegistryValue(HelperStrings.REGSTR_KEY_BRIRIRIO, HelperStrings.REGSTR_VAL_LAST_PARSED_LOG_INDEX) ?? 0);
            if (!EventLog.Exists(TRANSFER_LOG_NAME))
            {
                return;
            }

            using (EventLog eventLog = new EventLog(TRANSFER_LOG_NAME))
            {
                // ToList takes a snapshot, so entries written while looping are left for the next
                // run.
                foreach (EventLogEntry entry in eventLog.Entries.Cast<EventLogEntry>().Where(x => x.Index > _lastParsedLogIndex).ToList())
                {
                    // The source is compared lower-cased, so any casing of tum matches.
                    if (entry.Source.ToLower() == TRANSFER_EVENT_SOURCE && entry.EventID == TRANSFER_EVENT_ID)
                    {
                        AddRecord(entry.Message);
                    }
                    // Every scanned entry advances the marker, other sources included, so none is
                    // scanned twice.
                    _lastParsedLogIndex = Math.Max(_lastParsedLogIndex, entry.Index);
                }
            }
        }

        /// <summary>
        /// Splits a record into its Key=Value fields. "TafsMtPt:" in a path is the only ':' a value
        /// holds. A field without '=' throws.
        /// </summary>
        private static Dictionary<string, string> ParseRecord(string record)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            // The colon after TafsMtPt is removed before splitting and put back in the value, e.g.
            // Share=TafsMtPt:proj:FileType=docx gives Share "TafsMtPt:proj" and FileType "docx".
            foreach (string field in record.Replace("TafsMtPt:", "TafsMtPt").Split(':'))
            {
                // Splitting into at most two parts keeps any '=' inside the value; a field with no
                // '=' makes pair[1] throw, and a repeated key keeps its last value.
                string[] pair = field.Split(new[] { '=' }, 2);
                fields[pair[0].Trim()] = pair[1].Replace("TafsMtPt", "TafsMtPt:").Trim();
            }
            return fields;
        }

        /// <summary>
        /// Adds one record to the row of its key. A record that cannot be parsed is logged and
        /// skipped.
        /// </summary>
        private void AddRecord(string record)
        {
            try
            {
                Dictionary<string, string> fields = ParseRecord(record);
                // A missing field throws KeyNotFoundException, which the catch below turns into a
                // skipped record.
                FTLSummary.FTLKey key = new FTLSummary.FTLKey()
                {
                    FileType = fields["FileType"],
                    Direction = fields["TransferType"],
                    Backend = fields["Backend"],
                    Share = fields["Share"],
                    Edge = fields["Peer"]
                };
                // Invariant culture keeps '.' as the decimal point whatever the machine's locale;
                // a negative or non-numeric size throws and skips the record.
                UInt64 fileSize = UInt64.Parse(fields["FileSize"], CultureInfo.InvariantCulture);
                double efficiency = double.Parse(fields["TransferEfficiencyPerc"], CultureInfo.InvariantCulture);

                FTLSummary summary = _summaries.Find(x => x.Equals(key));
                if (summary == null)
                {
                    // Min and max start at the first size so the minimum is not held at zero.
                    summary = new FTLSummary() { keyInfo = key, MinSizeofFileTransferred = fileSize, MaxSizeofFileTransferred = fileSize };
                    _summaries.Add(summary);
                }
                // Totals are kept rather than averages; e.g. sizes 2048 then 4096 give Count 2,
                // Min 2048, Max 4096, TotalFileSize 6144.
                summary.Count++;
                summary.MinSizeofFileTransferred = Math.Min(summary.MinSizeofFileTransferred, fileSize);
                summary.MaxSizeofFileTransferred = Math.Max(summary.MaxSizeofFileTransferred, fileSize);
                summary.TotalFileSize += fileSize;
                summary.TotalTransferEfficiency += efficiency;
            }
            catch (Exception ex)
            {
                // The record stays counted as read, since the markers still move past it.
                FileLogger.Instance.Error("[FTLSummaryManager] Skipped a file transfer record that cannot be parsed (" + ex.Message + "): " + record);
            }
        }

        private void WriteSummary(string logDir)
        {
            // The caller still saves the markers, so the empty stretch is not read again.
            if (_summaries.Count == 0)
            {
                FileLogger.Instance.Info("[FTLSummaryManager] No new file transfer records.");
                return;
            }

            // One timestamp for every row and for the file name.
            DateTime entryTime = DateTime.Now;
            if (_logType == LogType.EVENTLOG)
            {
                foreach (FTLSummary summary in _summaries)
                {
                    Program.EventLogger.WriteToLog(summary.WriteToLog(entryTime.ToString("yyyy-MM-dd HH:mm:ss")), EventLogEntryType.Information, CategoryType.General, EventIdType.General);
                }
            }
            else
            {
                string summaryFolder = logDir + @"\" + HelperStrings.FTSUMMARY_FOLDER;
                // Does nothing when the folder already exists.
                Directory.CreateDirectory(summaryFolder);
                List<string> lines = new List<string>() { "FileType,Direction,Backend,Share,Edge,Count,MinSize,MaxSize,AvgSize,AvgTransEff" };
                lines.AddRange(_summaries.Select(x => x.ToDelimitedString(SUMMARY_FILE_FORMAT)));
                // The name has one-second resolution; File.WriteAllLines overwrites a file of the
                // same name.
                File.WriteAllLines(summaryFolder + @"\FTLSummary_" + entryTime.ToString("yyyyMMdd_HHmmss") + ".csv", lines);
            }
            FileLogger.Instance.Info(string.Format("[FTLSummaryManager] Wrote {0} summary rows to {1}.", _summaries.Count, _logType));
        }
    }
}
