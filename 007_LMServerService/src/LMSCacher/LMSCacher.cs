/*
 * Keeps in-memory copies of several storage tables for one license manager server and routes typed
 * reads and writes through them. Each cache class wraps a CacheWorker for its entity type. Its
 * PopulateCache first reads this server's LMSMasterEntity row, keyed by
 * LicenseMgrService.LicenseManagerGUID, and the dependent caches then use that row's CustomerID to
 * load their matching rows into memory. Insert, Replace and DeleteEntry write to the named table
 * first when writeToTable is set, then apply the same change in memory. SyncCache either pushes
 * memory back to the table or, for GaldaLorLicenseMasterCache, reloads from it. CacheFactory
 * builds one shared instance per table name, and CacheProvider looks one up, populates it on first
 * use and casts the untyped results to the caller's entity type.
 */
using Serilog;
using System;
using System.Collections.Generic;
using LMServerService.Logger;
using Microsoft.WindowsAzure.Storage;
using LMServerService.StorageProvider;
using LMServerService.Models;
using Microsoft.WindowsAzure.Storage.Table;

namespace LMServerService.LMSCacher
{
    /// <summary>
    /// Holds the customer's LicenseMasterEntity row from the "netapplicenseMaster" table. It is the
    /// only cache here whose PopulateCache honours force to bypass the populated flag, and the only
    /// one whose SyncCache reloads from storage instead of writing memory back.
    /// </summary>
    public class GaldaLorLicenseMasterCache : ICacheBase
    {
        /// <summary>
        /// Set only inside PopulateCache while syncRoot is held, and only after a license row was
        /// loaded. Nothing here resets it to false, so once set, later unforced populates return at
        /// once.
        /// </summary>
        private bool _isCachePopulated = false;
        public bool IsCachePopulated
        {
            get { return _isCachePopulated; }
        }

        /// <summary>
        /// Holds the in-memory entries. Every read method below returns whatever this worker gives,
        /// untyped; CacheProvider does the casting.
        /// </summary>
        private CacheWorker<LicenseMasterEntity> _cacheWorker = new CacheWorker<LicenseMasterEntity>();
        /// <summary>
        /// Serializes PopulateCache calls on this instance only. Insert, Replace and DeleteEntry do
        /// not take this lock.
        /// </summary>
        private object syncRoot = new object();


        /// <summary>
        /// Registers the instance with CacherScheduler during construction. Because CacheFactory
        /// creates its instances in a static initializer, registration happens when CacheFactory is
        /// first used.
        /// </summary>
        public GaldaLorLicenseMasterCache()
        {
            CacherScheduler.AddCache(this);
        }
        public object GetSingle(string partitionKey, string rowKey)
        {
            return _cacheWorker.GetSingle(partitionKey, rowKey);
        }

        public object GetAll()
        {
            return _cacheWorker.GetAll();
        }
        /// <summary>
        /// When writeToTable is true, the table write runs first, so if it throws, the in-memory
        /// copy is left unchanged and the exception reaches the caller. data is cast with as, so an
        /// object of another type reaches both stores as null.
        /// </summary>
        public void Insert(object data, bool writeToTable = true)
        {
            if (writeToTable)
            {
                StorageProviderHandler sph = new StorageProviderHandler("netapplicenseMaster");
                sph.Insert<LicenseMasterEntity>(data as LicenseMasterEntity);
            }
            _cacheWorker.Insert(data as LicenseMasterEntity);
        }

        /// <summary>
        /// Unlike the other write methods in this file, writeToTable defaults to false here, so a
        /// bare call changes memory only. CacheProvider.Replace always passes its own value, which
        /// defaults to true.
        /// </summary>
        public void Replace(string partitionKey, string rowKey, object replacementData, bool writeToTable = false)
        {
            if (writeToTable)
            {
                StorageProviderHandler sph = new StorageProviderHandler("netapplicenseMaster");
                sph.Replace<LicenseMasterEntity>(partitionKey, rowKey, (replacementData as LicenseMasterEntity), true);
            }
            _cacheWorker.Replace(partitionKey, rowKey, (replacementData as LicenseMasterEntity));
        }

        /// <summary>
        /// Removes the row from the table first when asked, then from memory by the same keys. A
        /// table failure therefore leaves the memory entry in place.
        /// </summary>
        public void DeleteEntry(string partitionKey, string rowKey, bool writeToTable = true)
        {
            if (writeToTable)
            {
                StorageProviderHandler sph = new StorageProviderHandler("netapplicenseMaster");
                sph.DeleteEntry<LicenseMasterEntity>(partitionKey, rowKey);
            }
            _cacheWorker.DeleteEntry(partitionKey, rowKey);
        }

