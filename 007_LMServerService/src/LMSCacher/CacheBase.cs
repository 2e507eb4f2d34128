/*
 * Keeps license inventory entities in memory, keyed by table partition and row key, for two stores
 * read through StorageProviderHandler. CacheWorker holds the dictionary and guards every access
 * with a ReaderWriterLock. LicenseMasterCache and LicenseMasterAzCache each wrap one worker and
 * expose it through ICacheBase as object. Both load the same way: read the LMSMasterEntity for
 * this license manager's GUID, then the LicenseMasterEntity for that record's CustomerID, and
 * replace the cache with that single entity. LicenseMasterCache registers with CacherScheduler and
 * rereads storage on sync. LicenseMasterAzCache instead writes its cached entity back to storage
 * on sync and writes through on Insert.
 */
using LMServerService.Logger;
using LMServerService.Models;
using LMServerService.StorageProvider;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.WindowsAzure.Storage;

namespace LMServerService.LMSCacher
{
    /// <summary>
    /// Tuple compares its items by value, so a freshly built (PartitionKey, RowKey) key finds an
    /// entry added earlier under the same pair.
    /// </summary>
    class CacheWorker<T> where T : Microsoft.WindowsAzure.Storage.Table.TableEntity
    {
        /// <summary>
        /// A static field in a generic class exists once per closed type. Every
        /// CacheWorker&lt;LicenseMasterEntity&gt;, in both cache classes, therefore shares this
        /// single lock.
        /// </summary>
        static ReaderWriterLock rwl = new ReaderWriterLock();
        // Tuple< PartitionKey, RowKey >
        Dictionary<Tuple<string, string>, T> _cache = new Dictionary<Tuple<string, string>, T>();

        public T GetSingle(string partitionKey, string rowKey)
        {
            T result = default(T);

            try
            {
                if (_cache == null)
                    return default(T);

                // Waits up to 1000 ms for read access; on timeout AcquireReaderLock throws
                // ApplicationException instead of returning.
                rwl.AcquireReaderLock(1000);
                Tuple<string, string> cacheKey = new Tuple<string, string>(partitionKey, rowKey);

                // A missing key gives default(T), which is null for an entity class, rather than
                // throwing.
                if (!_cache.ContainsKey(cacheKey))
                    return default(T);

                result = _cache[cacheKey];
            }
            finally
            {
                rwl.ReleaseReaderLock();
            }

            return result;
        }

        public List<T> GetAll()
        {
            List<T> result = new List<T>();
            try
            {
                if (_cache == null)
                    return result;
                rwl.AcquireReaderLock(1000);
                // ToList copies the values, so the caller gets a snapshot it can iterate after the
                // lock is released, even while writers change the cache.
                result = _cache.Values.ToList();
            }
            finally
            {
                rwl.ReleaseReaderLock();
            }

            return result;
        }

        public List<T> GetAll(string partitionKey)
        {
            List<T> result = new List<T>();

            try
            {
                if (_cache == null)
                    return result;

                rwl.AcquireReaderLock(1000);
                // Scans every key and keeps those whose partition matches by ordinal string
                // equality. For keys (A,1), (A,2) and (B,1), partition A returns two entities, and
                // an unknown partition gives an empty list.
                result = _cache.Keys.Where(p => p.Item1 == partitionKey).Select(p => _cache[p] as T).ToList();
            }
            finally
            {
                rwl.ReleaseReaderLock();
            }

            return result;
        }

        public void Insert(T data)
        {
            try
            {
                // Writers wait up to 1000 ms for exclusive access and block every reader of this
                // shared lock while they hold it.
                rwl.AcquireWriterLock(1000);
                // Dictionary.Add throws ArgumentException if the same partition and row key is
                // already present, so changing an existing entry must go through Replace. A null
                // data throws when its keys are read.
                _cache.Add(new Tuple<string, string>(data.PartitionKey, data.RowKey), data);
            }
            finally
            {
                rwl.ReleaseWriterLock();
            }
        }

