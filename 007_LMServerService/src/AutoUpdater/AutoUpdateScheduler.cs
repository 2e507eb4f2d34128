/*
 * Schedules a periodic self-update of the running service from a NuGet feed. AutoUpdateScheduler
 * owns a timer whose callback calls NugetAutoUpdate.CheckForUpdateAndApply. That method compares
 * the package version with this assembly's version, renames each existing file to a ".old" copy,
 * writes the packaged file in its place, and restarts the service. If any write fails, the ".old"
 * copies are moved back and the service is restarted.
 */
using System;
using System.Configuration;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using NuGet;
using System.Diagnostics;
using EventLoggerLib;
using System.Collections.Generic;
using CommonModules;
using LMServerService.Logger;

namespace LMServerService.AutoUpdater
{
    class AutoUpdateScheduler
    {
        /// <summary>
        /// Makes repeated Start or Stop calls no-ops, so a second timer is never created while one
        /// is running.
        /// </summary>
        private bool _isAutoUpdateStarted = false;

        System.Threading.Timer _stateTimer;

        private readonly NugetAutoUpdate _updator = new NugetAutoUpdate();

        public void Start()
        {
            if (_isAutoUpdateStarted == true)
            {
                return;
            }

            Int32 autoUpdateFreqInMillisec;
            try
            {
                // A missing key converts to 0 and a non-numeric one throws; both fall through to
                // the 12-hour default below.
                autoUpdateFreqInMillisec = Convert.ToInt32(ConfigurationManager.AppSettings["AutoUpdateFreqInMin"]);
                if (autoUpdateFreqInMillisec <= 0)
                {
                    throw new ConfigurationErrorsException("AutoUpdateFreqInMin is missing or invalid.");
                }
                // Converts minutes to milliseconds, for example 30 becomes 30 * 60 * 1000 =
                // 1,800,000.
                autoUpdateFreqInMillisec = autoUpdateFreqInMillisec * 60 * 1000;
            }
            catch
            {
                autoUpdateFreqInMillisec = 12 * 60 * 60 * 1000;  //Default value 12hrs
            }

            TimerCallback autoupdateHandler = new TimerCallback(OnTimedEvent);

            // The first check runs 60 seconds after Start, then once per configured period on a
            // thread-pool thread.
            _stateTimer = new System.Threading.Timer(autoupdateHandler, null, (60 * 1000), autoUpdateFreqInMillisec);
            _isAutoUpdateStarted = true;
        }

        public void Stop()
        {
            if (_isAutoUpdateStarted == false)
            {
                return;
            }

            // Disposing stops further callbacks, but a check that is already running is not
            // interrupted.
            _stateTimer.Dispose();
            _isAutoUpdateStarted = false;
        }

        private void OnTimedEvent(Object stateInfo)
        {
            _updator.CheckForUpdateAndApply();
        }
    }

    class NugetAutoUpdate
    {
        /// <summary>
        /// Static, so checks from every NugetAutoUpdate instance run one at a time and never rename
        /// the same files concurrently.
        /// </summary>
        static readonly object LockThis = new object();
        /// <summary>
        /// Holds the target paths whose originals were renamed in the current run, which is why it
        /// is cleared at the start of each check.
        /// </summary>
        private List<string> _rollBackList = new List<string>();