        /// <summary>
        /// Sync here pulls rather than pushes. PopulateCache(true) skips the populated check and
        /// reloads the stored row, so in-memory edits made with writeToTable false are replaced.
        /// Failures are logged, never thrown, because PopulateCache catches them and returns false.
        /// </summary>
        public void SyncCache()
        {
            PrilaRiaLogger.Instance.log.Information("[" + this.GetType().Name + "] Sync request received for License Inventory.");
            if (this.PopulateCache(true))
            {
                PrilaRiaLogger.Instance.log.Information("[" + this.GetType().Name + "] License Inventory sync successfully completed.");
            }
            else
            {
                PrilaRiaLogger.Instance.log.Information("[" + this.GetType().Name + "] Unable to perform sync for License Inventory.");
            }
        }

        /// <summary>
        /// Loads in two steps. First the server row is read with partition key "LMSMasterEntity"
        /// and row key LicenseManagerGUID; then the license row is read with partition key
        /// "LicenseMasterEntity" and row key equal to that server row's CustomerID. Returns false
        /// only when an exception was caught.
        /// </summary>
        public bool PopulateCache(bool force = false)
        {
            PrilaRiaLogger.Instance.log.Information("[" + this.GetType().Name + "] Populating Cache.");

            try
            {
                lock (syncRoot)
                {
                    // force skips this return. For example, a populated cache with force false
                    // returns true without touching storage, while the same cache with force true
                    // reloads. This return leaves the try block directly, so the success message
                    // at the end is not logged.
                    if (_isCachePopulated && !force)
                        return true;

                    // The handler receives !force as its second argument, so a forced call passes
                    // false and an unforced call passes true.
                    StorageProviderHandler sph = new StorageProviderHandler("lmsMaster", !force);
                    LMSMasterEntity lmsMaster = sph.GetSingle<LMSMasterEntity>(typeof(LMSMasterEntity).Name, LicenseMgrService.LicenseManagerGUID);

                    // If the server row is missing, the cache contents and flag stay as they were,
                    // yet the method still falls through, logs success and returns true.
                    if (lmsMaster != null)
                    {
                        StorageProviderHandler sphOrigLIMaster = new StorageProviderHandler("netapplicenseMaster", !force);
                        LicenseMasterEntity licenseMaster = sphOrigLIMaster.GetSingle<LicenseMasterEntity>(typeof(LicenseMasterEntity).Name, lmsMaster.CustomerID);

                        // A missing license row has the same effect: nothing changes, the flag
                        // keeps its old value, and the result is still true.
                        if (licenseMaster != null)
                        {
                            // Emptying before inserting leaves exactly one license row in memory
                            // after a successful load.
                            _cacheWorker.EmptyCache();
                            _cacheWorker.Insert(licenseMaster);
                            _isCachePopulated = true;
                        }
                    }
                }
            }
            catch (StorageException storageEx)
            {
                // StorageException must be caught before the general Exception clause, because C#
                // rejects a specific catch placed after a broader one. Both clauses write to the
                // event log and the logger and return false. CacheProvider turns that false into a
                // thrown StorageException.
                var exMessage = String.Format("[CacheInit] Cache initialization [{0}] failed." +
                                                "Unable to connect to the License Inventory.\nSystem Error:\n{1}", "GaldaLorLicenseMaster", storageEx.Message);
                Program.EventLogger.WriteToLog(exMessage, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.Cache, EventLoggerLib.EventIdType.CacheCreationFailed);
                PrilaRiaLogger.Instance.log.Error(exMessage);
                // The stack trace and any inner exception are logged only at verbose level; the
                // error entry carries just the message text.
                PrilaRiaLogger.Instance.log.Verbose(storageEx, "Stack Trace:");
                if (storageEx.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Verbose(storageEx.InnerException, "Inner Exception");
                }
                return false;
            }
            catch (Exception ex)
            {
                var exMessage = String.Format("[CacheInit] Exception during cache initialization [{0}].\nSystem Error:\n{1}",
                                        "GaldaLorLicenseMaster", ex.Message);
                Program.EventLogger.WriteToLog(exMessage, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.Cache, EventLoggerLib.EventIdType.CacheCreationFailed);
                PrilaRiaLogger.Instance.log.Error(exMessage);
                PrilaRiaLogger.Instance.log.Verbose(ex, "Stack Trace:");
                if (ex.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Verbose(ex.InnerException, "Inner Exception");
                }
                return false;
            }

            PrilaRiaLogger.Instance.log.Information("[" + this.GetType().Name + "] Cache populated successfully.");
            return true;
        }