        public void DeleteEntry(string partitionKey, string rowKey)
        {
            Tuple<string, string> cacheKey = new Tuple<string, string>(partitionKey, rowKey);

            try
            {
                rwl.AcquireWriterLock(1000);
                // Removing a key that is not present is a silent no-op.
                if (_cache.ContainsKey(cacheKey))
                {
                    _cache.Remove(cacheKey);
                }
            }
            finally
            {
                rwl.ReleaseWriterLock();
            }
        }

        public void Replace(string partitionKey, string rowKey, T replacementData)
        {
            Tuple<string, string> cacheKey = new Tuple<string, string>(partitionKey, rowKey);


            try
            {
                rwl.AcquireWriterLock(1000);
                // Only overwrites an existing entry; for an absent key nothing is added and no
                // error is raised.
                if (_cache.ContainsKey(cacheKey))
                {
                    _cache[cacheKey] = replacementData;
                }
            }
            finally
            {
                rwl.ReleaseWriterLock();
            }
        }

        public void EmptyCache()
        {
            try
            {
                rwl.AcquireWriterLock(1000);
                _cache.Clear();
            }
            finally
            {
                rwl.ReleaseWriterLock();
            }
        }
    }

    /// <summary>
    /// Cache for the license master entity loaded from the licenseMaster store; changes made
    /// through it stay in memory.
    /// </summary>
    public class LicenseMasterCache : ICacheBase
    {
        /// <summary>
        /// Set only after a successful load and never cleared, so once true it stays true for the
        /// life of the instance.
        /// </summary>
        private bool _isCachePopulated;

        public bool IsCachePopulated
        {
            get { return _isCachePopulated; }
        }

       CacheWorker<LicenseMasterEntity> _cacheWorker = new CacheWorker<LicenseMasterEntity>();

       private Object syncRoot = new Object();

        public LicenseMasterCache()
        {
            // Registers with CacherScheduler as soon as it is built, before any data is loaded.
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
        /// writeToTable is accepted for the interface but not used: the entity is added to memory
        /// only.
        /// </summary>
        public void Insert(object data, bool writeToTable = true)
        {
            _cacheWorker.Insert(data as LicenseMasterEntity);
        }

        /// <summary>
        /// Memory-only replace; writeToTable is not used, and an absent key stays absent.
        /// </summary>
        public void Replace(string partitionKey, string rowKey, object replacementData, bool writeToTable = false)
        {
            _cacheWorker.Replace(partitionKey, rowKey, replacementData as LicenseMasterEntity);
        }

        /// <summary>
        /// Always throws, so entries can never be removed through this cache.
        /// </summary>
        public void DeleteEntry(string partitionKey, string rowKey, bool writeToTable = true)
        {
            throw new Exception("[LicenseMasterCache] DeleteEntry method not implemented");
        }

        #region ICacheBase methods implementation

        public void SyncCache()
        {
            PrilaRiaLogger.Instance.log.Information("[LicenseMasterCache] Sync request received for License Inventory.");
            // Passing force bypasses the already-populated shortcut, so every sync rereads
            // storage.
            if (PopulateCache(true))
                PrilaRiaLogger.Instance.log.Information("[LicenseMasterCache] License Inventory sync successfully completed.");
            else
                PrilaRiaLogger.Instance.log.Information("[LicenseMasterCache] Unable to perform sync for License Inventory.");
        }

        #endregion ICacheBase methods implementation


        public bool PopulateCache(bool force = false)
        {
            PrilaRiaLogger.Instance.log.Information("[LicenseMasterCache] Populating Cache.");
            try
            {
                // This per-instance lock serializes concurrent populates, while the worker's
                // reader/writer lock still guards each individual read and write.
                lock (syncRoot)
                {
                    if (_isCachePopulated && !force)
                        return true;

                    StorageProviderHandler lmsMasterProvider = new StorageProviderHandler("lmsMaster", !force);
                    // Both lookups use the entity type name as partition key. The row key is the
                    // license manager GUID here and the customer id below.
                    var lmsMaster = lmsMasterProvider.GetSingle<LMSMasterEntity>(typeof(LMSMasterEntity).Name, LicenseMgrService.LicenseManagerGUID);

                    if (lmsMaster != null)
                    {
                        StorageProviderHandler licenseMasterProvider = new StorageProviderHandler("licenseMaster", !force);
                        var  licenseMaster = licenseMasterProvider.GetSingle<LicenseMasterEntity>(typeof(LicenseMasterEntity).Name, lmsMaster.CustomerID);
                        // The cache is replaced only when both records are found. If either is
                        // missing, the old contents and flag are kept and the method still returns
                        // true. EmptyCache and Insert take the writer lock separately, so a reader
                        // in between can see an empty cache.
                        if (licenseMaster != null)
                        {
                            _cacheWorker.EmptyCache();
                            _cacheWorker.Insert(licenseMaster);
                            _isCachePopulated = true;
                        }

                    }
                }
            }
            catch (StorageException stEx)
            {
                // Storage errors are reported as a connection problem. Both catch paths log to the
                // event log and the file logger and return false, which SyncCache reports as an
                // unsuccessful sync.
                string exceptionMessage = String.Format("[CacheInit] Cache initialization [LicenseMaster] failed.Unable to connect to the License Inventory.\nSystem Error:\n{0}", stEx.Message);
                Program.EventLogger.WriteToLog(exceptionMessage, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.InitLicenseMasterCacheFail, EventLoggerLib.EventIdType.Error_CheckIn);
                PrilaRiaLogger.Instance.log.Error(exceptionMessage);
                PrilaRiaLogger.Instance.log.Verbose(stEx, "Stack Trace:");
                if (stEx.InnerException != null)
                    PrilaRiaLogger.Instance.log.Verbose(stEx.InnerException, "Inner Exception");
                return false;
            }
            catch (Exception ex)
            {
                string exceptionMessage = String.Format("[CacheInit] Exception during cache initialization [LicenseMaster].\nSystem Error:\n{0}", ex.Message);
                Program.EventLogger.WriteToLog(exceptionMessage, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.InitLicenseMasterCacheFail, EventLoggerLib.EventIdType.Error_CheckIn);
                PrilaRiaLogger.Instance.log.Error(exceptionMessage);
                PrilaRiaLogger.Instance.log.Verbose(ex, "Stack Trace:");
                if (ex.InnerException != null)
                    PrilaRiaLogger.Instance.log.Verbose(ex.InnerException, "Inner Exception");
                return false;
            }

            PrilaRiaLogger.Instance.log.Information("[LicenseMasterCache] Cache populated successfully.");
            return true;
        }

        public object GetAll(string partitionKey)
        {
            return _cacheWorker.GetAll(partitionKey);
        }
    }

