/*
 * Tests CIAgentService end to end. One AgentFixture per test class writes the registry values and
 * event sources the service reads, starts an IngestServer on a free loopback port and initializes
 * the service once. Each test then writes event-log entries, registry keys or sockets, calls
 * RunCycle and inspects the requests the IngestServer recorded, picked out by lake category for
 * metrics or by the logs ingest path. All tests share the fixture's Received list, the static
 * Globals and the registry. The constructor therefore resets the API key, the role and Received
 * before each test, and tests that change other state restore it in finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CloudInsightsIngest;
using GfcCIAgentService;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GfcCIAgentService.Tests
{
    /// <summary>
    /// Starts the service's state once (registry, ingest stand-in) and runs its own cycle per test.
    /// </summary>
    public class AgentFixture : IDisposable
    {
        /// <summary>
        /// The key written to CIConfig and given to IngestServer; tests set Globals.ApiKey to
        /// another value to make uploads fail, then set it back to this one.
        /// </summary>
        public const string ApiKey = "test-ci-key";
        public readonly IngestServer Ingest;
        /// <summary>
        /// One service instance, initialized once below, serves the RunCycle calls of every test in
        /// the class.
        /// </summary>
        public readonly CIAgentService Service = new CIAgentService();

        public AgentFixture()
        {
            // A new directory name for each fixture keeps the debug logs of separate runs apart.
            string logDir = Path.Combine(Path.GetTempPath(), "gfcci-tests-" + Guid.NewGuid());
            Registry.LocalMachine.CreateSubKey(@"Software\Briririo").SetValue("DebugLogDir", logDir);
            Registry.LocalMachine.CreateSubKey(@"Software\Briririo\LicenseClient").SetValue("IntendedRole", "edge");
            // Binding to port 0 makes the OS choose a free port. The listener is stopped again so
            // the IngestServer can listen on that same port, and CIBaseUrl points the service at
            // it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            RegistryKey ciConfig = Registry.LocalMachine.CreateSubKey(@"Software\Briririo\CIConfig");
            ciConfig.SetValue("CIBaseUrl", "http://127.0.0.1:" + port);
            ciConfig.SetValue("CIApiKey", ApiKey);
            // EventLog.CreateEventSource throws if the source already exists, so each source is
            // created only when missing; all four write to the same log.
            foreach (string source in new[] { "tum", "tservice", "ixdador", "FileTransferParser" })
            {
                if (!EventLog.SourceExists(source))
                    EventLog.CreateEventSource(source, "Briririo");
            }
            // The URL prefix needs the trailing slash. The server is given the same key that
            // CIConfig holds.
            Ingest = new IngestServer("http://127.0.0.1:" + port + "/", ApiKey, null);
            Ingest.Start();
            // Initialize runs only after the registry values and event sources above exist,
            // because it reads them.
            Service.Initialize();
        }

        public void Dispose()
        {
            // Only the IngestServer is disposed; the registry values and event sources stay in
            // place.
            Ingest.Dispose();
        }
    }

    /// <summary>
    /// xUnit builds one AgentFixture for the class and passes it to every test's constructor, so
    /// any state a test changes carries over to the next test unless it is reset.
    /// </summary>
    public class CIAgentServiceTests : IClassFixture<AgentFixture>
    {
        private readonly AgentFixture agent;

        /// <summary>
        /// Runs before each test and undoes changes earlier tests may have made: the key, the role
        /// and the recorded requests.
        /// </summary>
        public CIAgentServiceTests(AgentFixture agent)
        {
            this.agent = agent;
            Globals.ApiKey = AgentFixture.ApiKey;
            SetRole("edge");
            // Cleared under a lock on the list itself, as elsewhere in these tests, so each test
            // sees only the requests from its own cycles.
            lock (agent.Ingest.Received)
                agent.Ingest.Received.Clear();
        }

        /// <summary>
        /// The role picks the metrics category, for example globalfilecache_core for "core" and
        /// globalfilecache_edge for "edge". It also appears as gfcrole on logs and as Server_role
        /// on metrics, once GlobalTags.SetServerRole(false) has been called after the registry
        /// write.
        /// </summary>
        private static void SetRole(string role)
        {
            Registry.LocalMachine.CreateSubKey(@"Software\Briririo\LicenseClient").SetValue("IntendedRole", role);
            GlobalTags.SetServerRole(false);
        }

        /// <summary>Metrics records of one lake category posted during the cycle.</summary>
        private JObject[] Metrics(string category)
        {
            // Each matching request body is a JSON object; the "metrics" arrays of all matching
            // requests are joined into one array.
            return agent.Ingest.Received.Where(r => r.LakeCategory == category)
                .SelectMany(r => JObject.Parse(r.Body)["metrics"]).Cast<JObject>().ToArray();
        }

        private JObject[] Logs()
        {
            // Log uploads go to the logs ingest path with a JSON array as the body; the arrays
            // from all such requests are joined.
            return agent.Ingest.Received.Where(r => r.Path == "/rest/v1/logs/ingest")
                .SelectMany(r => JArray.Parse(r.Body)).Cast<JObject>().ToArray();
        }

        [Fact]
        public void EventLogs_TumTServiceAndPrePopulationEntriesAreSentAsLogs()
        {
            // Every message ends with the run id, so only this test's entries are picked out of a
            // log that the other tests also write to.
            string run = Guid.NewGuid().ToString();
            long written = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Five entries are written and three types are expected back. tum id 300, tservice id
            // 100 and ixdador id 5 map to the tum, tservice and prepopulation types. tservice id
            // 768 and ixdador id 0 are not sent, so the sorted list holds exactly three items.
            EventLog.WriteEntry("tum", "tum " + run, EventLogEntryType.Warning, 300);
            EventLog.WriteEntry("tservice", "tservice " + run, EventLogEntryType.Information, 100);
            EventLog.WriteEntry("tservice", "tservice 768 " + run, EventLogEntryType.Information, 768);
            EventLog.WriteEntry("ixdador", "ixdador " + run, EventLogEntryType.Information, 5);
            EventLog.WriteEntry("ixdador", "ixdador 0 " + run, EventLogEntryType.Information, 0);
            // The pause places the cycle two seconds after the writes. The timestamp check
            // therefore fails if a log carries the send time instead of the entry's write time.
            Thread.Sleep(2000);

            agent.Service.RunCycle();

            JObject[] logs = Logs().Where(l => ((string)l["message"]).EndsWith(run)).ToArray();
            Assert.Equal(new[] { "logs.galdalor_gfc.prepopulation", "logs.galdalor_gfc.tservice", "logs.galdalor_gfc.tum" },
                logs.Select(l => (string)l["type"]).OrderBy(t => t));
            Assert.All(logs, l => Assert.Equal("edge", (string)l["gfcrole"]));
            // Each log carries the time its entry was written, in Unix seconds.
            Assert.All(logs, l => Assert.InRange((long)l["timestamp"], written - 1, written + 1));
        }

        /// <summary>A tum event-280 message of a finished download of plan.docx from the share.</summary>
        private static string TransferRecord(string share)
        {
            // The fields are colon-separated Key=Value pairs, but the Filename value itself
            // contains colons. FileSize 6000000000 is above the 32-bit range, so the test reads it
            // back as a ulong.
            return "Result=SUCCESS:ErrorCode=0:Peer=10.0.0.12:TransferType=Download:ModeType=OnDemand:FileLocation=Backend:Backend=fs1:Share=" + share +
                ":Filename=\\\\?\\TafsMtPt:\\fs1\\" + share + "\\plan.docx:FileType=docx:FileSize=6000000000:BytesTransferred=2048:TransferEfficiencyPerc=75.5:SID=S-1-5-18\n";
        }

        [Fact]
        public void FileTransfers_TumRecordAndSummaryRowAreSent_AndTheEventLogJobStillSeesThem()
        {
            // With the core role, both the transfer record and the summary row go to
            // globalfilecache_core.
            SetRole("core");
            // A share name unique to this run marks this test's records apart from those of other
            // cycles.
            string share = "s" + Guid.NewGuid().ToString("N");
            string record = TransferRecord(share);
            // A FileTransferParser summary row with id 2 and pipe-separated fields; MaxSize
            // 5000000000 also needs 64 bits.
            EventLog.WriteEntry("FileTransferParser", "EntryTime:2024-01-01 12:00:00 | FileType:docx | Direction:Download | Backend:fs1 | Share:" + share +
                " | Edge:10.0.0.12 | Count:2 | MinSize:1000 | MaxSize:5000000000 | AvgSize:2000 | AvgTransEff:60", EventLogEntryType.Information, 2);
            // A failed tum record with a malformed field. The Single on FileTransferDetails below
            // shows it produces no transfer record.
            EventLog.WriteEntry("tum", "Result=FAILED:Share=" + share + ":broken field", EventLogEntryType.Information, 280);
            EventLog.WriteEntry("tum", record, EventLogEntryType.Information, 280);

            agent.Service.RunCycle();

            // The detail record and the summary row both carry the Share tag, so one filter finds
            // both.
            JObject[] records = Metrics("globalfilecache_core").Where(m => (string)m["tags"]["Share"] == share).ToArray();
            JObject transfer = records.Single(m => (string)m["name"] == "FileTransferDetails");
            // The file name is kept whole up to ":FileType", including the colon inside the path.
            Assert.Equal(@"\\?\TafsMtPt:\fs1\" + share + @"\plan.docx", (string)transfer["tags"]["FileName"]);
            Assert.Equal("S-1-5-18", (string)transfer["tags"]["UserSID"]);
            Assert.Equal(6000000000UL, (ulong)transfer["fields"]["FileSize"]);
            JObject summary = records.Single(m => (string)m["name"] == "CoreFileTransferSummary");
            Assert.Equal(5000000000UL, (ulong)summary["fields"]["MaxSize"]);
            Assert.Equal("10.0.0.12", (string)summary["tags"]["Edge"]);
            // Both collectors read the same log; each keeps its own index, so neither loses entries.
            Assert.Single(Logs(), l => ((string)l["message"]).Contains("Share=" + share + ":Filename"));

            // The next cycle sends only the entry written after this one, once as a log and once as a record.
            lock (agent.Ingest.Received)
                agent.Ingest.Received.Clear();
            // Only the file name changes, so this entry can be told apart from the first one in
            // the next cycle's output.
            EventLog.WriteEntry("tum", record.Replace("plan.docx", "next.docx"), EventLogEntryType.Information, 280);
            agent.Service.RunCycle();
            Assert.EndsWith("next.docx", (string)Metrics("globalfilecache_core").Single(m => (string)m["name"] == "FileTransferDetails")["tags"]["FileName"]);
            Assert.Single(Logs(), l => ((string)l["message"]).Contains("Share=" + share));
        }

        [Fact]
        public void GFCPerformance_ServicesAndTheConnectedConfiguredCoreAreSent()
        {
            // The subkey name is expected as the FabricID tag, and IPAddr is the address whose
            // connection the cycle reports.
            RegistryKey core = Registry.LocalMachine.CreateSubKey(@"Briririo\Tum\Client\Serverdb\fabric-test");
            core.SetValue("IPAddr", "127.0.0.1");
            // The listener and the connected client pair keep an established loopback connection
            // to the configured address open for the whole cycle; the ConnectedCores record is
            // expected from it.
            TcpListener coreLink = new TcpListener(IPAddress.Loopback, 6618);
            coreLink.Start();
            try
            {
                using (TcpClient edgeSide = new TcpClient("127.0.0.1", 6618))
                using (TcpClient coreSide = coreLink.AcceptTcpClient())
                {
                    agent.Service.RunCycle();
                }
            }
            finally
            {
                // Both cleanups run even if the cycle throws, so later tests see no configured
                // core.
                coreLink.Stop();
                Registry.LocalMachine.DeleteSubKeyTree(@"Briririo\Tum\Client\Serverdb\fabric-test");
            }

            // The constructor set the role to edge, so these records are under
            // globalfilecache_edge.
            JObject[] records = Metrics("globalfilecache_edge");
            // Mono has no service control manager: each service is still reported, with StatusCode 0.
            Assert.Equal(4, records.Count(m => (string)m["name"] == "GFCServices"));
            JObject connected = records.Single(m => (string)m["name"] == "ConnectedCores");
            Assert.Equal("fabric-test", (string)connected["tags"]["FabricID"]);
            Assert.True((double)connected["fields"]["ConnectionLatency"] >= 0);
            Assert.Contains(records, m => (string)m["name"] == "smbserver");
        }

        [Fact]
        public void InstancePerformance_ProcessorCountersAreSentToTheAgentCategory_WithTheGlobalTags()
        {
            agent.Service.RunCycle();

            // The processor record goes to the agent category and carries the Server_role and
            // Server_name tags from GlobalTags.
            JObject cpu = Metrics("agent").Single(m => (string)m["name"] == "win_cpu");
            Assert.NotNull(cpu["fields"]["percent_processor_time"]);
            Assert.Equal("_Total", (string)cpu["tags"]["instance"]);
            Assert.Equal("edge", (string)cpu["tags"]["Server_role"]);
            Assert.NotNull((string)cpu["tags"]["Server_name"]);
        }

        [Fact]
        public void LicenceInfo_LicenceServerUnreachable_NothingIsSentAndTheCycleGoesOn()
        {
            // An empty LicenseServer key. It is deleted in the finally block so it cannot affect
            // the cycles of later tests.
            Registry.LocalMachine.CreateSubKey(@"Software\Briririo\LicenseServer");
            try
            {
                agent.Service.RunCycle();
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKey(@"Software\Briririo\LicenseServer");
            }

            Assert.Empty(Metrics("globalfilecache_lms"));
            // Agent metrics are still present, which shows the cycle continued past the failed
            // licence step.
            Assert.NotEmpty(Metrics("agent"));
        }

        [Fact]
        public void Upload_ARefusedBatchReportsFailure_AndItsEntriesAreSentNextCycle()
        {
            string share = "s" + Guid.NewGuid().ToString("N");
            EventLog.WriteEntry("tum", TransferRecord(share), EventLogEntryType.Information, 280);
            // With the wrong key the server refuses uploads, so IngestMetadata returns false even
            // for an empty AGENT batch.
            Globals.ApiKey = "not-the-key";

            Assert.False(CloudInsightsAPIManager.IngestMetadata(GFCLakeCategory.AGENT, new System.Collections.Generic.List<object>()));
            // This cycle's uploads are refused. The next cycle, with the right key, must send the
            // entry exactly once, both as a log and as an edge record.
            agent.Service.RunCycle();
            Globals.ApiKey = AgentFixture.ApiKey;
            agent.Service.RunCycle();
            Assert.Single(Logs(), l => ((string)l["message"]).Contains("Share=" + share));
            Assert.Single(Metrics("globalfilecache_edge"), m => (string)m["name"] == "FileTransferDetails" && (string)m["tags"]["Share"] == share);
        }

        [Fact]
        public void EventLogMonitor_ARefusedUploadKeepsTheIndex_AndALogWithoutTheSavedEntryStartsItOver()
        {
            SetRole("core");
            // LastEventLogIndex is static and read by the service's own cycles, so it is saved
            // here and restored in the finally block.
            int saved = Globals.LastEventLogIndex;
            try
            {
                EventLog.WriteEntry("tum", "tum " + Guid.NewGuid(), EventLogEntryType.Information, 300);
                // The tum entry's index, taken as the highest in the whole log. The
                // FileTransferParser entry written next gets a higher index and remains unsent.
                int last = new EventLog("Briririo").Entries.Cast<EventLogEntry>().Max(e => e.Index);
                EventLog.WriteEntry("FileTransferParser", "Count:1", EventLogEntryType.Information, 2);
                Globals.LastEventLogIndex = last;
                Globals.ApiKey = "not-the-key";
                // Start throws when the upload is refused and leaves the index at last, so the
                // entries after it are read again on the next run.
                Assert.ThrowsAny<Exception>(() => new EventLogMonitor().Start());
                Assert.Equal(last, Globals.LastEventLogIndex);

                // As after the log was cleared: no entry at or after the saved index.
                Globals.ApiKey = AgentFixture.ApiKey;
                // Example: with the index 1000 past the newest entry, no entry is at or after it,
                // and Start sets the index back to 0.
                Globals.LastEventLogIndex = last + 1000;
                new EventLogMonitor().Start();
                Assert.Equal(0, Globals.LastEventLogIndex);
            }
            finally
            {
                Globals.LastEventLogIndex = saved;
            }
        }
    }
}
