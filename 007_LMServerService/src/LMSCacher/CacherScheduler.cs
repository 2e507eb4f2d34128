/*
 * Syncs a shared set of caches on a timer and on demand. Caches join and leave a static list
 * through AddCache and RemoveCache, and SyncCacheNow calls SyncCache on each one in turn, logging
 * any failure and moving on. The constructor registers command code 129 with CommandCenter to run
 * the same sync. Start arms a timer from a configured interval, and Stop disposes it.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using CommonModules;
using EventLoggerLib;
using LMServerService.Logger;

namespace LMServerService.LMSCacher
{
    public class CacherScheduler
    {
        /// <summary>
        /// Static, so every scheduler instance and the timer callback act on the same list of
        /// caches.
        /// </summary>
        static List<ICacheBase> cacheList = new List<ICacheBase>();
        /// <summary>
        /// Stops a second Start from creating another timer, and makes Stop before Start do
        /// nothing.
        /// </summary>
        bool _isCacheSchedulerStarted = false;

        System.Threading.Timer _stateTimer;

        public static void AddCache(ICacheBase cacheSubject)
        {
            cacheList.Add(cacheSubject);
        }

        public static void RemoveCache(ICacheBase cacheSubject)
        {
            cacheList.Remove(cacheSubject);
        }



        public static void SyncCacheNow()
        {
            if (cacheList != null)
            {
                foreach (ICacheBase cacheSubject in cacheList)
                {
                    // Each cache has its own try block, so one failing cache does not stop the
                    // others from syncing.
                    try
                    {
                        cacheSubject.SyncCache();
                    }
                    catch (Exception ex)
                    {
                        string errMsg = string.Format("[Sync] Exception occured in the sync operation.\nSystem Error:\n{0}", ex.Message);
                        Program.EventLogger.WriteToLog(errMsg, EventLogEntryType.Error, CategoryType.Client, EventIdType.Cache);
                        PrilaRiaLogger.Instance.log.Error(errMsg);

                        // The stack trace and any inner exception go only to the Verbose log.
                        PrilaRiaLogger.Instance.log.Verbose(ex, "Stack Trace:");
                        if (ex.InnerException != null)
                        {
                            PrilaRiaLogger.Instance.log.Verbose(ex.InnerException, "Inner Exception");
                        }
                    }
                }
            }
        }

        public CacherScheduler()
        {
            // The lambda ignores its argument and runs the static SyncCacheNow.
            CommandCenter.AddCommand((int)CustomCmdConstants.TRIGGER_CACHE_POPULATION, new GenericCommand<CacherScheduler>(this, (cmd) => CacherScheduler.SyncCacheNow()));
        }

        public void Start()
        {
            if (_isCacheSchedulerStarted == true)
            {
                PrilaRiaLogger.Instance.log.Warning("[CacherScheduler] Duplicate call to start the cache scheduler. Ignored!");
                return;
            }

            int cacheSyncFreqInMin;
            try
            {
                // A missing key reads as null, which converts to 0 and is rejected below.
                // Non-numeric text throws, so both cases reach the default.
                cacheSyncFreqInMin = Convert.ToInt32(ConfigurationManager.AppSettings["SyncCacheFreqInMin"]);
                if (cacheSyncFreqInMin <= 0)
                {
                    throw new ConfigurationErrorsException("SyncCacheFreqInMin is missing or invalid.");
                }
                // Converts minutes to milliseconds, e.g. 30 becomes 30 * 60 * 1000 = 1,800,000.
                cacheSyncFreqInMin = cacheSyncFreqInMin * 60 * 1000;
            }
            catch
            {
                cacheSyncFreqInMin = 12 * 60 * 60 * 1000;  //Default value 12hrs
                PrilaRiaLogger.Instance.log.Debug("[CacheScheduler] Cache Sync frequency missing from the configuration file.");
                PrilaRiaLogger.Instance.log.Debug("[CacheScheduler] Falling back to default value [{0}].", cacheSyncFreqInMin);
            }

            TimerCallback cacheSyncSleepHandler = new TimerCallback(OnTimedEvent);

            // Due time equals the period, so the first sync comes one interval after Start, not
            // immediately.
            _stateTimer = new System.Threading.Timer(cacheSyncSleepHandler, null, cacheSyncFreqInMin, cacheSyncFreqInMin);
            _isCacheSchedulerStarted = true;

            PrilaRiaLogger.Instance.log.Information("[CacherScheduler] Cache sync scheduler [interval : {0}] started successfully.", cacheSyncFreqInMin);
        }

        public void Stop()
        {
            if (_isCacheSchedulerStarted == false)
            {
                return;
            }

            // Disposing the timer stops future ticks, and resetting the flag lets a later Start
            // create a new timer.
            _stateTimer.Dispose();
            _isCacheSchedulerStarted = false;

            PrilaRiaLogger.Instance.log.Information("[CacherScheduler] Cache sync stopped successfully.");
        }

        private void OnTimedEvent(Object stateInfo)
        {
            PrilaRiaLogger.Instance.log.Information("[CacherScheduler] Cache sync schedule triggered.");
            CacherScheduler.SyncCacheNow();
        }
    }
}
