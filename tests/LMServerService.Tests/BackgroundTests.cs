using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LMServerService.AutoUpdater;
using LMServerService.LMSCacher;
using LMServerService.LMSWorkflow;
using LMServerService.LMSWorkflow.GaldaLorLicenseAggregator;
using LMServerService.Models;
using NuGet;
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
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                Assert.Contains("[CacherScheduler] Cache sync scheduler", reader.ReadToEnd());
            }
        }

        [Fact]
        public void Command129_SyncsTheCachedSitesToTheFileStore()
        {
            _server.Register("CUSTSYNC", "azurecvo");
            new CacheProvider("siteMaster").Insert(new SiteMasterEntity("CUSTSYNC", "SITE-SYNC") { Role = "core", LastAccessTime = DateTime.Now, HostName = "h", IPAddress = "10.0.0.2" }, false);
            string table = Path.Combine(_server.InventoryDir, "siteMaster");
            Assert.False(File.Exists(table) && File.ReadAllText(table).Contains("SITE-SYNC"));

            _server.Service.Command((int)CustomCmdConstants.TRIGGER_CACHE_POPULATION);

            Assert.Contains("SITE-SYNC", File.ReadAllText(table));
        }

        [Fact]
        public void Command128_RunsTheAggregatorChain_AndUnreachableSourcesGiveNoLicences()
        {
            _server.Register("CUSTAGG", "azurecvo");
            var licenses = new CacheProvider("netapplicenseMaster");

            _server.Service.Command((int)CustomCmdConstants.TRIGGER_GALDALOR_LICENSE_AGGREGATOR);

            ServerFixture.WaitFor(() => licenses.GetSingle<LicenseMasterEntity>(typeof(LicenseMasterEntity).Name, "CUSTAGG").Comments != "N.A.");
            var row = licenses.GetSingle<LicenseMasterEntity>(typeof(LicenseMasterEntity).Name, "CUSTAGG");
            Assert.Equal(0, row.EdgeCount);
            Assert.True(row.LicenseExpiryDate < DateTime.Now);
        }

        private class ProbeAggregator : ILicenseAggregator
        {
            public bool Called;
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
        public void AutoUpdate_ReplacesInstalledFilesFromAFolderFeed_KeepingOldCopies_AndRestartsTheService()
        {
            string exeFolder = Path.GetDirectoryName(typeof(StartUp).Assembly.Location);
            string target = Path.Combine(exeFolder, "lms-update-probe.txt");
            File.WriteAllText(target, "installed");
            string feed = _server.FeedDir;
            string bin = Path.Combine(_server.Root, "fakebin");
            Directory.CreateDirectory(bin);

            string source = Path.Combine(_server.Root, "lms-update-probe.txt");
            File.WriteAllText(source, "updated");
            var builder = new PackageBuilder { Id = "LMServerService", Version = new SemanticVersion("99.0.0"), Description = "update" };
            builder.Authors.Add("test");
            builder.Files.Add(new PhysicalPackageFile { SourcePath = source, TargetPath = Path.Combine("lib", "net48", "lms-update-probe.txt") });
            using (var stream = File.Create(Path.Combine(feed, "LMServerService.99.0.0.nupkg"))) builder.Save(stream);

            // The Windows restart command of the service, played by a script that records its arguments.
            string cmd = Path.Combine(bin, "cmd.exe");
            File.WriteAllText(cmd, "#!/bin/sh\necho \"$@\" > \"" + Path.Combine(bin, "args.txt") + "\"\n");
            Process.Start("chmod", "+x " + cmd).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                new NugetAutoUpdate().CheckForUpdateAndApply();

                Assert.Equal("updated", File.ReadAllText(target));
                Assert.Equal("installed", File.ReadAllText(target + ".old"));
                ServerFixture.WaitFor(() => File.Exists(Path.Combine(bin, "args.txt")));
                Assert.Contains("net stop LMSService", File.ReadAllText(Path.Combine(bin, "args.txt")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                File.Delete(Path.Combine(feed, "LMServerService.99.0.0.nupkg"));
                File.Delete(target);
                File.Delete(target + ".old");
            }
        }
    }
}