    /// <summary>
    /// Same shape as LicenseMasterCache but backed by the licenseMasterAz store. It does not
    /// register with CacherScheduler, and data flows from memory to storage on Insert and
    /// SyncCache.
    /// </summary>
    public class LicenseMasterAzCache : ICacheBase
    {
        private bool _isCachePopulated;

        public bool IsCachePopulated
        {
            get { return _isCachePopulated; }
        }

        CacheWorker<LicenseMasterEntity> _cacheWorker = new CacheWorker<LicenseMasterEntity>();

        private Object syncRoot = new Object();

        public LicenseMasterAzCache()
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

        public object GetAll(string partitionKey)
        {
            return _cacheWorker.GetAll(partitionKey);
        }

        public void Insert(object data, bool writeToTable = true)
        {
            // With writeToTable the store is written first. If that throws, the in-memory insert
            // never runs, so memory does not get ahead of storage.
            if (writeToTable)
            {
                StorageProviderHandler licenseMasterAzProvider = new StorageProviderHandler("licenseMasterAz", false);
                //Insert data to azure table here.
                licenseMasterAzProvider.Insert(data as LicenseMasterEntity);
            }
            _cacheWorker.Insert(data as LicenseMasterEntity);
        }

        public void Replace(string partitionKey, string rowKey, object replacementData, bool writeToTable = true)
        {
            // Always throws; this cache offers no replace.
            throw new Exception("[LicenseMasterAzCache] Method not implemented");
        }

        public void DeleteEntry(string partitionKey, string rowKey, bool writeToTable = true)
        {
            // Always throws; this cache offers no delete.
            throw new Exception("[LicenseMasterAzCache] Method not implemented");
        }

        #region ICacheBase methods implementation

