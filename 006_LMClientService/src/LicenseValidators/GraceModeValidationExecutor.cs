/*
 * Shared grace-mode logic for the role validators. It turns the outcome of one license check into
 * valid or invalid events on the role's MutexCache entry and into a new schedule for the
 * validator's timer. After a successful check, NotifyPreExpiryOrExplicitGraceMode reads warning
 * fields from the server's JSON body, then ResetGracePeriod signals the license state and clears
 * any stored grace start. After a failed check, SetAndCheckImplicitGrace either records the grace
 * start in the executable's appSettings under a per-role key, or compares the elapsed time with
 * ImplicitGraceDuration to keep or revoke the license. That configuration key is the only state
 * that lasts between checks.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using EventLoggerLib;
using LMClientService.Helpers;
using LMClientService.Models;
using Newtonsoft.Json;

namespace LMClientService.LicenseValidators
{
    /// <summary>
    /// Helper class that executes common grace mode validators.
    /// </summary>
    class GraceModeValidationExecutor
    {
        #region Private Variables

        /// <summary>
        /// The validator class
        /// </summary>
        private IRoleLicenseValidator _validator;

        /// <summary>
        /// License status
        /// </summary>
        private LICENSE_STATUS _status;

        /// <summary>
        /// ServiceID of this validator.
        /// </summary>
        private string _serviceID = string.Empty;

        /// <summary>
        /// Grace Key that holds grace time stamp for this validator.
        /// </summary>
        private string _graceTimeKey = "GraceStartTime-{0}";
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes the grace mode validation executor.
        /// </summary>
        /// <param name="validator">The validator class.</param>
        /// <param name="status">The license status.</param>
        public GraceModeValidationExecutor(IRoleLicenseValidator validator, LICENSE_STATUS status)
        {
            _validator = validator;
            _status = status;
            // Makes the per-role key: for the CORE role, "GraceStartTime-{0}" becomes
            // "GraceStartTime-core", so each role keeps its own grace start in the same
            // configuration file.
            _graceTimeKey = string.Format(_graceTimeKey, _validator.Role.ToString().ToLower());
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Notifies the watcher of license pre-expiry or explicit grace period LMS warning.
        /// </summary>
        /// <param name="response">The HTTP response received from the server.</param>
        public bool NotifyPreExpiryOrExplicitGraceMode(HttpWebResponse response)
        {
            // Despite the name, this becomes true when the server body carries a recognised
            // warning, which is either pre-expiry or explicit grace.
            bool isInvalid = false;
            try
            {
                LicenseNotificationParam obj = new LicenseNotificationParam();

                // Fetch the Message from the Web Response.
                using (var sr = new StreamReader(response.GetResponseStream()))
                {
                    // Expects a JSON object with ErrorString, ElapsedDuration and TotalDuration. A
                    // body that cannot be parsed, or a missing ErrorString, throws, and the empty
                    // catch below swallows it.
                    obj = JsonConvert.DeserializeObject<LicenseNotificationParam>(sr.ReadToEnd());
                }

                //Trigger warning bassed on the value received.
                switch (obj.ErrorString.ToUpper())
                {
                    // Pre-expiry: TotalDuration is logged as the number of days left, and the
                    // status moves to VALID_PRE_EXPIRY so ToggleLicenseIndicator still logs it as
                    // Valid.
                    case "WARN_PRE_LICENSE_EXPIRY":
                        Program.EventLogger.WriteToLog(
                            "[" + _validator.Role.ToString() +" License Validation] License pre-expiry warning. [" +
                            obj.TotalDuration + "] day(s) to expiry.",
                            EventLogEntryType.Warning, CategoryType.None, EventIdType.None);
                        Program.log.Warning("[License Validation] License pre-expiry warning. [{0}] days(s) to expiry.",
                                            obj.TotalDuration);
                        _status = LICENSE_STATUS.VALID_PRE_EXPIRY;
                        isInvalid = true;
                        break;

                    case "WARN_LICENSE_EXPLICIT_GRACE":
                        Program.EventLogger.WriteToLog("[" + _validator.Role.ToString() +" License Validation] The license has expired.",
                                                       EventLogEntryType.Warning, CategoryType.None, EventIdType.None);
                        Program.log.Warning("[License Validation] The license has expired.");
                        // With VALID_EXPLICIT_GRACE, ToggleLicenseIndicator raises the valid event
                        // but writes no "Valid" log line.
                        _status = LICENSE_STATUS.VALID_EXPLICIT_GRACE;
                        isInvalid = true;
                        break;

                    default:
                        break;
                }
            }
            catch { }
            // Runs whether or not parsing succeeded. A successful server check always signals
            // valid and ends any implicit grace window stored earlier.
            ResetGracePeriod(false);
            return isInvalid;
        }

        /// <summary>
        /// Toggles the status indicator depending on the license status.
        /// </summary>
        private void ToggleLicenseIndicator(bool isShutDown)
        {
            // True means the license is revoked. False means it stays usable, including while an
            // implicit grace window is still running.
            if (isShutDown)
            {
                Program.EventLogger.WriteToLog(
                    string.Format("[{0} License Validation] License status: Expired.", _validator.Role.ToString()),
                                              EventLogEntryType.Information, CategoryType.None, EventIdType.None);
                Program.log.Information("[License Validation] License status: Expired.");
                // Signals the invalid state through this role's entry in the shared MutexCache
                // map.
                MutexCache.Map[_validator.Role].RaiseLicenseInvalid();
            }
            else
            {
                // The "Valid" text is logged only for VALID and VALID_PRE_EXPIRY. INVALID inside
                // the grace window and VALID_EXPLICIT_GRACE still raise the valid event below
                // without that line.
                if (_status == LICENSE_STATUS.VALID_PRE_EXPIRY || _status == LICENSE_STATUS.VALID)
                {
                    Program.EventLogger.WriteToLog(
                        string.Format("[ {0} License Validation] License Status: Valid.", _validator.Role.ToString()),
                                                  EventLogEntryType.Information, CategoryType.None, EventIdType.None);
                    Program.log.Information("[License Validation] License Status: Valid.");
                }
                MutexCache.Map[_validator.Role].RaiseLicenseValid();
            }
        }

        /// <summary>
        /// Resets the grace period if running.
        /// </summary>
        private void ResetGracePeriod(bool isShutDown)
        {
            // The indicator is set first, so the license state is signalled even when no grace key
            // exists and the rest is skipped.
            ToggleLicenseIndicator(isShutDown);
            Program.log.Debug("Getting [GraceStartTime] value from the config file.");
            // Reads the file through OpenExeConfiguration rather than
            // ConfigurationManager.AppSettings, so the check sees what was saved earlier even if
            // the cached section is stale.
            if (!string.IsNullOrWhiteSpace(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings[_graceTimeKey]?.Value))
            {
                Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                // Removing the key is what ends grace mode. The next failed check then finds no
                // key and starts a fresh window.
                configuration.AppSettings.Settings.Remove(_graceTimeKey);
                Program.log.Information("Removing the [GraceStartTime] key from the config file.");
                configuration.Save(ConfigurationSaveMode.Modified);
                Program.log.Debug("Changes saved successfully.");
                // Without this refresh, ConfigurationManager.AppSettings would keep serving the
                // cached section, including the removed key.
                ConfigurationManager.RefreshSection("appSettings");
                Program.log.Debug("[appSettings] section refreshed successfully.");

                // Update timer to the expiry frequency (30 mins by default).
                int frequency;
                try
                {
                    Program.log.Debug("Getting [ExpiryTimerInterval] from the config file.");
                    // ExpiryTimerInterval is in minutes. For example, 30 becomes 30 * 60000 =
                    // 1,800,000 ms.
                    frequency = Convert.ToInt32(ConfigurationManager.AppSettings["ExpiryTimerInterval"]);
                    frequency *= 60000;
                }
                catch
                {
                    Program.log.Debug("[ExpiryTimerInterval] not defined in the [appSettings].");
                    // Used when the conversion throws, for example on a non-numeric value: 30 *
                    // 60000 = 1,800,000 ms.
                    frequency = 30 * 60000; // 30 min
                }
                // The due time and the period are both set, so the next check runs after one
                // interval and then repeats at that interval. This undoes the shorter grace-mode
                // interval.
                _validator.LicenseScheduler.Change(frequency, frequency);
                Program.log.Information("[LMCClientScheduler] timer changed and set to {0} milliseconds.", frequency);
            }
        }

        /// <summary>
        /// Sets and checks the grace period with the LMS.
        /// </summary>
        public void SetAndCheckImplicitGrace()
        {
            try
            {
                Program.log.Information("Checking if the LMC is already running in grace mode.");
                // A null or blank value means no grace window is running for this role yet.
                string graceTime = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings[_graceTimeKey]?.Value;
                Program.log.Information("Getting the [GraceStartTime] from the config file.");
                if (string.IsNullOrWhiteSpace(graceTime))
                {
                    Program.log.Information("Grace time is not available in the configuration file.");
                    Program.log.Debug("LMC is not running in grace mode.Setting the grace start time to the config file.");

                    Configuration cgf = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    // Stores the current local time as raw ticks in text form; the else branch
                    // reads it back with long.TryParse and DateTime.FromBinary.
                    string strDateTime = DateTime.Now.Ticks.ToString();
                    // Adds the key to the freshly opened configuration; the surrounding check
                    // makes sure the key does not already hold a value.
                    cgf.AppSettings.Settings.Add(_graceTimeKey, strDateTime);
                    Program.log.Debug("Adding [GraceStartTime] key successfully in the [appSettings] section.");
                    
                    cgf.Save(ConfigurationSaveMode.Modified);
                    Program.log.Debug("Changes saved successfully.");
                    // Refreshing is needed so that ConfigurationManager.AppSettings, read next for
                    // ImplicitGraceInterval, reflects the saved file.
                    ConfigurationManager.RefreshSection("appSettings");
                    Program.log.Debug("[appSetting] section refreshed successfully.");
                    Program.log.Information("Configuration file added with the [GraceStartTime] key with {0} value.", strDateTime);

                    // Change the frequency of the timer to the configured grace interval.
                    string freqCheck = ConfigurationManager.AppSettings["ImplicitGraceInterval"];
                    Program.log.Information("Checking if the grace frequency is available in the configuration file.");
                    // With no interval configured, the timer keeps its current period and the
                    // grace start is still recorded.
                    if (!string.IsNullOrWhiteSpace(freqCheck))
                    {
                        Program.log.Debug("Checking if the interval given is a valid integer value.");
                        // ImplicitGraceInterval is in minutes. For example, 5 gives 5 * 1000 * 60
                        // = 300,000 ms as both due time and period, so the license is rechecked
                        // more often during grace.
                        if (int.TryParse(freqCheck, out int Interval))
                        {
                            Program.EventLogger.WriteToLog("[" + _validator.Role.ToString() +" License Validation] Error obtaining license from LMS. GFC services will be shutdown soon!",
                                                    EventLogEntryType.Warning, CategoryType.None, EventIdType.None);
                            Program.log.Warning("[License Validation] Error obtaining license from LMS. GFC services will be shutdown soon!");
                            _validator.LicenseScheduler.Change(Interval * 1000 * 60, Interval * 1000 * 60);
                            Program.log.Information("Change the interval of the timer to reflect the new time interval.");

                        }
                        else
                        {
                            Program.EventLogger.WriteToLog(string.Format("[{0} License Validation] License validation frequency [{1}] doesnt seems a valid integer value." +
                                                                         " Will continue to execute with current Frequency", _validator.Role.ToString(), freqCheck),
                                                            EventLogEntryType.Warning, CategoryType.None, EventIdType.None);
                            Program.log.Warning("[License Validation] License validation frequency [{0}] doesn't seems a valid integer value.",
                                                freqCheck + "\nWill continue to execute with current Frequency.");
                        }
                    }
                    else
                    {
                        Program.EventLogger.WriteToLog(string.Format("[{0} License Validation] License validation frequency not specified. Will continue to execute with current frequency", _validator.Role.ToString()),
                                                        EventLogEntryType.Warning, CategoryType.None, EventIdType.None);
                        Program.log.Warning("[License Validation] License validation frequency not specified.Will continue to execute with current frequency.");
                    }
                }
                else
                {
                    Program.log.Information("[GraceStartTime] is available in the configuration file.");
                    Program.log.Debug("Converting the datetime to a long value first.");
                    Program.log.Debug("Checking the date time format of the [GraceStartTime]");

                    if (long.TryParse(graceTime, out long lngDateTime))
                    {
                        Program.log.Debug("[GraceStartTime] format is valid.Converting it into a c# object.");
                        // Tick counts written by this class have the two top bits clear, which
                        // FromBinary reads as the Kind field. The value therefore comes back with
                        // the same ticks and an unspecified kind, comparable with DateTime.Now.
                        DateTime dtStartTime = DateTime.FromBinary(lngDateTime);
                        Program.log.Information("Getting [ImplicitGraceDuration] value from the config file.");
                        // ImplicitGraceDuration is in minutes. A blank or non-numeric value falls
                        // back to 1440 minutes, which is 24 hours.
                        string implicitGracePeriod = ConfigurationManager.AppSettings["ImplicitGraceDuration"];

                        double gracePeriod;

                        if (!string.IsNullOrWhiteSpace(implicitGracePeriod))
                        {
                           
                            if (!double.TryParse(implicitGracePeriod, out gracePeriod))
                            {
                                Program.log.Information("[ImplicitGraceDuration] format is incorrect.Setting the grace duration as 24 hrs by default.");
                                gracePeriod = 1440;
                            }
                        }
                        else
                        {
                            Program.log.Information("[ImplicitGraceDuration] value is null.Setting the grace duration as 24hrs by default.");
                            gracePeriod = 1440;
                        }

                        Program.log.Information("Checking the elapsed time between the current time and the start time.");
                        // Local time minus the stored local start. For example, a start 100
                        // minutes ago gives TotalMinutes = 100.
                        TimeSpan dt = DateTime.Now - dtStartTime;
                        Program.log.Debug("Elapsed Time : {0} ", dt);
                        // With a grace period of 1440, an elapsed time of 1500 minutes revokes the
                        // license, while 100 minutes keeps it and leaves 1340 minutes to report.
                        if (dt.TotalMinutes > gracePeriod)
                        {
                            Program.EventLogger.WriteToLog("[" + _validator.Role.ToString() +" License Validation] License expired. GFC services stopped.",
                                                            EventLogEntryType.Error, CategoryType.None, EventIdType.None);
                            Program.log.Error("[License Validation] License expired. GFC services stopped.");
                            // The grace key is not removed here. Each later failure revokes again
                            // until a successful check goes through ResetGracePeriod.
                            ToggleLicenseIndicator(true);
                        }
                        else
                        {
                            // {0:0} rounds the remaining minutes to a whole number, so 1339.6
                            // shows as 1340.
                            string wrnMsg = string.Format("[{1} License Validation] Error obtaining license from LMS. GFC Services will be stopped in {0:0} min(s)",
                                                          gracePeriod - dt.TotalMinutes, _validator.Role.ToString());
                            Program.EventLogger.WriteToLog(wrnMsg, EventLogEntryType.Warning, CategoryType.None, EventIdType.None);
                            Program.log.Warning("[License Validation] Error obtaining license from LMS. GFC Services will be stopped in {0:0} min(s)",
                                                    gracePeriod - dt.TotalMinutes);
                            // The license stays usable during the window even though the current
                            // status is INVALID.
                            ToggleLicenseIndicator(false);
                        }
                    }
                    else
                    {
                        Program.EventLogger.WriteToLog("[" + _validator.Role.ToString() +" License Validation] Invalid Grace Time format encountered. Stopping GFC services...",
                                                        EventLogEntryType.Error, CategoryType.None, EventIdType.None);
                        Program.log.Error("[License Validation] Invalid Grace Time format encountered. Stopping GFC services...");
                        // An unreadable start value revokes the license and removes the key, so
                        // the next failure starts a new window with ExpiryTimerInterval
                        // scheduling.
                        ResetGracePeriod(true);
                    }
                }
            }
            catch (Exception exp)
            {
                // Configuration or parsing errors are logged and not rethrown, so the timer-driven
                // caller keeps running.
                Program.EventLogger.WriteToLog(string.Format("[{0} License Validation]Error setting grace period configurations. Error details:\n{1}",
                                                             _validator.Role.ToString(), exp.Message),
                                              EventLogEntryType.Error, CategoryType.None, EventIdType.None);
                Program.log.Error("Error setting grace period configurations. Error details : {0}", exp.Message);
            }
        }
        #endregion
    }
}
