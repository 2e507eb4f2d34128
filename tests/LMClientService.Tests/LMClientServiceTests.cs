/*
 * Drives the licence client's validators and its service start against refusals only, then reads
 * back what they leave behind: the GraceStartTime-<role> entry in the exe's appSettings, saved as
 * DateTime ticks, and the named global event for each role. The constructor and Dispose clear the
 * grace entries for all three roles, so each test starts and ends with none. RefusedCore builds a
 * core validator and puts a fresh core LicenseSignal into the shared MutexCache, raised either
 * valid or invalid. The grace tests then call SetAndCheckImplicitGrace with INVALID and check both
 * the event state and the saved start time.
 */
using System;
using System.Configuration;
using System.ServiceProcess;
using System.Threading;
using LMClientService.LicenseValidators;
using Microsoft.Win32;
using Xunit;

namespace LMClientService.Tests
{
    /// <summary>
    /// The licence client's jobs under Mono. No licence server accepts here: every check below is a refusal
    /// (nothing on 127.0.0.1:443, or a licence server with no licence registered).
    /// </summary>
    public class LMClientServiceTests : IDisposable
    {
        public LMClientServiceTests()
        {
            foreach (string role in new[] { "core", "edge", "csg" })
                SetGrace(role, null);
        }

        public void Dispose()
        {
            foreach (string role in new[] { "core", "edge", "csg" })
                SetGrace(role, null);
        }

        private static void SetRegistry(string subKey, string name, string value)
        {
            // Opens HKLM in its 64-bit view, so the value is written there whatever the bitness of
            // the test process; CreateSubKey creates the key if it is missing and opens it
            // writable otherwise.
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey key = hklm.CreateSubKey(subKey))
                key.SetValue(name, value);
        }

        /// <summary>
        /// Opens the configuration anew on each call instead of keeping one, so it reflects what
        /// was last saved; returns null when the role has no entry, which the tests read as no
        /// grace started.
        /// </summary>
        private static string Grace(string role) =>
            ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["GraceStartTime-" + role]?.Value;

        private static void SetGrace(string role, string value)
        {
            // Mono's Save(Modified) after removing an absent key drops the whole appSettings section.
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Nothing to remove and nothing to add: return without saving, which is the path the
            // constructor and Dispose take for a role with no entry.
            if (config.AppSettings.Settings["GraceStartTime-" + role] == null && value == null)
                return;
            // Removing first means the Add below never meets an existing entry for the same key.
            config.AppSettings.Settings.Remove("GraceStartTime-" + role);
            if (value != null)
                config.AppSettings.Settings.Add("GraceStartTime-" + role, value);
            config.Save(ConfigurationSaveMode.Modified);
        }

        /// <summary>
        /// WaitOne(0) tests the event without blocking and is true only while it is set;
        /// OpenExisting throws WaitHandleCannotBeOpenedException when no event has that name.
        /// </summary>
        private static bool Signalled(string role) => EventWaitHandle.OpenExisting("Global\\GFCLicense-" + role).WaitOne(0);

        private static CoreLicenseValidator RefusedCore(bool valid)
        {
            // The scheduler timer is created with an infinite due time and period, so it does not
            // fire unless something changes it.
            var validator = new CoreLicenseValidator { LicenseScheduler = new Timer(_ => { }, null, Timeout.Infinite, Timeout.Infinite) };
            // Replaces any core signal an earlier test left in the static map, then sets the state
            // the test starts from.
            MutexCache.Map[CONFIGURED_ROLES.CORE] = new LicenseSignal(CONFIGURED_ROLES.CORE);
            if (valid) MutexCache.Map[CONFIGURED_ROLES.CORE].RaiseLicenseValid();
            else MutexCache.Map[CONFIGURED_ROLES.CORE].RaiseLicenseInvalid();
            return validator;
        }