        /// <summary>
        /// Returns the worker's partition-filtered result untyped;
        /// CacheProvider.GetAll&lt;T&gt;(partitionKey) casts it to a list.
        /// </summary>
        public object GetAll(string partitionKey)
        {
            return _cacheWorker.GetAll(partitionKey);
        }
    }
    /// <summary>
    /// Holds this server's own LMSMasterEntity row from the "lmsMaster" table. Its constructor does
    /// not call CacherScheduler.AddCache, unlike the other cache classes in this file.
    /// </summary>
    public class LMSMasterCache : ICacheBase
    {
        private bool _isCachePopulated = false;
        public bool IsCachePopulated
        {
            get { return _isCachePopulated; }
        }

        private CacheWorker<LMSMasterEntity> _cacheWorker = new CacheWorker<LMSMasterEntity>();
        private object syncRoot = new object();

        public LMSMasterCache()
        {

        }
        public object GetSingle(string partitionKey, string rowKey)
        {
            return _cacheWorker.GetSingle(partitionKey, rowKey);
        }
        public object GetAll()
        {
            return _cacheWorker.GetAll();
        }
        /// <summary>
        /// Same order as the other caches: the table write comes first, then the memory insert. If
        /// the table write throws, memory is untouched.
        /// </summary>
        public void Insert(object data, bool writeToTable = true)
        {
            if (writeToTable)
            {
                StorageProviderHandler sph = new StorageProviderHandler("lmsMaster");
                sph.Insert<LMSMasterEntity>(data as LMSMasterEntity);
            }
            _cacheWorker.Insert(data as LMSMasterEntity);
        }

        public void Replace(string partitionKey, string rowKey, object replacementData, bool writeToTable = true)
        {
            throw new Exception("[LMSMasterCache] Method not implemented");
        }

        public void DeleteEntry(string partitionKey, string rowKey, bool writeToTable = true)
        {
            if (writeToTable)
            {
                StorageProviderHandler sph = new StorageProviderHandler("lmsMaster");
                sph.DeleteEntry<LMSMasterEntity>(partitionKey, rowKey);
            }
            _cacheWorker.DeleteEntry(partitionKey, rowKey);
        }

        /// <summary>
        /// Pushes the single cached server row back over the stored one with Replace. If no row is
        /// cached, nothing is written, but the completion message is still logged. There is no
        /// try/catch, so storage errors propagate to the caller.
        /// </summary>
        public void SyncCache()
        {
            PrilaRiaLogger.Instance.log.Information("[" + this.GetType().Name + "] Sync request received for License Inventory.");

            StorageProviderHandler sph = new StorageProviderHandler("lmsMaster");
            LMSMasterEntity lmsMasterEntity = _cacheWorker.GetSingle(typeof(LMSMasterEntity).Name, LicenseMgrService.LicenseManagerGUID);
            if (lmsMasterEntity != null)
                sph.Replace<LMSMasterEntity>(lmsMasterEntity.PartitionKey, lmsMasterEntity.RowKey, lmsMasterEntity, true);

            PrilaRiaLogger.Instance.log.Information("[" + this.GetType().Name + "] License Inventory sync successfully completed.");
        }

        /// <summary>
        /// Here force does not bypass the populated check; it only changes the handler's second
        /// argument. A missing server row leaves the flag false, so the next call tries the read
        /// again.
        /// </summary>
        public bool PopulateCache(bool force = false)
        {
            PrilaRiaLogger.Instance.log.Information("[" + this.GetType().Name + "] Populating Cache.");

            try
            {
                lock (syncRoot)
                {
                    // Example: after a successful load, PopulateCache(true) still returns true at
                    // this line without reading storage.
                    if (_isCachePopulated)
                        return true;

                    StorageProviderHandler sph = new StorageProviderHandler("lmsMaster", !force);
                    LMSMasterEntity lmsMaster = sph.GetSingle<LMSMasterEntity>(typeof(LMSMasterEntity).Name, LicenseMgrService.LicenseManagerGUID);

                    if (lmsMaster != null)
                    {
                        // Clearing first keeps at most one server row in memory.
                        _cacheWorker.EmptyCache();
                        _cacheWorker.Insert(lmsMaster);
                        _isCachePopulated = true;
                    }
                }
            }
            catch (StorageException storageEx)
            {
                var exMessage = String.Format("[CacheInit] Cache initialization [{0}] failed." +
                                                "Unable to connect to the License Inventory.\nSystem Error:\n{1}", "LMSMaster", storageEx.Message);
                Program.EventLogger.WriteToLog(exMessage, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.Cache, EventLoggerLib.EventIdType.CacheCreationFailed);
                PrilaRiaLogger.Instance.log.Error(exMessage);
                PrilaRiaLogger.Instance.log.Verbose(storageEx, "Stack Trace:");
                if (storageEx.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Verbose(storageEx.InnerException, "Inner Exception");
                }
                return false;
            }
            catch (Exception ex)
            {
                var exMessage = String.Format("[CacheInit] Exception during cache initialization [{0}].\nSystem Error:\n{1}",
                                        "LMSMaster", ex.Message);
                Program.EventLogger.WriteToLog(exMessage, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.Cache, EventLoggerLib.EventIdType.CacheCreationFailed);
                PrilaRiaLogger.Instance.log.Error(exMessage);
                PrilaRiaLogger.Instance.log.Verbose(ex, "Stack Trace:");
                if (ex.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Verbose(ex.InnerException, "Inner Exception");
                }
                return false;
            }

            PrilaRiaLogger.Instance.log.Information("[" + this.GetType().Name + "] Cache populated successfully.");
            return true;
        }

