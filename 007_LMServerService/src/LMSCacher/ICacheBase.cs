/*
 * Contract for each cache the scheduler holds. It reads by partition and row key, and its insert,
 * replace and delete calls take a writeToTable flag that defaults to true. It also has SyncCache
 * and PopulateCache hooks.
 */
namespace LMServerService.LMSCacher
{
    public interface ICacheBase
    {
        bool IsCachePopulated
        {
            get;
        }

        object GetSingle(string partitionKey, string rowKey);
        object GetAll();
        object GetAll(string partitionKey);
        void Insert(object data, bool writeToTable = true);

        void Replace(string partitionKey, string rowKey, object replacementData, bool writeToTable = true);
        void DeleteEntry(string partitionKey, string rowKey, bool writeToTable = true);

        void SyncCache();
        bool PopulateCache(bool force = false);
    }
}
