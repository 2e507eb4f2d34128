/*
 * Builds one in-process licence server environment for tests. The constructor makes a temporary
 * root with install, logs and config folders, points registry values at them, clears earlier
 * licence-client registration, and then starts the service class through its protected OnStart.
 * xUnit creates one instance per "lms" collection and calls Dispose after the last test in it,
 * which stops the service and deletes the root. Static helpers run CommandHost with captured
 * streams, write LicenseClient registry values and deregister through the running server.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using Microsoft.Win32;
using PSRunner;
using Xunit;

namespace PSModules.Tests
{
    /// <summary>What one run of the runner printed.</summary>
    public class RunResult
    {
        public int Exit;
        public string Out;
        public string Err;
    }

    /// <summary>
    /// Install folders in the registry, and the licence server (007) started in this process as its service host
    /// starts it (https://+:443/lms/), so the cmdlets reach it at 127.0.0.1 as they do on an appliance.
    /// </summary>
    public class LmsFixture : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format gives every fixture its own folder, so separate runs do not share
        /// files.
        /// </summary>
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "psmodules-tests-" + Guid.NewGuid().ToString("N"));
        public string ConfigDir => Path.Combine(Root, "config");
        private readonly ServiceBase _service;
        /// <summary>
        /// throwOnError is true, so a missing type fails fixture construction instead of yielding
        /// null.
        /// </summary>
        private readonly Type _serviceType = Assembly.Load("LMServerService").GetType("LMServerService.LicenseMgrService", true);

        static LmsFixture()
        {
            // The static constructor runs before any instance code, so every registry write below
            // lands in a fresh temporary store unless the caller already chose one.
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName);
        }

        public LmsFixture()
        {
            string install = Path.Combine(Root, "install");
            Directory.CreateDirectory(Path.Combine(install, "policies", "server"));
            Directory.CreateDirectory(Path.Combine(Root, "logs"));
            Directory.CreateDirectory(Path.Combine(ConfigDir, "FASTShare$", "Scheduler"));
            // File.Copy throws if DataPolicy.xml is not in the test output folder or the target
            // already exists.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataPolicy.xml"), Path.Combine(install, "policies", "server", "DataPolicy.xml"));
            string inventory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OfflineInventory");
            // Deleting OfflineInventory means the service starts without one.
            if (Directory.Exists(inventory)) Directory.Delete(inventory, true);

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Briririo"))
            {
                key.SetValue("InstallationDir", install);
                key.SetValue("DebugLogDir", Path.Combine(Root, "logs"));
                key.SetValue("ConfigDir", ConfigDir);
                key.SetValue("Version_MAJ", "4"); key.SetValue("Version_MIN", "2"); key.SetValue("Version_PATCH", "1"); key.SetValue("Version_BUILD", "7");
                // With throwOnMissing false, this and the subtree delete below also succeed when
                // the values are absent, so the service starts unregistered.
                key.DeleteValue("LicenseManagerGUID", false);
            }
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Briririo\LicenseClient", false);

            // nonPublic true lets a non-public parameterless constructor be used.
            _service = (ServiceBase)Activator.CreateInstance(_serviceType, true);
            // The empty string array is wrapped in object[] so it is passed as OnStart's single
            // args parameter.
            Invoke("OnStart", new object[] { new string[0] });
        }

        private void Invoke(string method, object[] args)
        {
            // GetMethod returns null for an unknown name, which gives a NullReferenceException;
            // exceptions thrown inside arrive wrapped in TargetInvocationException.
            _serviceType.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_service, args);
        }

        /// <summary>Runs PSRunner's CommandHost in this process, as mono PSRunner.exe args... would, with the given standard input.</summary>
        public static RunResult RunWithInput(string input, params string[] args)
        {
            var output = new StringWriter();
            var error = new StringWriter();
            int exit = new CommandHost(output, error, new StringReader(input)).Run(args);
            return new RunResult { Exit = exit, Out = output.ToString(), Err = error.ToString() };
        }

        public static RunResult Run(params string[] args) => RunWithInput(string.Empty, args);

        public static void SetLicenseClient(string name, string value)
        {
            // CreateSubKey opens or creates the key, so this works after the constructor removed
            // the subtree.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Briririo\LicenseClient")) key.SetValue(name, value);
        }

        /// <summary>Leaves the LMS registration made by a test (the server's own deregister route).</summary>
        public static void Deregister(string customerId)
        {
            string body = "{\"customerId\":\"" + customerId + "\",\"lmsIP\":\"" + LMServerService.Helpers.Utilities.GetIpv4Address(Dns.GetHostName()) + "\"}";
            using (var client = new HttpClient())
            {
                // Result blocks until the reply; any status other than 200 fails the calling test.
                var response = client.PostAsync("https://127.0.0.1/lms/api/v1/config/galdalor/deregister", new StringContent(body, Encoding.UTF8, "application/json")).Result;
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            }
        }

        public void Dispose()
        {
            Invoke("OnStop", new object[0]);
            // Cleanup errors are swallowed so a leftover locked file cannot fail teardown.
            try { Directory.Delete(Root, true); } catch { }
        }
    }

    /// <summary>
    /// Test classes marked with Collection("lms") share this single fixture and do not run in
    /// parallel with each other.
    /// </summary>
    [CollectionDefinition("lms")]
    public class LmsCollection : ICollectionFixture<LmsFixture> { }
}