        public object GetAll(string partitionKey)
        {
            return _cacheWorker.GetAll(partitionKey);
        }
    }

    /// <summary>
    /// Holds every SiteMasterEntity row in "siteMaster" whose partition key is the customer's ID,
    /// as found through the server row.
    /// </summary>
    public class SiteMasterCache : ICacheBase
    {
        private bool _isCachePopulated = false;
        public bool IsCachePopulated
        {
            get { return _isCachePopulated; }
        }

        private CacheWorker<SiteMasterEntity> _cacheWorker = new CacheWorker<SiteMasterEntity>();
        private object syncRoot = new object();


        public SiteMasterCache()
        {
            CacherScheduler.AddCache(this);
        }
        public object GetSingle(string partitionKey, string rowKey)
        {
            return _cacheWorker.GetSingle(partitionKey, rowKey);
        }

        public object GetAll()
        {
            return _cacheWorker.GetAll();
        }
        /// <summary>
        /// The table write comes before the memory insert. A failed table write leaves memory as it
        /// was.
        /// </summary>
        public void Insert(object data, bool writeToTable = true)
        {
            if (writeToTable)
            {
                StorageProviderHandler sph = new StorageProviderHandler("siteMaster");
                sph.Insert<SiteMasterEntity>(data as SiteMasterEntity);
            }
            _cacheWorker.Insert(data as SiteMasterEntity);
        }

        public void Replace(string partitionKey, string rowKey, object replacementData, bool writeToTable = true)
        {
            if (writeToTable)
            {
                StorageProviderHandler sph = new StorageProviderHandler("siteMaster");
                sph.Replace<SiteMasterEntity>(partitionKey, rowKey, (replacementData as SiteMasterEntity), true);
            }
            _cacheWorker.Replace(partitionKey, rowKey, (replacementData as SiteMasterEntity));
        }

        public void DeleteEntry(string partitionKey, string rowKey, bool writeToTable = true)
        {
            if (writeToTable)
            {
                StorageProviderHandler sph = new StorageProviderHandler("siteMaster");
                sph.DeleteEntry<SiteMasterEntity>(partitionKey, rowKey);
            }
            _cacheWorker.DeleteEntry(partitionKey, rowKey);
        }

        /// <summary>
        /// Writes each cached site back with Replace, one call per entity. An exception stops the
        /// loop partway: earlier rows are already written, later ones are not, and nothing is
        /// rolled back.
        /// </summary>
        public void SyncCache()
        {
            PrilaRiaLogger.Instance.log.Information("[" + this.GetType().Name + "] Sync request received for License Inventory.");

            StorageProviderHandler sph = new StorageProviderHandler("siteMaster");
            foreach (SiteMasterEntity obj in _cacheWorker.GetAll())
                sph.Replace<SiteMasterEntity>(obj.PartitionKey, obj.RowKey, obj, true);

            PrilaRiaLogger.Instance.log.Information("[" + this.GetType().Name + "] License Inventory sync successfully completed.");
        }

