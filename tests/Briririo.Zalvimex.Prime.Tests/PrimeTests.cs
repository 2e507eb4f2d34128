/*
 * Tests for the product's configuration classes (Server, Remote, License, PrimeSystem, Scheduler):
 * each one calls a class, then checks what was stored, either by reading HKLM directly or through
 * the class's own getters. Every test class derives from RegistryTestBase. Its constructor wipes
 * the product's keys and points InstallationDir and ConfigDir at fresh temp folders, and its
 * Dispose deletes those folders. Test parallelization is turned off for the whole assembly because
 * all tests share one HKLM. Several calls are expected to throw, and the tests then check that
 * their settings were written anyway.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using Briririo.Zalvimex.Prime;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Briririo.Zalvimex.Prime.Tests
{
    /// <summary>
    /// Each test starts from an HKLM without the product's keys and with fresh install and config folders.
    /// Run with MONO_REGISTRY_PATH pointing at a scratch folder (CI does); when it is unset a temp one is used.
    /// </summary>
    public abstract class RegistryTestBase : IDisposable
    {
        /// <summary>
        /// Being static, this runs once, before the first test instance is built and so before any
        /// instance constructor opens HKLM.
        /// </summary>
        static RegistryTestBase()
        {
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewDir());
        }

        /// <summary>
        /// Field initializers run before the constructor body, so both folders exist by the time
        /// their paths are written to the registry. Each test instance gets its own pair.
        /// </summary>
        protected readonly string InstallDir = NewDir();
        protected readonly string ConfigDir = NewDir();

        protected RegistryTestBase()
        {
            // Passing false makes the delete do nothing when the key is absent, as on the first
            // test of a run. Clearing both trees keeps values from an earlier test out of this
            // one.
            Registry.LocalMachine.DeleteSubKeyTree("Briririo", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Briririo", false);
            // The key was just deleted, so it is recreated holding only these two values.
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"Software\Briririo"))
            {
                k.SetValue("InstallationDir", InstallDir);
                k.SetValue("ConfigDir", ConfigDir);
            }
        }

        /// <summary>
        /// A GUID in N format (32 hex digits, no dashes) makes the name unique on every call, so no
        /// two tests share a folder.
        /// </summary>
        protected static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "prime-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Reads HKLM without going through the product classes, so asserts see what was actually
        /// stored. It returns null when the key is missing, through the null-conditional, or when
        /// the value is missing.
        /// </summary>
        protected static object Value(string key, string name)
        {
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(key))
                return k?.GetValue(name);
        }

        /// <summary>
        /// Only the folders are removed here; the next test's constructor clears the registry keys.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(InstallDir, true);
            Directory.Delete(ConfigDir, true);
        }
    }

    public class ConfigurationTests : RegistryTestBase
    {
        [Fact]
        public void BackendServer_IsStoredWithEncryptedPassword_AndDeleted()
        {
            Server server = new Server();
            // No Service Control Manager here: the TService restart fails after the settings are written.
            Exception e = Assert.Throws<Exception>(() => server.AddBackendServer("nas1", @"D:\data", "svc", "secret"));
            // The exact message is pinned, so a failure at any other step of AddBackendServer
            // would not pass as this one.
            Assert.Equal("Unable to Start Briririo User Module Service", e.Message);

            Assert.Equal(new[] { "nas1" }, server.GetBackendServerList());
            string localPath;
            server.GetLocalPath("nas1", out localPath);
            Assert.Equal(@"D:\data", localPath);
            // The password is stored as a byte array under the server's NasDB subkey. Decrypting
            // it with DPAPI at machine scope with no entropy, then decoding it as UTF-16, must
            // give back the plain text. That shows it was protected with those same settings.
            byte[] password = (byte[])Value(@"Briririo\Tum\Server\NasDB\nas1", "Password");
            Assert.Equal("secret", Encoding.Unicode.GetString(ProtectedData.Unprotect(password, null, DataProtectionScope.LocalMachine)));

            // Deleting removes the name from the same list that adding filled.
            server.DeleteBackendServer("nas1");
            Assert.Empty(server.GetBackendServerList());
        }

        [Fact]
        public void AutoDFS_ReadsBackWhatItStores()
        {
            Server server = new Server();
            // A stored 5 reads back as 1 while 0 reads back as 0, so the setting behaves as an
            // on/off flag, not a count.
            server.SetAutoDFS(5);
            Assert.Equal(1, server.GetAutoDFS());
            server.SetAutoDFS(0);
            Assert.Equal(0, server.GetAutoDFS());
        }

        [Fact]
        public void CoreAppliance_IsAddedForTheEdge_AndRemoved()
        {
            Remote remote = new Remote();
            // The address has leading and trailing spaces. The call throws, yet the appliance is
            // still listed and its address reads back trimmed.
            Assert.Throws<Exception>(() => remote.AddServerDR("core1", " 127.0.0.1 ", true, "user", "pw"));

            Assert.Equal(new[] { "core1" }, remote.GetServerList());
            string ip, dr;
            // ssl is passed by ref, so it needs a starting value. The getter overwrites it with 1,
            // matching the true given to AddServerDR.
            int ssl = 0;
            remote.GetServerIPDRAddress("core1", out ip, out dr, ref ssl);
            Assert.Equal("127.0.0.1", ip);
            Assert.Equal(1, ssl);
            // What 011 and the setup wizard's summary read.
            Assert.Equal("Yes", Value(@"Briririo\Tum\Client\Sysid", "Isclient"));
            // The system ID is expected to be the machine name.
            Assert.Equal(Environment.MachineName, remote.GetSysID());

            remote.DeleteServer("core1");
            Assert.Empty(remote.GetServerList());
            // After deletion, Isclient holds an empty string rather than being removed, so Value
            // returns "" and not null.
            Assert.Equal("", Value(@"Briririo\Tum\Client\Sysid", "Isclient"));
        }

        [Fact]
        public void CacheCleanerAndThrottling_AreStoredAndFetched()
        {
            Remote remote = new Remote();
            remote.AddCacheCleanerDetails(1, 5, 80, 90);
            var cleaner = remote.FetchCacheCleanerDetails();
            // The cleaner values come back as strings, in a dictionary keyed by value name.
            Assert.Equal("1", cleaner["CleanerStartHour"]);
            Assert.Equal("5", cleaner["CleanerStopHour"]);
            Assert.Equal("80", cleaner["DiskMaxPercentage"]);
            Assert.Equal("90", cleaner["DiskHardMaxPercentage"]);

            // The QoS add throws, but its six values are still stored. They come back as integers
            // in argument order: write rate, write max, fetch max, fetch rate, flush max, flush
            // rate.
            Assert.Throws<Exception>(() => remote.AddStorageQOSDetails(10, 20, 30, 40, 50, 60));
            var qos = remote.FetchStorageQOSDetails();
            Assert.Equal(10, qos["QOSWriteByteRateKB"]);
            Assert.Equal(20, qos["QOSWriteByteMaxKB"]);
            Assert.Equal(30, qos["QOSFetchByteMaxKB"]);
            Assert.Equal(40, qos["QOSFetchByteRateKB"]);
            Assert.Equal(50, qos["QOSFlushByteMaxKB"]);
            Assert.Equal(60, qos["QOSFlushByteRateKB"]);
        }

        [Fact]
        public void EdgeSync_IsSetAsIxdaDorReadsIt_AndRemoved()
        {
            Remote remote = new Remote();
            // Given false, a padded address and true, the sync state reads No, metadata-only reads
            // Yes, and the address is stored trimmed as MasterIP.
            Assert.True(remote.AddEdgeSyncSetting(false, " 127.0.0.1 ", true));
            Assert.Equal("No", remote.GetEdgeSyncState());
            Assert.Equal("127.0.0.1", remote.GetMasterIPAddress());
            Assert.Equal("Yes", remote.GetMetaDataOnly());
            Assert.Equal("127.0.0.1", Value(@"Briririo\Tum\Client\Sysid", "MasterIP"));

            // A connected-clients value is planted through the product's own RegistryBackend, so
            // RemoveSyncSettings has something to clear.
            RegistryBackend.SetValue(@"Briririo\Tum\Client\Sysid", "ClientsConnected", "1");
            Assert.True(remote.RemoveSyncSettings());
            Assert.Equal(string.Empty, remote.GetIsMasterFlag());
            Assert.Null(Value(@"Briririo\Tum\Client\Sysid", "ClientsConnected"));
        }

        [Fact]
        public void IntendedRoleAndAutoConfig_AreKeptForLMCService()
        {
            // The base constructor cleared the whole Software tree, so these keys are recreated
            // before License is built.
            RegistryBackend.CreateKey(@"Software\Briririo\LicenseClient");
            RegistryBackend.CreateKey(@"Software\Briririo\LicenseKey");
            License license = new License();

            // Three calls store two roles, joined with a pipe in the order they were first set.
            // CORE matches the stored core regardless of case and is not added again.
            license.SetIntendedRole("core");
            license.SetIntendedRole("edge");
            license.SetIntendedRole("CORE");
            Assert.Equal("core|edge", Value(@"Software\Briririo\LicenseClient", "IntendedRole"));
            Assert.Equal(new[] { "core", "edge" }, license.GetIntendedRole());

            // An unrecognised value written straight to the registry leaves the getter still
            // returning core and edge.
            RegistryBackend.SetValue(@"Software\Briririo\LicenseClient", "IntendedRole", "symmetric");
            Assert.Equal(new[] { "core", "edge" }, license.GetIntendedRole());

            Assert.True(license.SetAutoConfigRegEntries(1));
            Assert.Equal(1, license.GetAutoConfig());
        }

        [Fact]
        public void InstallVersionAndNetworkInfo_ComeFromThisMachine()
        {
            // The four parts are joined with dots in major, minor, patch, build order: 2, 1, 0 and
            // 7 give 2.1.0.7.
            RegistryBackend.SetValue(@"software\Briririo", "Version_MAJ", "2");
            RegistryBackend.SetValue(@"software\Briririo", "Version_MIN", "1");
            RegistryBackend.SetValue(@"software\Briririo", "Version_PATCH", "0");
            RegistryBackend.SetValue(@"software\Briririo", "Version_BUILD", "7");
            PrimeSystem system = new PrimeSystem();
            Assert.Equal("2.1.0.7", system.GetInstallVersion());
            // A SwOnly value of 1 appends a space and (S) to the version string.
            RegistryBackend.SetValue(@"software\Briririo", "SwOnly", 1);
            Assert.Equal("2.1.0.7 (S)", system.GetInstallVersion());

            // Wired adapters each take a slot; those with IPv4 are described.
            var wired = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet || n.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet).ToArray();
            // A null result counts as no adapters, so a machine without wired adapters compares
            // zero with zero.
            var info = system.GetNetworkInterfaceInfo() ?? new Network_Adapter_Settings[0];
            Assert.Equal(wired.Length, info.Length);
            // Assert.Equal compares the two sequences element by element, so the named slots must
            // appear in the same order as GetAllNetworkInterfaces lists them.
            Assert.Equal(wired.Where(n => n.Supports(NetworkInterfaceComponent.IPv4)).Select(n => n.Name), info.Where(a => a.Name != null).Select(a => a.Name));
            // The pattern requires six upper-case hex pairs joined by colons, e.g.
            // 00:1A:2B:3C:4D:5E.
            Assert.All(info.Where(a => a.Name != null), a => Assert.Matches("^([0-9A-F]{2}:){5}[0-9A-F]{2}$", a.MACAddress));
            // Slots without a name must still carry a non-null IPAddress.
            Assert.All(info, a => Assert.NotNull(a.IPAddress));
        }

        [Fact]
        public void PolicyDatabase_AddsListsAndDeletesJobs()
        {
            // The scheduler database lives under ConfigDir in FASTShare$\Scheduler. It is seeded
            // with a copy of policydb.xml from the test output folder, so every run starts from
            // the same file.
            string dbDir = Path.Combine(ConfigDir, "FASTShare$", "Scheduler");
            Directory.CreateDirectory(dbDir);
            File.Copy("policydb.xml", Path.Combine(dbDir, "policydb.xml"));

            Scheduler scheduler = new Scheduler();
            Scheduler.node job = new Scheduler.node { server = "nas1", path = @"\share\docs", recursive = "1", flags = "0", start_time = 10 };
            // A return of 0 means the job was added. The same node object is reused with a new
            // path to add a second job.
            Assert.Equal(0UL, scheduler.add_node_entry("", job));
            job.path = @"\share\media";
            Assert.Equal(0UL, scheduler.add_node_entry("", job));

            Scheduler.node[] nodes = null;
            long count = 0;
            Assert.Equal(0UL, scheduler.get_node_entries("", ref nodes, ref count));
            Assert.Equal(2, count);
            // IDs are given in insertion order starting at 1. The array is cut to its first two
            // entries, so only count entries are checked.
            Assert.Equal(new[] { "1", "2" }, nodes.Take(2).Select(n => n.id).ToArray());
            Assert.Equal(@"\share\docs", nodes[0].path);
            Assert.Equal(10UL, nodes[0].start_time);

            // Deleting id 1 returns 2, while deleting id 7, which was never added, returns 0. The
            // one entry left is the media job.
            Assert.Equal(2UL, scheduler.delete_node_entry("", 1));
            Assert.Equal(0UL, scheduler.delete_node_entry("", 7));
            Assert.Equal(0UL, scheduler.get_node_entries("", ref nodes, ref count));
            Assert.Equal(1, count);
            Assert.Equal(@"\share\media", nodes[0].path);
        }
    }

    public class LicenseTests : RegistryTestBase
    {
        /// <summary>
        /// A version 4 key file with a far-future expiry, which UploadLicense refuses.
        /// </summary>
        private const string LicenseFile =
            "<lkeyfile><lkey><version>v4</version><key>AAAA-BBBB-CCCC-DDDD</key><cap>SYM</cap>" +
            "<role>TDA</role><numcon>10</numcon><expiry>12/31/2099</expiry></lkey></lkeyfile>";

        [Fact]
        public void UploadedLicenseKey_IsRefused_AndNothingIsSaved()
        {
            License license = new License();
            Exception e = Assert.Throws<Exception>(() => license.UploadLicense(LicenseFile));
            Assert.Contains("License key is invalid", e.Message);

            // license.xml must exist in the install folder after the refusal and hold no lkey
            // element, so the refused key never reached disk.
            Assert.DoesNotContain("<lkey>", File.ReadAllText(Path.Combine(InstallDir, "license.xml")));
            Assert.Null(Value(@"Software\Briririo\LicenseKey\Server", "key"));
            // With no expiry stored, the reader returns a date in year 1001.
            Assert.Equal(1001, new License().GetLicenseExpiry().Year);
        }

        [Fact]
        public void LicenseExpiry_IsReadUnderTheNameItIsSavedUnder()
        {
            // The expiry is written in month/day/year form under the Client key, with the name in
            // lower case, and reads back as 15 January 2001.
            RegistryBackend.SetValue(@"Software\Briririo\LicenseKey\Client", "expiry", "1/15/2001");
            Assert.Equal(new DateTime(2001, 1, 15), new License().GetLicenseExpiry());
        }
    }
}
