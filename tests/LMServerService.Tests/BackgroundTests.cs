/*
 * Runs against the one service that ServerFixture starts and checks work that happens outside
 * request handling. It covers the log written on start, the cache-sync and aggregator custom
 * commands sent through the host's command path, and the auto-updater's first scheduled run.
 * Results are read back from the log file, the cache tables and the file store. A probe aggregator
 * records whether CMCapacityLicenseAggregator hands the context on to the next link of its chain.
 */
using System;
using System.IO;
using LMServerService.LMSCacher;
using LMServerService.LMSWorkflow;
using LMServerService.LMSWorkflow.GaldaLorLicenseAggregator;
using LMServerService.Models;
using Xunit;

namespace LMServerService.Tests
{
    /// <summary>The background work the service starts, reached as the service host reaches it.</summary>
    [Collection("server")]
    public class BackgroundTests
    {
        private readonly ServerFixture _server;

        public BackgroundTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void Start_WritesTheServerLog()
        {
            string log = Path.Combine(_server.LogDir, "LMServer.log");
            ServerFixture.WaitFor(() => File.Exists(log));
            // FileShare.ReadWrite lets the read go ahead while another handle may hold the log
            // open for writing.
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                Assert.Contains("[CacherScheduler] Cache sync scheduler", reader.ReadToEnd());
            }
        }

        [Fact]
        public void Command129_SyncsTheCachedSitesToTheFileStore()
        {
            _server.Register("CUSTSYNC", "azurecvo");
            // Inserts the site into the cache and first checks that the store file lacks it, so
            // finding it afterwards shows the command wrote it.
            new CacheProvider("siteMaster").Insert(new SiteMasterEntity("CUSTSYNC", "SITE-SYNC") { Role = "core", LastAccessTime = DateTime.Now, HostName = "h", IPAddress = "10.0.0.2" }, false);
            string table = Path.Combine(_server.InventoryDir, "siteMaster");
            Assert.False(File.Exists(table) && File.ReadAllText(table).Contains("SITE-SYNC"));

            _server.Service.Command((int)CustomCmdConstants.TRIGGER_CACHE_POPULATION);

            // No wait here: the file must already hold the site when Command returns.
            Assert.Contains("SITE-SYNC", File.ReadAllText(table));
        }

        [Fact]
        public void Command128_RunsTheAggregatorChain_AndUnreachableSourcesGiveNoLicences()
        {
            _server.Register("CUSTAGG", "azurecvo");
            var licenses = new CacheProvider("netapplicenseMaster");

            _server.Service.Command((int)CustomCmdConstants.TRIGGER_GALDALOR_LICENSE_AGGREGATOR);

            // Polls until the customer's licence row no longer carries the N.A. comment, then
            // checks that no source gave it edge licences or a future expiry.
            ServerFixture.WaitFor(() => licenses.GetSingle<LicenseMasterEntity>(typeof(LicenseMasterEntity).Name, "CUSTAGG").Comments != "N.A.");
            var row = licenses.GetSingle<LicenseMasterEntity>(typeof(LicenseMasterEntity).Name, "CUSTAGG");
            Assert.Equal(0, row.EdgeCount);
            Assert.True(row.LicenseExpiryDate < DateTime.Now);
        }

        private class ProbeAggregator : ILicenseAggregator
        {
            public bool Called;
            /// <summary>
            /// Records the call instead of computing anything, so the test sees only whether the
            /// previous link passed the context on.
            /// </summary>
            public override void Calculate(LicenseContext licContext) => Called = true;
        }

        [Fact]
        public void CMCapacityAggregator_PassesTheContextOn()
        {
            var next = new ProbeAggregator();
            new CMCapacityLicenseAggregator().SetAggregator(next).Calculate(new GaldaLorLicenseContext());
            Assert.True(next.Called);
        }

        [Fact]
        public void AutoUpdate_FirstScheduledRun_ReplacesInstalledFilesFromTheFeed_KeepingOldCopies_AndRestartsTheService()
        {
            // The scheduler started by OnStart first looks 60 s after the start; the fixture put the feed in place before it.
            ServerFixture.WaitFor(() => File.Exists(_server.RestartArgs) && File.ReadAllText(_server.RestartArgs).Contains("net start"), 90);
            // Both commands appear in one recorded invocation, since the fake cmd.exe overwrites
            // the file on each call.
            Assert.Contains("net stop LMSService", File.ReadAllText(_server.RestartArgs));
            // The probe beside the exe now holds the package's content, and its former content
            // survives as the .old copy.
            Assert.Equal("updated", File.ReadAllText(_server.UpdateProbe));
            Assert.Equal("installed", File.ReadAllText(_server.UpdateProbe + ".old"));
        }
    }
}