        /// <summary>
        /// Uses the same two-step lookup as the other dependent caches, but reads every row in the
        /// customer's partition instead of a single row.
        /// </summary>
        public bool PopulateCache(bool force = false)
        {
            PrilaRiaLogger.Instance.log.Information("[" + this.GetType().Name + "] Populating Cache.");

            try
            {
                lock (syncRoot)
                {
                    if (_isCachePopulated)
                        return true;

                    // The server row is read again on each populate rather than taken from
                    // LMSMasterCache. This cache therefore works even when that cache has not been
                    // populated.
                    StorageProviderHandler sph = new StorageProviderHandler("lmsMaster", !force);
                    LMSMasterEntity lmsMaster = sph.GetSingle<LMSMasterEntity>(typeof(LMSMasterEntity).Name, LicenseMgrService.LicenseManagerGUID);

                    if (lmsMaster != null)
                    {
                        StorageProviderHandler sphSiteMaster = new StorageProviderHandler("siteMaster", !force);
                        IList<SiteMasterEntity> resultSiteList = sphSiteMaster.GetAll<SiteMasterEntity>(lmsMaster.CustomerID);

                        // Zero rows leave the previous contents in place rather than clearing
                        // them. For example, a cache holding 3 sites keeps all 3 when storage
                        // returns 0.
                        if (resultSiteList.Count > 0)
                        {
                            _cacheWorker.EmptyCache();
                            foreach (SiteMasterEntity item in resultSiteList)
                                _cacheWorker.Insert(item);
                        }
                    }
                    // This line runs even when the server row was not found. A missing row
                    // therefore still marks the cache populated, and later unforced calls return
                    // at once with whatever it held, which is empty on a first load.
                    _isCachePopulated = true;
                }

            }
            catch (StorageException storageEx)
            {
                var exMessage = String.Format("[CacheInit] Cache initialization [{0}] failed." +
                                                "Unable to connect to the License Inventory.\nSystem Error:\n{1}", "SiteMaster", storageEx.Message);
                Program.EventLogger.WriteToLog(exMessage, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.Cache, EventLoggerLib.EventIdType.CacheCreationFailed);
                PrilaRiaLogger.Instance.log.Error(exMessage);
                PrilaRiaLogger.Instance.log.Verbose(storageEx, "Stack Trace:");
                if (storageEx.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Verbose(storageEx.InnerException, "Inner Exception");
                }
                return false;
            }
            catch (Exception ex)
            {
                var exMessage = String.Format("[CacheInit] Exception during cache initialization [{0}].\nSystem Error:\n{1}",
                                        "SiteMaster", ex.Message);
                Program.EventLogger.WriteToLog(exMessage, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.Cache, EventLoggerLib.EventIdType.CacheCreationFailed);
                PrilaRiaLogger.Instance.log.Error(exMessage);
                PrilaRiaLogger.Instance.log.Verbose(ex, "Stack Trace:");
                if (ex.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Verbose(ex.InnerException, "Inner Exception");
                }
                return false;
            }

            PrilaRiaLogger.Instance.log.Information("[" + this.GetType().Name + "] Cache populated successfully.");
            return true;
        }

        public object GetAll(string partitionKey)
        {
            return _cacheWorker.GetAll(partitionKey);
        }
    }

    /// <summary>
    /// Holds the customer's SiteMetricsEntity rows from "siteMetrics". Its SyncCache stamps each
    /// row's access time before writing it back.
    /// </summary>
    public class SiteMetricsCache : ICacheBase
    {
        private bool _isCachePopulated = false;
        public bool IsCachePopulated
        {
            get { return _isCachePopulated; }
        }

        private CacheWorker<SiteMetricsEntity> _cacheWorker = new CacheWorker<SiteMetricsEntity>();
        private object syncRoot = new object();


        public SiteMetricsCache()
        {
            CacherScheduler.AddCache(this);
        }
        public object GetSingle(string partitionKey, string rowKey)
        {
            return _cacheWorker.GetSingle(partitionKey, rowKey);
        }

        public object GetAll()
        {
            return _cacheWorker.GetAll();
        }
        public void Insert(object data, bool writeToTable = true)
        {
            if (writeToTable)
            {
                StorageProviderHandler sph = new StorageProviderHandler("siteMetrics");
                sph.Insert<SiteMetricsEntity>(data as SiteMetricsEntity);
            }
            _cacheWorker.Insert(data as SiteMetricsEntity);
        }

        public void Replace(string partitionKey, string rowKey, object replacementData, bool writeToTable = true)
        {
            if (writeToTable)
            {
                StorageProviderHandler sph = new StorageProviderHandler("siteMetrics");
                // The fourth argument is writeToTable, which is always true inside this branch, so
                // it matches the literal true the other caches pass.
                sph.Replace<SiteMetricsEntity>(partitionKey, rowKey, (replacementData as SiteMetricsEntity), writeToTable);
            }
            _cacheWorker.Replace(partitionKey, rowKey, (replacementData as SiteMetricsEntity));
        }

        public void DeleteEntry(string partitionKey, string rowKey, bool writeToTable = true)
        {
            if (writeToTable)
            {
                StorageProviderHandler sph = new StorageProviderHandler("siteMetrics");
                sph.DeleteEntry<SiteMetricsEntity>(partitionKey, rowKey);
            }
            _cacheWorker.DeleteEntry(partitionKey, rowKey);
        }