        public void SyncCache()
        {
            PrilaRiaLogger.Instance.log.Information("[LicenseMasterAzCache] Sync request received for License Inventory.", System.Diagnostics.EventLogEntryType.Information, EventLoggerLib.CategoryType.Regular, EventLoggerLib.EventIdType.Error_Write_Registry);
            StorageProviderHandler licenseMasterAzProvider = new StorageProviderHandler("licenseMasterAz", false);

            // Only the first cached entity is pushed, and PopulateCache keeps at most one. With an
            // empty cache nothing is written, yet completion is still logged.
            var cachedEntity = _cacheWorker.GetAll().FirstOrDefault();
            if (cachedEntity != null)
            {
                licenseMasterAzProvider.Replace(cachedEntity.PartitionKey, cachedEntity.RowKey, cachedEntity, true);
            }

            PrilaRiaLogger.Instance.log.Information("[LicenseMasterAzCache] Sync request for License Inventory completed successfully.", System.Diagnostics.EventLogEntryType.Information, EventLoggerLib.CategoryType.Regular, EventLoggerLib.EventIdType.Error_Write_Registry);

        }

        #endregion ICacheBase methods implementation


        public bool PopulateCache(bool force = false)
        {
            PrilaRiaLogger.Instance.log.Information("[LicenseMasterAzCache] Populating Cache.");
            try
            {
                lock (syncRoot)
                {
                    // Unlike LicenseMasterCache, force does not bypass this check. Once populated,
                    // later calls return true at once, and only the flag handed to each handler
                    // depends on force.
                    if (_isCachePopulated)
                        return true;

                    StorageProviderHandler lmsMasterProvider = new StorageProviderHandler("lmsMaster", !force);
                    var lmsMaster = lmsMasterProvider.GetSingle<LMSMasterEntity>(typeof(LMSMasterEntity).Name, LicenseMgrService.LicenseManagerGUID);

                    if (lmsMaster != null)
                    {
                        // The LMS master record comes from the lmsMaster store, but the license
                        // record from licenseMasterAz.
                        StorageProviderHandler licenseMasterProvider = new StorageProviderHandler("licenseMasterAz", !force);
                        var licenseMaster = licenseMasterProvider.GetSingle<LicenseMasterEntity>(typeof(LicenseMasterEntity).Name, lmsMaster.CustomerID);
                        if (licenseMaster != null)
                        {
                            _cacheWorker.EmptyCache();
                            _cacheWorker.Insert(licenseMaster);
                            _isCachePopulated = true;
                        }

                    }
                }
            }
            catch (StorageException stEx)
            {
                // Failure handling matches LicenseMasterCache: log to both loggers and return
                // false, with the lock released as the exception leaves the lock block.
                string exceptionMessage = String.Format("[CacheInit] Cache initialization [LicenseMasterAz] failed.Unable to connect to the License Inventory.\nSystem Error:\n{0}", stEx.Message);
                Program.EventLogger.WriteToLog(exceptionMessage, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.InitLicenseMasterCacheFail, EventLoggerLib.EventIdType.Error_CheckIn);
                PrilaRiaLogger.Instance.log.Error(exceptionMessage);
                PrilaRiaLogger.Instance.log.Verbose(stEx, "Stack Trace:");
                if (stEx.InnerException != null)
                    PrilaRiaLogger.Instance.log.Verbose(stEx.InnerException, "Inner Exception");
                return false;
            }
            catch (Exception ex)
            {
                string exceptionMessage = String.Format("[CacheInit] Exception during cache initialization [LicenseMasterAz].\nSystem Error:\n{0}", ex.Message);
                Program.EventLogger.WriteToLog(exceptionMessage, System.Diagnostics.EventLogEntryType.Error, EventLoggerLib.CategoryType.InitLicenseMasterCacheFail, EventLoggerLib.EventIdType.Error_CheckIn);
                PrilaRiaLogger.Instance.log.Error(exceptionMessage);
                PrilaRiaLogger.Instance.log.Verbose(ex, "Stack Trace:");
                if (ex.InnerException != null)
                    PrilaRiaLogger.Instance.log.Verbose(ex.InnerException, "Inner Exception");
                return false;
            }

            PrilaRiaLogger.Instance.log.Information("[LicenseMasterAzCache] Cache populated successfully.");
            return true;
        }
    }
}