        /// <summary>
        /// Any missing setting, failed lookup or version that is not newer ends the check in the
        /// first try block. Because every early exit returns, package and currentVersion are always
        /// assigned when the second block runs.
        /// </summary>
        public void CheckForUpdateAndApply()
        {
            lock (LockThis)
            {
                _rollBackList.Clear();

                IPackage package;
                System.Reflection.Assembly currentVersion;
                try
                {
                    var updateFeedUrl = ConfigurationManager.AppSettings["UpdateRepository"];
                    if (string.IsNullOrEmpty(updateFeedUrl))
                    {
                        Program.EventLogger.WriteToLog("[Auto Update] : Update Feed URL is empty. Update cannot be downloaded.", EventLogEntryType.Error, CategoryType.License, EventIdType.License);
                        return;
                    }

                    var packageName = ConfigurationManager.AppSettings["LMPackageName"];
                    if (string.IsNullOrEmpty(packageName))
                    {
                        Program.EventLogger.WriteToLog("[Auto Update] : Nuget package name is missing. Update cannot be performed.", EventLogEntryType.Error, CategoryType.License, EventIdType.License);
                        return;
                    }

                    var packageRepository = PackageRepositoryFactory.Default.CreateRepository(updateFeedUrl);
                    package = packageRepository.FindPackage(packageName);

                    if (package == null)
                    {
                        Program.EventLogger.WriteToLog("[Auto Update] : No update found in the update repository.", EventLogEntryType.Information, CategoryType.License, EventIdType.License);
                        return;
                    }

                    currentVersion = typeof(StartUp).Assembly;

                    // Only a strictly newer package version continues. An equal or older one is
                    // logged and skipped.
                    if (currentVersion.GetName().Version >= package.Version.Version)
                    {
                        Program.EventLogger.WriteToLog("[Auto Update] : The application is running the latest version.", EventLogEntryType.Information, CategoryType.License, EventIdType.License);
                        //Already running the latest version
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Program.EventLogger.WriteToLog("[Auto Update] : Error occurred during update initialization. No update will be performed.\nDetails:\n" + ex.Message, EventLogEntryType.Error, CategoryType.License, EventIdType.License);
                    return;
                }

                try
                {
                    Program.EventLogger.WriteToLog("[Auto Update] : New update found for LMServer. Current Version[" + currentVersion.GetName().Version + "] Update Version [" + package.Version.Version + "]", EventLogEntryType.Information, CategoryType.License, EventIdType.General);

                    // Package paths are resolved relative to the folder that holds the running
                    // assembly.
                    var exeFolder = Directory.GetParent(currentVersion.Location).FullName + @"\";
                    foreach (var file in package.GetFiles())
                    {
                        var exePath = exeFolder + file.EffectivePath;
                        var exePathOld = exeFolder + file.EffectivePath + ".old";

                        this.Move(exePath, exePathOld);
                        // The path is recorded before the write, so a write that fails partway is
                        // still restored during rollback.
                        _rollBackList.Add(exePath);

                        this.UpdateFile(exePath, file);
                    }

                    // Runs only after every file has been written, so a partial update never
                    // triggers a normal restart.
                    this.SelfRestart();
                }
                catch (Exception ex)
                {
                    Program.EventLogger.WriteToLog("[Auto Update] : Error occurred while applying update.\nDetails:\n" + ex.Message, EventLogEntryType.Error, CategoryType.License, EventIdType.General);
                    this.RollBackAndRestart(currentVersion.GetName().Version);
                }
            }
        }

        /// <summary>
        /// File.Create truncates or creates the target, and the package stream is copied into it in
        /// full.
        /// </summary>
        private void UpdateFile(string exePath, IPackageFile file)
        {
            using (Stream fileStream = file.GetStream())
            using (Stream fileToUpdate = File.Create(exePath))
            {
                fileStream.CopyTo(fileToUpdate);
            }
        }

        /// <summary>
        /// A missing source is ignored. During an update, this lets a file that is new in the
        /// package be written even though nothing was renamed. During rollback, newPath is deleted
        /// first and the move of the missing ".old" then fails quietly, so the newly added file is
        /// removed.
        /// </summary>
        private void Move(string oldPath, string newPath)
        {
            try
            {
                if (File.Exists(newPath))
                {
                    File.Delete(newPath);
                }

                File.Move(oldPath, newPath);
            }
            catch (FileNotFoundException) { }
        }

        private void SelfRestart()
        {
            Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            // Removes quotes and percent signs so the name cannot end the quoted argument or be
            // expanded by cmd as a variable.
            string serviceName = (Program.ServiceName ?? string.Empty).Replace("\"", string.Empty).Replace("%", string.Empty);
            // Because of &&, net start runs only if net stop succeeds. cmd.exe runs as a separate
            // process, so it keeps going after the service stops.
            string arguments = string.Format(@"/C net stop ""{0}"" && net start ""{1}"" ", serviceName, serviceName);

            startInfo.CreateNoWindow = true;
            startInfo.FileName = "cmd.exe";
            startInfo.Arguments = arguments;
            startInfo.LoadUserProfile = false;
            startInfo.UseShellExecute = false;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo = startInfo;
            process.Start();
        }

        /// <summary>
        /// If one restore throws, the loop stops and no restart happens. The error is logged and
        /// the remaining files keep their updated contents.
        /// </summary>
        private void RollBackAndRestart(Version oldVersion)
        {
            Program.EventLogger.WriteToLog("[Auto Update] : Rollback initiated for LMS version [" + oldVersion + "]", EventLogEntryType.Information, CategoryType.License, EventIdType.General);

            try
            {
                foreach (var fileName in _rollBackList)
                {
                    this.Move(fileName + ".old", fileName);
                }

                this.SelfRestart();
            }
            catch (Exception ex)
            {
                Program.EventLogger.WriteToLog("[Auto Update] : Error when rolling back to old version. Manual installation required.\nError Details:\n" + ex.Message, EventLogEntryType.Error, CategoryType.License, EventIdType.General);
            }
        }
    }
}
