/*
 * Lays out one edge's install-time state for the service tests: a unique temp root holding the
 * install folder and the cache mount, which has server srv1 and a share with a sub folder, plus
 * HKLM values pointing at them. Building an Edge first wipes the product's registry trees, so each
 * test starts from only the values set here. Static helpers read and write single registry values
 * in the 64-bit view, build job XML for prepopjobs.xml, and poll the service's file-process log.
 * Tests run one at a time because they share one registry and one log folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxdaDor.Tests
{
    /// <summary>
    /// The install-time state of one edge in a fresh temp folder and registry: install folder with
    /// policies\client, the cache mount with server "srv1", and the Sysid values.
    /// </summary>
    public class Edge
    {
        // Win32 "\\?\" paths reach Mono (MONO_IOMAP=all) as "/?/..."; setup.sh links "/?" to "/".
        // The registry keys below are deleted: when MONO_REGISTRY_PATH is unset, a temp store is used.
        static Edge()
        {
            // The static constructor runs before the first use of Edge, so the store path is set
            // before any RegistryKey is opened.
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
            {
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ixdador-registry-" + Guid.NewGuid().ToString("N"))).FullName);
            }
        }

        /// <summary>
        /// One log folder per test process, shared by every Edge in it, whereas Root is unique for
        /// each instance.
        /// </summary>
        public static readonly string LogDir = Path.Combine(Path.GetTempPath(), "ixdador-tests-" + Process.GetCurrentProcess().Id);
        public readonly string Root = Path.Combine(Path.GetTempPath(), "ixdador-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// TafsMtPt: with its colon is a folder name here. The share sits at srv1\share\docs
        /// beneath it, matching the UNCPath that Job writes.
        /// </summary>
        public string Share => Path.Combine(Root, "TafsMtPt:", "srv1", "share", "docs");

        /// <summary>
        /// isClient defaults to yes. Leaving isMaster null leaves IsMaster and MasterIP unset; any
        /// other value also sets MasterIP to the loopback address.
        /// </summary>
        public Edge(string isClient = "yes", string isMaster = null)
        {
            Directory.CreateDirectory(Path.Combine(Root, "install", "policies", "client"));
            Directory.CreateDirectory(Path.Combine(Share, "sub"));
            Directory.CreateDirectory(LogDir);
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                // Passing false lets this run against an empty registry.
                hklm.DeleteSubKeyTree("Briririo", false);
                hklm.DeleteSubKeyTree(@"Software\Briririo", false);
                using (RegistryKey key = hklm.CreateSubKey(@"Software\Briririo"))
                {
                    key.SetValue("InstallationDir", Path.Combine(Root, "install"));
                    key.SetValue("DebugLogDir", LogDir);
                }
                using (RegistryKey key = hklm.CreateSubKey(@"Briririo\Tum\Client\Sysid"))
                {
                    key.SetValue("Isclient", isClient);
                    if (isMaster != null)
                    {
                        key.SetValue("IsMaster", isMaster);
                        key.SetValue("MasterIP", "127.0.0.1");
                    }
                }
                // CacheMountPoint names the mount folder under Root. The srv1 key under Serverdb
                // registers the one server that the share path uses.
                hklm.CreateSubKey(@"Briririo\Tafs").SetValue("CacheMountPoint", Path.Combine(Root, "TafsMtPt:"));
                hklm.CreateSubKey(@"Briririo\tum\Client\Serverdb\srv1").Close();
            }
        }

        public static string Registry(string key, string name)
        {
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                object value = hklm.OpenSubKey(key)?.GetValue(name);
                // A multi-string value is flattened into one comma-joined string. Any other
                // non-string value gives null, and so does a missing key or name.
                return value is string[] list ? string.Join(",", list) : value as string;
            }
        }

        public static void SetRegistry(string key, string name, string value)
        {
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey sub = hklm.CreateSubKey(key))
            {
                sub.SetValue(name, value);
            }
        }

        public void WriteJobs(params string[] jobs)
        {
            // lastUpdated is the current UTC time in sortable form. The jobs are concatenated
            // inside one Jobs element, and the file replaces any earlier one.
            File.WriteAllText(Path.Combine(Root, "install", "policies", "client", "prepopjobs.xml"),
                "<PrePopJobs version=\"1.0\" lastUpdated=\"" + DateTime.UtcNow.ToString("s") + "\"><Jobs>" + string.Concat(jobs) + "</Jobs></PrePopJobs>");
        }

        /// <summary>
        /// start and its stop time, always 30 days later, are written as MMddyyyyHHmmss. The path
        /// filter is always share\docs, recursive and not metadata-only. The Extensions element is
        /// written only when extensions are given.
        /// </summary>
        public static string Job(string id, string cacheName, string type, string value, string executeAt, DateTime start,
            string extensionFlag = "0", string extensions = null)
        {
            return "<Job id=\"" + id + "\"><JobID>" + id + "</JobID><CacheNames><CacheName>" + cacheName + "</CacheName></CacheNames>"
                + "<PathFilters><UNCPath>share\\docs</UNCPath><Recursive>1</Recursive><MetadataOnly>0</MetadataOnly><ExtensionFlag>" + extensionFlag + "</ExtensionFlag>"
                + (extensions == null ? "" : "<Extensions>" + extensions + "</Extensions>") + "<LastModifiedTime>0</LastModifiedTime></PathFilters>"
                + "<Frequency><Type>" + type + "</Type><Value>" + value + "</Value><ExecuteAt>" + executeAt + "</ExecuteAt></Frequency>"
                + "<StartTime>" + start.ToString("MMddyyyyHHmmss") + "</StartTime><StopTime>" + start.AddDays(30).ToString("MMddyyyyHHmmss") + "</StopTime></Job>";
        }

        /// <summary>Waits until the service's file-process log holds the text.</summary>
        public static bool FileLogContains(string text, int seconds)
        {
            // Polls four times a second, so seconds*4 passes of 250 ms cover about the timeout; 40
            // seconds is 160 passes.
            for (int i = 0; i < seconds * 4; i++)
            {
                foreach (string file in Directory.GetFiles(LogDir, "IxdaDorFileProcess*.log"))
                {
                    // ReadWrite and Delete sharing let the read succeed while the service still
                    // holds the log open for writing.
                    using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                    {
                        if (reader.ReadToEnd().Contains(text))
                        {
                            return true;
                        }
                    }
                }
                Thread.Sleep(250);
            }
            return false;
        }
    }
}
