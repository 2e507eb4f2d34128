/*
 * Declares table-storage operations keyed by partition key and row key: single and batch insert,
 * reading a partition or one entity, replace, and delete. Every entity type must derive from
 * TableEntity.
 */
using Microsoft.WindowsAzure.Storage.Table;
using System.Collections.Generic;

namespace StorageProvider.Repository
{
    public interface IRepository
    {
        void Insert<T>(T entity) where T : TableEntity;
        void InsertBatch<T>(List<T> entities) where T : TableEntity;
        /// <summary>
        /// The new() constraint lets query results be materialized as fresh instances of T.
        /// </summary>
        IList<T> GetAll<T>(string partitionKey) where T : TableEntity, new();
        T GetSingle<T>(string partitionKey, string rowKey) where T : TableEntity;
        void Replace<T>(string paritionKey, string rowKey, T replacementData, bool insertOrReplace) where T : TableEntity;
        void DeleteEntry<T>(string partitionKey, string rowKey) where T : TableEntity;
    }
}