        public void SyncCache()
        {
            PrilaRiaLogger.Instance.log.Information("[" + this.GetType().Name + "] Sync request received for License Inventory.");

            StorageProviderHandler sph = new StorageProviderHandler("siteMetrics");
            foreach (SiteMetricsEntity obj in _cacheWorker.GetAll())
            {
                // LastAccessTime is set to local DateTime.Now just before each write. All rows in
                // one sync therefore get nearly the same time, and the cached object is the one
                // that is stamped and written.
                obj.LastAccessTime = DateTime.Now;
                sph.Replace<SiteMetricsEntity>(obj.PartitionKey, obj.RowKey, obj, true);
            }
            PrilaRiaLogger.Instance.log.Information("[" + this.GetType().Name + "] License Inventory sync successfully completed.");

        }

        public bool PopulateCache(bool force = false)
        {
            PrilaRiaLogger.Instance.log.Information("[" + this.GetType().Name + "] Populating Cache.");

            try
            {
                lock (syncRoot)
                {
                    // As in the other dependent caches, force does not skip this check; it only
                    // reaches the handlers as !force.
                    if (_isCachePopulated)
                        return true;

                    StorageProviderHandler sph = new StorageProviderHandler("lmsMaster", !force);
                    LMSMasterEntity lmsMaster = sph.GetSingle<LMSMasterEntity>(typeof(LMSMasterEntity).Name, LicenseMgrService.LicenseManagerGUID);

                    if (lmsMaster != null)
                    {
                        StorageProviderHandler sphSiteMetrics = new StorageProviderHandler("siteMetrics", !force);
                        // The customer's ID from the server row is used as the partition key, so
                        // only that customer's metrics are loaded.
                        IList<SiteMetricsEntity> resultSiteList = sphSiteMetrics.GetAll<SiteMetricsEntity>(lmsMaster.CustomerID);

                        // Zero rows keep the previous in-memory contents. The populated flag is
                        // set only when the server record was found.
                        if (resultSiteList.Count > 0)
                        {
                            _cacheWorker.EmptyCache();
                            foreach (SiteMetricsEntity item in resultSiteList)
                                _cacheWorker.Insert(item);
                        }
                        _isCachePopulated = true;
                    }
                }

            }
            catch (StorageException storageEx)
            {
                var exMessage = String.Format("[CacheInit] Cache initialization [{0}] failed." +
                                                "Unable to connect to the License Inventory.\nSystem Error:\n{1}", "SiteMetrics", storageEx.Message);
                Program.EventLogger.WriteToLog(exMessage, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.Cache, EventLoggerLib.EventIdType.CacheCreationFailed);
                PrilaRiaLogger.Instance.log.Error(exMessage);
                PrilaRiaLogger.Instance.log.Verbose(storageEx, "Stack Trace:");
                if (storageEx.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Verbose(storageEx.InnerException, "Inner Exception");
                }
                return false;
            }
            catch (Exception ex)
            {
                var exMessage = String.Format("[CacheInit] Exception during cache initialization [{0}].\nSystem Error:\n{1}",
                                        "SiteMetrics", ex.Message);
                Program.EventLogger.WriteToLog(exMessage, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.Cache, EventLoggerLib.EventIdType.CacheCreationFailed);
                PrilaRiaLogger.Instance.log.Error(exMessage);
                PrilaRiaLogger.Instance.log.Verbose(ex, "Stack Trace:");
                if (ex.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Verbose(ex.InnerException, "Inner Exception");
                }
                return false;
            }
            PrilaRiaLogger.Instance.log.Information("[" + this.GetType().Name + "] Cache populated successfully.");
            return true;
        }

        public object GetAll(string partitionKey)
        {
            return _cacheWorker.GetAll(partitionKey);
        }
    }

    /// <summary>
    /// Holds the customer's ConnectionInfoEntity rows from "connectioninfoMaster". It populates
    /// like SiteMetricsCache: the flag is set only when the server row is found, and an empty
    /// result keeps the old contents.
    /// </summary>
    public class ConnectionInfoMasterCache : ICacheBase
    {

        private bool _isCachePopulated = false;
        public bool IsCachePopulated
        {
            get { return _isCachePopulated; }
        }

        private CacheWorker<ConnectionInfoEntity> _cacheWorker = new CacheWorker<ConnectionInfoEntity>();
        private object syncRoot = new object();

        public ConnectionInfoMasterCache()
        {
            CacherScheduler.AddCache(this);
        }
        public object GetSingle(string partitionKey, string rowKey)
        {
            return _cacheWorker.GetSingle(partitionKey, rowKey);
        }

        public object GetAll()
        {
            return _cacheWorker.GetAll();
        }
        /// <summary>
        /// The table write runs before the memory insert, so a failed write leaves memory
        /// unchanged.
        /// </summary>
        public void Insert(object data, bool writeToTable = true)
        {
            if (writeToTable)
            {
                StorageProviderHandler sph = new StorageProviderHandler("connectioninfoMaster");
                sph.Insert<ConnectionInfoEntity>(data as ConnectionInfoEntity);
            }
            _cacheWorker.Insert(data as ConnectionInfoEntity);
        }