        [Fact]
        public void ServiceStart_ChecksEachConfiguredRole_AndStartsGraceWhenRefused()
        {
            // Two roles separated by a pipe; csg is left out so the test can check that it is
            // never validated.
            SetRegistry(@"Software\Briririo\LicenseClient", "IntendedRole", "core|edge");
            SetRegistry(@"Software\Briririo\LicenseClient", "LicenseServer", "127.0.0.1");
            SetRegistry(@"Software\Briririo\LicenseClient", "CustomerID", "testcustomer");
            SetRegistry(@"Software\Briririo\LicenseKey", "siteGUID", Guid.NewGuid().ToString());
            ServiceBase service = new global::LMClientService.LMClientService();
            Assert.Equal("LMCService", service.ServiceName);

            // OnStart is protected, so reflection calls it with no start arguments; invoking the
            // base method's MethodInfo still dispatches to the service's override.
            typeof(ServiceBase).GetMethod("OnStart", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(service, new object[] { new string[0] });
            try
            {
                // Polls every 100 ms for up to 900 tries, about 90 s, until both configured roles
                // have a grace start; the asserts below then name whichever one is still missing.
                for (int i = 0; i < 900 && (Grace("core") == null || Grace("edge") == null); i++)
                    Thread.Sleep(100);

                // The saved value must parse as a long, the form of DateTime ticks.
                Assert.True(long.TryParse(Grace("core"), out _));
                Assert.True(long.TryParse(Grace("edge"), out _));
                Assert.Null(Grace("csg"));
                Assert.False(MutexCache.Map.ContainsKey(CONFIGURED_ROLES.CSG));
            }
            finally
            {
                // Stops the service even when an assert fails, so the started service does not
                // outlive the test; the sleep gives it time to wind down.
                typeof(ServiceBase).GetMethod("OnStop", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(service, null);
                Thread.Sleep(500);
            }
        }

        [Fact]
        public void IsRoleConfigured_SymmetricMeansCoreAndEdgeButNotCsg()
        {
            // Symmetric is a role value of its own that covers core and edge only.
            SetRegistry(@"Software\Briririo\LicenseClient", "IntendedRole", "Symmetric");
            Assert.True(new CoreLicenseValidator().IsRoleConfigured());
            Assert.True(new EdgeLicenseValidator().IsRoleConfigured());
            Assert.False(new CSGLicenseValidator().IsRoleConfigured());

            // CSG in upper case still configures csg, while core is no longer listed.
            SetRegistry(@"Software\Briririo\LicenseClient", "IntendedRole", "edge|CSG");
            Assert.False(new CoreLicenseValidator().IsRoleConfigured());
            Assert.True(new CSGLicenseValidator().IsRoleConfigured());
        }

        [Fact]
        public void Refusal_FirstFailureStartsGrace_NextFailureWithinGraceKeepsRoleValid()
        {
            CoreLicenseValidator validator = RefusedCore(valid: false);

            // First refusal with no saved start: the start is saved as the current time, and the
            // event is still not set afterwards.
            new GraceModeValidationExecutor(validator, LICENSE_STATUS.INVALID).SetAndCheckImplicitGrace();
            string started = Grace("core");
            Assert.True(long.TryParse(started, out long ticks));
            // Less than a minute old shows the start was taken now rather than read from an
            // earlier run.
            Assert.True((DateTime.Now - new DateTime(ticks)).TotalMinutes < 1);
            Assert.False(Signalled("core"));

            // The saved start time is read back in the same process: no restart of the grace period.
            new GraceModeValidationExecutor(validator, LICENSE_STATUS.INVALID).SetAndCheckImplicitGrace();
            Assert.Equal(started, Grace("core"));
            Assert.True(Signalled("core"));
        }

        [Fact]
        public void Refusal_AfterGraceDurationMarksRoleInvalid()
        {
            CoreLicenseValidator validator = RefusedCore(valid: true);
            // Ticks from 61 minutes ago: 61 > 60, so this refusal falls after the grace period has
            // ended.
            string started = DateTime.Now.AddMinutes(-61).Ticks.ToString(); // ImplicitGraceDuration is 60 in App.config
            SetGrace("core", started);

            new GraceModeValidationExecutor(validator, LICENSE_STATUS.INVALID).SetAndCheckImplicitGrace();

            Assert.False(Signalled("core"));
            // The expired start stays as it was saved; only the signal changes.
            Assert.Equal(started, Grace("core"));
        }

        [Fact]
        public void Refusal_UnparseableGraceStartMarksRoleInvalidAndDropsIt()
        {
            CoreLicenseValidator validator = RefusedCore(valid: true);
            // A value that does not parse as ticks.
            SetGrace("core", "yesterday");

            new GraceModeValidationExecutor(validator, LICENSE_STATUS.INVALID).SetAndCheckImplicitGrace();

            Assert.False(Signalled("core"));
            // The unparseable entry is removed, not replaced by a new start.
            Assert.Null(Grace("core"));
        }
    }
}
