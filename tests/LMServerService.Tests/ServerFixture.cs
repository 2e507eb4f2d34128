/*
 * Starts one instance of the server service for the whole server test collection and tears it down
 * afterwards. The constructor builds a temporary install tree with a copy of DataPolicy.xml and
 * points the app config's UpdateRepository at a local feed holding one package. It also puts a
 * shell script named cmd.exe first on PATH to record restart commands, and saves and overrides
 * three HKLM values before calling OnStart through TestableService. Send and Text wrap HttpClient
 * calls to the API base URL, Register and Unregister go through the config routes, and WaitFor
 * polls a condition. Dispose undoes the PATH, registry and file changes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using LMServerService.Helpers;
using Microsoft.Win32;
using Newtonsoft.Json;
using Xunit;

namespace LMServerService.Tests
{
    /// <summary>The service as started by the service host, with its own install and log folders.</summary>
    internal class TestableService : LicenseMgrService
    {
        /// <summary>
        /// Exposes the protected service callbacks, so tests can drive start, custom commands and
        /// stop the way the host would.
        /// </summary>
        public void Start() => OnStart(new string[0]);
        public void Command(int command) => OnCustomCommand(command);
        public void StopService() => OnStop();
    }

    public class ServerFixture : IDisposable
    {
        public const string BaseUrl = "https://127.0.0.1/lms/api/v1/";
        /// <summary>
        /// The values saved at setup and restored in Dispose; _savedValues holds each one at the
        /// same index.
        /// </summary>
        private static readonly string[] RegistryValues = { "InstallationDir", "DebugLogDir", "LicenseManagerGUID" };
        private readonly object[] _savedValues = new object[RegistryValues.Length];

        internal TestableService Service { get; }
        public HttpClient Client { get; } = new HttpClient();
        /// <summary>
        /// A fresh folder for each run under the temp path, so runs do not share files.
        /// </summary>
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "lms-tests-" + Guid.NewGuid().ToString("N"));
        public string InstallDir => Path.Combine(Root, "install");
        public string LogDir => Path.Combine(Root, "logs");
        public string PolicyFile => Path.Combine(InstallDir, "policies", "server", "DataPolicy.xml");
        public string InventoryDir => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OfflineInventory");
        public string FeedDir => Path.Combine(Root, "feed");
        /// <summary>
        /// The probe lives beside the test binaries rather than under Root, so Dispose deletes it
        /// and its .old copy one by one.
        /// </summary>
        public string UpdateProbe => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lms-update-probe.txt");
        public string RestartArgs => Path.Combine(Root, "fakebin", "args.txt");
        private readonly string _path = Environment.GetEnvironmentVariable("PATH");

        public ServerFixture()
        {
            Directory.CreateDirectory(Path.Combine(InstallDir, "policies", "server"));
            Directory.CreateDirectory(LogDir);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataPolicy.xml"), PolicyFile);
            // Removes inventory left by an earlier run, so tests see only what this run writes.
            if (Directory.Exists(InventoryDir)) Directory.Delete(InventoryDir, true);

            // The update feed of this run, set before the settings are first read.
            Directory.CreateDirectory(FeedDir);
            string configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            var config = XDocument.Load(configFile);
            // Rewrites the value of the add element keyed UpdateRepository; Single throws if that
            // key is missing or repeated.
            config.Descendants("add").Single(a => (string)a.Attribute("key") == "UpdateRepository").SetAttributeValue("value", FeedDir);
            config.Save(configFile);

            // The update the auto-updater's first run finds: a newer package replacing a file beside
            // the exe, and the Windows restart command played by a script that records its arguments.
            File.WriteAllText(UpdateProbe, "installed");
            string source = Path.Combine(Root, "lms-update-probe.txt");
            File.WriteAllText(source, "updated");
            var builder = new NuGet.PackageBuilder { Id = "LMServerService", Version = new NuGet.SemanticVersion("99.0.0"), Description = "update" };
            builder.Authors.Add("test");
            // The package file goes under lib/net48 with the same name as the probe beside the
            // exe.
            builder.Files.Add(new NuGet.PhysicalPackageFile { SourcePath = source, TargetPath = Path.Combine("lib", "net48", "lms-update-probe.txt") });
            using (var stream = File.Create(Path.Combine(FeedDir, "LMServerService.99.0.0.nupkg"))) builder.Save(stream);
            string bin = Path.GetDirectoryName(RestartArgs);
            Directory.CreateDirectory(bin);
            // The script overwrites args.txt with the arguments of each call, so the file holds
            // the last command run.
            File.WriteAllText(Path.Combine(bin, "cmd.exe"), "#!/bin/sh\necho \"$@\" > \"" + RestartArgs + "\"\n");
            Process.Start("chmod", "+x " + Path.Combine(bin, "cmd.exe")).WaitForExit();
            // A colon-separated PATH with the fake bin first, so its cmd.exe is found before any
            // other.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + _path);

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Briririo"))
            {
                // Saves the current values, null where a value is absent, before overwriting them.
                for (int i = 0; i < RegistryValues.Length; i++) _savedValues[i] = key.GetValue(RegistryValues[i]);
                key.SetValue("InstallationDir", InstallDir);
                key.SetValue("DebugLogDir", LogDir);
                // false: no exception if the value is absent.
                key.DeleteValue("LicenseManagerGUID", false);
            }

            Service = new TestableService();
            Service.Start();
        }

        public HttpResponseMessage Send(HttpMethod method, string route, object body = null)
        {
            var request = new HttpRequestMessage(method, BaseUrl + route);
            // Serialises the anonymous body with Json.NET as UTF-8 JSON; no content is sent when
            // body is null.
            if (body != null) request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            // .Result blocks for the response; a non-success status is returned, not thrown.
            return Client.SendAsync(request).Result;
        }

        public string Text(HttpMethod method, string route, object body = null) => Send(method, route, body).Content.ReadAsStringAsync().Result;

        /// <summary>Registers this server for a customer through the API, leaving any other registration first.</summary>
        public void Register(string customerId, string mode)
        {
            Unregister();
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Post, "config/galdalor/register", new { mode, customerId, customerName = customerId }).StatusCode);
        }

        public void Unregister()
        {
            // Looks up this server's record by LicenseManagerGUID; no record means there is
            // nothing to deregister.
            var lms = new LMSCacher.CacheProvider("lmsMaster").GetSingle<Models.LMSMasterEntity>(typeof(Models.LMSMasterEntity).Name, LicenseMgrService.LicenseManagerGUID);
            if (lms != null)
            {
                // Deregisters with the stored customer id and this host's IPv4 address; the
                // response is not checked.
                Send(HttpMethod.Post, "config/galdalor/deregister", new { customerId = lms.CustomerID, lmsIP = Utilities.GetIpv4Address(Dns.GetHostName()) });
            }
        }

        public static void WaitFor(Func<bool> condition, int seconds = 10)
        {
            // Checks every 100 ms for the given number of seconds (the default 10 gives up to 100
            // tries), then asserts once more so a timeout fails the test.
            for (int i = 0; i < seconds * 10 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition());
        }

        public void Dispose()
        {
            // Unregisters before stopping, while the API can still answer.
            Unregister();
            Service.StopService();
            Environment.SetEnvironmentVariable("PATH", _path);
            File.Delete(UpdateProbe);
            File.Delete(UpdateProbe + ".old");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Briririo"))
            {
                for (int i = 0; i < RegistryValues.Length; i++)
                {
                    // Restores each saved value, or deletes it if it was absent before.
                    if (_savedValues[i] != null) key.SetValue(RegistryValues[i], _savedValues[i]);
                    else key.DeleteValue(RegistryValues[i], false);
                }
            }
            // Errors are ignored, so a file left locked does not fail the collection.
            try { Directory.Delete(Root, true); } catch { }
        }
    }

    /// <summary>
    /// Binds the fixture to the name the [Collection("server")] classes use, so they share one
    /// instance.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }
}
