/*
 * Tests for the file-transfer summary. Each test appends colon-separated transfer records to
 * FAST_File_Transfer.log in a fresh folder, which the constructor registers as DebugLogDir, then
 * runs FTLSummaryManager and checks the rows it produces. Rows group records by file type,
 * direction, backend, share and edge, and report count, minimum, maximum and average size, and
 * average transfer efficiency. RunToEventLog reads back only entries newer than the highest index
 * seen before the run, so output from earlier runs in the same log is ignored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using FTLSummaryGenerator;
using Microsoft.Win32;
using Xunit;

namespace FTLSummaryGenerator.Tests
{
    public class FTLSummaryManagerTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own log folder.
        /// </summary>
        private readonly string _logDir = Path.Combine(Path.GetTempPath(), "ftl" + Guid.NewGuid().ToString("N"));

        public FTLSummaryManagerTests()
        {
            Directory.CreateDirectory(_logDir);
            // The 64-bit view is opened explicitly, so the value lands in the same place whatever
            // the bitness of the test process.
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey(@"SOFTWARE\Briririo"))
            {
                key.SetValue("DebugLogDir", _logDir);
            }
        }

        /// <summary>
        /// Builds one record with its fields in a fixed order; size fills both FileSize and
        /// BytesTransferred. The Filename value has a colon of its own after TafsMtPt.
        /// </summary>
        private static string Record(string fileType, string direction, string peer, string size, string efficiency)
        {
            return "Result=SUCCESS:ErrorCode=0:Peer=" + peer + ":TransferType=" + direction + ":ModeType=OnDemand:FileLocation=Backend:Backend=fs1:Share=projects" +
                @":Filename=\\?\TafsMtPt:\fs1\projects\a." + fileType + ":FileType=" + fileType + ":FileSize=" + size + ":BytesTransferred=" + size +
                ":TransferEfficiencyPerc=" + efficiency + ":SID=S-1-5-21-1";
        }

        private void AppendRecords(params string[] lines)
        {
            File.AppendAllLines(Path.Combine(_logDir, "FAST_File_Transfer.log"), lines);
        }

        /// <summary>
        /// Returns the highest index now in the log, or 0 when the log doesn't exist.
        /// DefaultIfEmpty keeps Max from throwing on an empty log.
        /// </summary>
        private static int LastIndex()
        {
            if (!EventLog.Exists("Briririo"))
                return 0;
            using (EventLog log = new EventLog("Briririo"))
                return log.Entries.Cast<EventLogEntry>().Select(x => x.Index).DefaultIfEmpty(0).Max();
        }

        /// <summary>Runs the summary into the event log and returns the new rows without their EntryTime.</summary>
        private static List<string> RunToEventLog()
        {
            int before = LastIndex();
            new FTLSummaryManager(LogType.EVENTLOG).TriggerFileTransferSummary();
            // Keeps only entries after 'before' that come from FileTransferParser with event ID 2.
            // Each message is cut after its first " | ", which drops the leading EntryTime field.
            using (EventLog log = new EventLog("Briririo"))
                return log.Entries.Cast<EventLogEntry>()
                    .Where(x => x.Index > before && x.Source == "FileTransferParser" && x.EventID == 2)
                    .Select(x => x.Message.Trim().Substring(x.Message.IndexOf(" | ") + 3)).ToList();
        }

        [Fact]
        public void EventLogTargetWritesOneRowPerKeyWithEventIdTwo()
        {
            // The two docx downloads (1000 and 3000) fold into one row: count 2, average size
            // 2000, average efficiency (40+80)/2 = 60. The pdf upload stands alone, and its
            // decimal efficiency is kept as 90.5.
            AppendRecords(Record("docx", "Download", "edge1", "1000", "40"), Record("pdf", "Upload", "edge1", "500", "90.5"),
                Record("docx", "Download", "edge1", "3000", "80"));

            Assert.Equal(new[]
            {
                "FileType:docx | Direction:Download | Backend:fs1 | Share:projects | Edge:edge1 | Count:2 | MinSize:1000 | MaxSize:3000 | AvgSize:2000 | AvgTransEff:60",
                "FileType:pdf | Direction:Upload | Backend:fs1 | Share:projects | Edge:edge1 | Count:1 | MinSize:500 | MaxSize:500 | AvgSize:500 | AvgTransEff:90.5"
            }, RunToEventLog());
        }

        [Fact]
        public void FileTargetChosenInConfigWritesDelimitedRowsIntoSummaryFolder()
        {
            // edge2 splits the docx downloads into two rows. edge1 has 1000 and 3000 (average
            // 2000, efficiency 60); edge2 has one 2000 record at 60.
            AppendRecords(Record("docx", "Download", "edge1", "1000", "40"), Record("docx", "Download", "edge2", "2000", "60"),
                Record("docx", "Download", "edge1", "3000", "80"));

            // The program's scheduled task, which reads SummaryGeneratorType (FILE in this project's App.config).
            typeof(FTLSummaryManager).Assembly.GetType("FTLSummaryGenerator.Program")
                .GetMethod("ExecuteTask", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, null);

            // Exactly one FTLSummary_*.csv is expected in the FileTransferSummary subfolder;
            // Single fails if there are none or several.
            string summaryFile = Directory.GetFiles(Path.Combine(_logDir, "FileTransferSummary"), "FTLSummary_*.csv").Single();
            Assert.Equal(new[]
            {
                "FileType,Direction,Backend,Share,Edge,Count,MinSize,MaxSize,AvgSize,AvgTransEff",
                "docx,Download,fs1,projects,edge1,2,1000,3000,2000,60",
                "docx,Download,fs1,projects,edge2,1,2000,2000,2000,60"
            }, File.ReadAllLines(summaryFile));
        }

        [Fact]
        public void ResumeMarkersKeepRecordsFromBeingCountedTwice()
        {
            // CreateEventSource throws if the source already exists, so it is created only once
            // per machine.
            if (!EventLog.SourceExists("tum"))
                EventLog.CreateEventSource("tum", "Briririo");
            using (EventLog tum = new EventLog("Briririo") { Source = "tum" })
            {
                AppendRecords(Record("docx", "Download", "edge1", "1000", "40"));
                // This entry is counted together with the file record: count 2 with min 1000 and
                // max 3000. The ID 100 entry adds nothing to the row.
                tum.WriteEntry(Record("docx", "Download", "edge1", "3000", "80") + "\n", EventLogEntryType.Information, 280);
                tum.WriteEntry("Result=SUCCESS:FileType=docx", EventLogEntryType.Information, 100);
                Assert.Contains("| Count:2 | MinSize:1000 | MaxSize:3000 |", RunToEventLog().Single());

                // A second run with nothing new yields no rows, so the first run's records were
                // marked as read.
                Assert.Empty(RunToEventLog());

                // Only the two new records, 5000 and 7000, are summarised.
                AppendRecords(Record("docx", "Download", "edge1", "5000", "50"));
                tum.WriteEntry(Record("docx", "Download", "edge1", "7000", "50"), EventLogEntryType.Information, 280);
                Assert.Contains("| Count:2 | MinSize:5000 | MaxSize:7000 |", RunToEventLog().Single());
            }

            // A log that started over (shorter than the marker) is read from its first line.
            File.WriteAllLines(Path.Combine(_logDir, "FAST_File_Transfer.log"), new[] { Record("docx", "Download", "edge1", "9000", "50") });
            // Overwriting with a single line makes the file shorter than the point where the last
            // run stopped. Its one record is still counted, once.
            Assert.Contains("| Count:1 | MinSize:9000 | MaxSize:9000 |", RunToEventLog().Single());
        }

        [Fact]
        public void RecordThatCannotBeParsedIsSkipped()
        {
            // Of these four lines, the plain text, the record with a non-numeric size and the
            // record missing Share are skipped. Only the 2000 record is counted, and a second run
            // finds nothing left.
            AppendRecords("FAST file transfer log started", Record("docx", "Download", "edge1", "big", "40"),
                Record("docx", "Download", "edge1", "1000", "40").Replace(":Share=projects", ""), Record("docx", "Download", "edge1", "2000", "40"));

            Assert.Contains("| Count:1 | MinSize:2000 | MaxSize:2000 |", RunToEventLog().Single());
            Assert.Empty(RunToEventLog());
        }
    }
}