        public void Replace(string partitionKey, string rowKey, object replacementData, bool writeToTable = true)
        {
            if (writeToTable)
            {
                StorageProviderHandler sph = new StorageProviderHandler("connectioninfoMaster");
                sph.Replace<ConnectionInfoEntity>(partitionKey, rowKey, (replacementData as ConnectionInfoEntity), true);
            }
            _cacheWorker.Replace(partitionKey, rowKey, (replacementData as ConnectionInfoEntity));
        }

        public void DeleteEntry(string partitionKey, string rowKey, bool writeToTable = true)
        {
            if (writeToTable)
            {
                StorageProviderHandler sph = new StorageProviderHandler("connectioninfoMaster");
                sph.DeleteEntry<ConnectionInfoEntity>(partitionKey, rowKey);
            }
            _cacheWorker.DeleteEntry(partitionKey, rowKey);
        }

        /// <summary>
        /// Writes every cached connection row back with Replace. Unlike SiteMetricsCache, it
        /// changes no field first. Exceptions are not caught here.
        /// </summary>
        public void SyncCache()
        {
            PrilaRiaLogger.Instance.log.Information("[" + this.GetType().Name + "] Sync request received for License Inventory.");

            StorageProviderHandler sph = new StorageProviderHandler("connectioninfoMaster");
            foreach (ConnectionInfoEntity obj in _cacheWorker.GetAll())
                sph.Replace<ConnectionInfoEntity>(obj.PartitionKey, obj.RowKey, obj, true);

            PrilaRiaLogger.Instance.log.Information("[" + this.GetType().Name + "] License Inventory sync successfully completed.");

        }

        public bool PopulateCache(bool force = false)
        {
            PrilaRiaLogger.Instance.log.Information("[" + this.GetType().Name + "] Populating Cache.");

            try
            {
                lock (syncRoot)
                {
                    if (_isCachePopulated)
                        return true;

                    StorageProviderHandler sph = new StorageProviderHandler("lmsMaster", !force);
                    LMSMasterEntity lmsMaster = sph.GetSingle<LMSMasterEntity>(typeof(LMSMasterEntity).Name, LicenseMgrService.LicenseManagerGUID);

                    if (lmsMaster != null)
                    {
                        StorageProviderHandler sphConnectionMaster = new StorageProviderHandler("connectioninfoMaster", !force);
                        IList<ConnectionInfoEntity> resultConnectionMetricsList = sphConnectionMaster.GetAll<ConnectionInfoEntity>(lmsMaster.CustomerID);

                        // Clearing only when rows came back means an empty table result never
                        // wipes the cache.
                        if (resultConnectionMetricsList.Count > 0)
                        {
                            _cacheWorker.EmptyCache();
                            foreach (ConnectionInfoEntity item in resultConnectionMetricsList)
                                _cacheWorker.Insert(item);
                        }
                        // Set after the rows are handled, whether or not any came back, but only
                        // when the server row exists.
                        _isCachePopulated = true;
                    }
                }

            }
            catch (StorageException storageEx)
            {
                var exMessage = String.Format("[CacheInit] Cache initialization [{0}] failed." +
                                                "Unable to connect to the License Inventory.\nSystem Error:\n{1}", "LMSMaster", storageEx.Message);
                Program.EventLogger.WriteToLog(exMessage, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.Cache, EventLoggerLib.EventIdType.CacheCreationFailed);
                PrilaRiaLogger.Instance.log.Error(exMessage);
                PrilaRiaLogger.Instance.log.Verbose(storageEx, "Stack Trace:");
                if (storageEx.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Verbose(storageEx.InnerException, "Inner Exception");
                }
                return false;
            }
            catch (Exception ex)
            {
                var exMessage = String.Format("[CacheInit] Exception during cache initialization [{0}].\nSystem Error:\n{1}",
                                        "LMSMaster", ex.Message);
                Program.EventLogger.WriteToLog(exMessage, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.Cache, EventLoggerLib.EventIdType.CacheCreationFailed);
                PrilaRiaLogger.Instance.log.Error(exMessage);
                PrilaRiaLogger.Instance.log.Verbose(ex, "Stack Trace:");
                if (ex.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Verbose(ex.InnerException, "Inner Exception");
                }
                return false;
            }

            PrilaRiaLogger.Instance.log.Information("[" + this.GetType().Name + "] Cache populated successfully.");
            return true;
        }

        public object GetAll(string partitionKey)
        {
            return _cacheWorker.GetAll(partitionKey);
        }

    }


