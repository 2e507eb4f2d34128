/*
 * Chooses storage backends from app settings, then routes repository calls to them. The BSON file
 * store is primary and the Azure table provider is secondary. Reads use the primary when it
 * exists, otherwise the secondary. Writes go to the primary first, then to the secondary. A
 * secondary failure is logged and swallowed when the file store exists, and rethrown otherwise.
 */
using LMServerService.Logger;
using Microsoft.WindowsAzure.Storage.Table;
using StorageProvider.Repository;
using System;
using System.Collections.Generic;
using System.Configuration;

namespace LMServerService.StorageProvider
{
    internal class StorageProviderHandler
    {
        IRepository _primaryStorage = null;
        IRepository _secondaryStorage = null;

        /// <summary>
        /// After the constructor returns, at least one backend is set. Disabling Azure forces the
        /// file store on, and if the file store is off, an Azure setup failure is rethrown.
        /// </summary>
        public StorageProviderHandler(string tableName, bool isPopulateCache = false)
        {
            bool isFileStorageDisabled = false;
            bool isAzureStorageDisabled = false;

            var disableAzureStorage = ConfigurationManager.AppSettings["DisableAzureStorage"];
            // Only the text "true" (in any case) disables Azure. A missing, empty or other value
            // leaves it enabled.
            if (!String.IsNullOrWhiteSpace(disableAzureStorage) && disableAzureStorage.ToLower().Equals("true"))
                isAzureStorageDisabled = true;

            // DisableFileStorage is read only when Azure is enabled. With both settings "true",
            // the file store stays on and Azure is off.
            if (!isAzureStorageDisabled)
            {
                var disableFileStorage = ConfigurationManager.AppSettings["DisableFileStorage"];
                if (!String.IsNullOrWhiteSpace(disableFileStorage) && disableFileStorage.ToLower().Equals("true"))
                    isFileStorageDisabled = true;
            }

            if (!isFileStorageDisabled)
                _primaryStorage = new BSONFileStorageProvider(tableName);

            if (!isAzureStorageDisabled)
            {
                // For a cache-populating call with the file store available, Azure is skipped, so
                // the handler works on the file alone. With isPopulateCache true and the file
                // store disabled, Azure is still created because it is the only backend.
                if (!isPopulateCache || isFileStorageDisabled)
                {
                    try
                    {
                        _secondaryStorage = new AzureTSProviderLib.AzureTSProvider(tableName);
                    }
                    catch (Exception ex)
                    {
                        // With a file store to fall back on, an Azure setup failure only leaves
                        // _secondaryStorage null.
                        if (_primaryStorage != null)
                        {
                            PrilaRiaLogger.Instance.log.Error("[StorageProviderHandler] Error intializing azure license inventory. Details: {0}", ex.Message);
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                else
                {
                    PrilaRiaLogger.Instance.log.Information("[StorageProviderHandler] FileStorage: Enabled. AzureStorage:Enabled. Populate Cache call, ignoring azure storage init!!");
                }
            }
        }

        public IList<T> GetAll<T>(string partitionKey) where T : TableEntity, new()
        {
            // Reads never combine the two backends. Azure answers only when the file store is
            // disabled.
            if (_primaryStorage != null)
                return _primaryStorage.GetAll<T>(partitionKey);
            else
                return _secondaryStorage.GetAll<T>(partitionKey);
        }

        public T GetSingle<T>(string partitionKey, string rowKey) where T : TableEntity
        {
            if (_primaryStorage != null)
                return _primaryStorage.GetSingle<T>(partitionKey, rowKey);
            else
                return _secondaryStorage.GetSingle<T>(partitionKey, rowKey);
        }

        public void Insert<T>(T entity) where T : TableEntity
        {
            // An exception from the file store propagates right away, so the Azure insert is not
            // attempted.
            if (_primaryStorage != null)
                _primaryStorage.Insert(entity);

            if (_secondaryStorage != null)
            {
                try
                {
                    _secondaryStorage.Insert(entity);
                }
                catch (Exception ex)
                {
                    // The secondary's exception is swallowed only when the primary exists and has
                    // already applied the write. Its inner exception is logged separately.
                    if (_primaryStorage != null)
                    {
                        PrilaRiaLogger.Instance.log.Error("[StorageProviderHandler] Error inserting data to azure license inventory. Details: {0}", ex.Message);
                        if (ex.InnerException != null) PrilaRiaLogger.Instance.log.Error(ex.InnerException, "Inner Exception:");
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same primary-then-secondary order and error handling as Insert, for a whole
        /// list of entities.
        /// </summary>
        public void InsertBatch<T>(List<T> entities) where T : TableEntity
        {
            if (_primaryStorage != null)
                _primaryStorage.InsertBatch(entities);

            if (_secondaryStorage != null)
            {
                try
                {
                    _secondaryStorage.InsertBatch(entities);
                }
                catch (Exception ex)
                {
                    if (_primaryStorage != null)
                    {
                        PrilaRiaLogger.Instance.log.Error("[StorageProviderHandler] Error inserting batch data to azure license inventory. Details: {0}", ex.Message);
                        if (ex.InnerException != null) PrilaRiaLogger.Instance.log.Error(ex.InnerException, "Inner Exception:");
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        public void Replace<T>(string paritionKey, string rowKey, T replacementData, bool insertOrReplace) where T : TableEntity
        {
            // insertOrReplace is passed to both backends, so a missing key is added in each one
            // when it is true.
            if (_primaryStorage != null)
                _primaryStorage.Replace<T>(paritionKey, rowKey, replacementData, insertOrReplace);

            if (_secondaryStorage != null)
            {
                try
                {
                    _secondaryStorage.Replace(paritionKey, rowKey, replacementData, insertOrReplace);
                }
                catch (Exception ex)
                {
                    if (_primaryStorage != null)
                    {
                        PrilaRiaLogger.Instance.log.Error("[StorageProviderHandler] Error updating data to azure license inventory. Details: {0}", ex.Message);
                        if (ex.InnerException != null) PrilaRiaLogger.Instance.log.Error(ex.InnerException, "Inner Exception:");
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        public void DeleteEntry<T>(string partitionKey, string rowKey) where T : TableEntity
        {
            // Deletes from the file store first. A file store failure stops the call before Azure
            // is tried.
            if (_primaryStorage != null)
                _primaryStorage.DeleteEntry<T>(partitionKey, rowKey);

            if (_secondaryStorage != null)
            {
                try
                {
                    _secondaryStorage.DeleteEntry<T>(partitionKey, rowKey);
                }
                catch (Exception ex)
                {
                    if (_primaryStorage != null)
                    {
                        PrilaRiaLogger.Instance.log.Error("[StorageProviderHandler] Error deleting data from azure license inventory. Details: {0}", ex.Message);
                        if (ex.InnerException != null) PrilaRiaLogger.Instance.log.Error(ex.InnerException, "Inner Exception:");
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }
    }
}