    /// <summary>
    /// Maps table names to single shared cache instances. Every CacheProvider built with the same
    /// name uses the same object, so the populated flag and the entries are shared process-wide.
    /// </summary>
    public class CacheFactory
    {
        /// <summary>
        /// The static initializer runs once, when CacheFactory is first used, and constructs every
        /// cache in it at that moment. Each constructor that calls AddCache registers during this
        /// step. Keys must be distinct: a duplicate would make Add throw during type initialization
        /// and leave CacheFactory unusable.
        /// </summary>
        static Dictionary<string, ICacheBase> _cacheMetadata = new Dictionary<string, ICacheBase>
        {
            { "licenseMaster", new LicenseMasterCache() },
            { "lmsMaster", new LMSMasterCache() },
            { "siteMaster", new SiteMasterCache() },
            { "siteMetrics", new SiteMetricsCache() },
            { "licenseMasterAz", new LicenseMasterAzCache() },
            { "connectioninfoMaster", new ConnectionInfoMasterCache() },
            { "netapplicenseMaster", new GaldaLorLicenseMasterCache() },
        };

        /// <summary>
        /// Uses the dictionary's default string comparison, which is ordinal and case-sensitive, so
        /// "siteMaster" is found but "SiteMaster" is not. An unknown name throws a plain Exception,
        /// and a null name throws ArgumentNullException from ContainsKey.
        /// </summary>
        public static ICacheBase getCacheFromName(string cacheName)
        {
            if (!_cacheMetadata.ContainsKey(cacheName))
            {
                throw new Exception("Cache [" + cacheName + "] Not Found");
            }
            return _cacheMetadata[cacheName];
        }

    }

    /// <summary>
    /// A typed front for one named cache. A constructed CacheProvider either has a cache that
    /// reports populated, or one whose PopulateCache returned true without loading anything.
    /// </summary>
    public class CacheProvider
    {
        private ICacheBase cacheTable;

        /// <summary>
        /// The &amp;&amp; short-circuits, so PopulateCache runs, without force, only when the cache
        /// is not yet populated, and a false result throws StorageException. For example,
        /// GaldaLorLicenseMasterCache with no license row returns true but stays unpopulated, so no
        /// exception is thrown here and the next constructor call tries again.
        /// </summary>
        public CacheProvider(string cacheName)
        {
            cacheTable = CacheFactory.getCacheFromName(cacheName);
            if (!cacheTable.IsCachePopulated && !cacheTable.PopulateCache())
            {
                throw new StorageException("Storage [" + cacheName + "] not initialized");
            }
        }

        /// <summary>
        /// T must be a class, so default(T) is null. The as cast also yields null when the cached
        /// object is not a T, so callers get null for both a missing key and a wrong type argument.
        /// </summary>
        public T GetSingle<T>(string partitionKey, string rowKey) where T : TableEntity
        {
            T returnData = default(T);

            object tempData = cacheTable.GetSingle(partitionKey, rowKey);

            if (tempData != null)
            {
                returnData = tempData as T;
            }

            return returnData;
        }


        /// <summary>
        /// A null result from the cache becomes an empty list. A non-null result that is not a
        /// List&lt;T&gt; becomes null through the as cast, for example when the type argument does
        /// not match the cache's entity type.
        /// </summary>
        public List<T> GetAll<T>() where T : TableEntity
        {
            object tempData = cacheTable.GetAll();


            if (tempData != null)
            {
                return tempData as List<T>;
            }
            return new List<T>();
        }

        /// <summary>
        /// The same null handling as the unfiltered GetAll applies, but only entries under the
        /// given partition key are requested from the cache.
        /// </summary>
        public List<T> GetAll<T>(string partitionKey) where T : TableEntity
        {
            object tempData = cacheTable.GetAll(partitionKey);


            if (tempData != null)
            {
                return tempData as List<T>;
            }
            return new List<T>();
        }

        /// <summary>
        /// Forwards unchanged to the untyped cache. The default of true here overrides
        /// GaldaLorLicenseMasterCache's own default of false whenever callers go through this
        /// class.
        /// </summary>
        public void Replace<T>(string partitionKey, string key, T replacementData, bool writeToTable = true) where T : TableEntity
        {
            cacheTable.Replace(partitionKey, key, replacementData, writeToTable);
        }

        /// <summary>
        /// T only constrains the argument at compile time; the cache casts it with as to its own
        /// entity type.
        /// </summary>
        public void Insert<T>(T newData, bool writeToTable = true) where T : TableEntity
        {
            cacheTable.Insert(newData, writeToTable);
        }

        /// <summary>
        /// Deletes from the table first when writeToTable is true, then from memory, as the
        /// underlying cache defines.
        /// </summary>
        public void DeleteEntry<T>(string partitionKey, string key, bool writeToTable = true) where T : TableEntity
        {
            cacheTable.DeleteEntry(partitionKey, key, writeToTable);
        }
    }

}
