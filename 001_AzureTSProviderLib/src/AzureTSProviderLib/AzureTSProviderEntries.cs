/*
 * Typed single-entity helpers over the class's table: GetSingle reads one entity by its keys, and
 * Replace and DeleteEntry look the entity up first so they act only on a row that exists, doing
 * nothing when it is absent.
 */
using Microsoft.WindowsAzure.Storage.Table;

namespace AzureTSProviderLib
{
    public partial class AzureTSProvider
    {
        public T GetSingle<T>(string partitionKey, string rowKey) where T : TableEntity
        {
            TableResult result = table.Execute(TableOperation.Retrieve<T>(partitionKey, rowKey));
            // The as-cast yields null when no row matched, which the other methods treat as
            // absent.
            return result.Result as T;
        }

        public void Replace<T>(string paritionKey, string rowKey, T replacementData, bool insertOrReplace) where T : TableEntity
        {
            replacementData.PartitionKey = paritionKey;
            replacementData.RowKey = rowKey;

            if (insertOrReplace)
            {
                table.Execute(TableOperation.InsertOrReplace(replacementData));
                return;
            }

            T existing = GetSingle<T>(paritionKey, rowKey);
            if (existing == null)
                return;

            // Carrying the stored ETag makes the Replace conditional on the row being unchanged
            // since it was read.
            replacementData.ETag = existing.ETag;
            table.Execute(TableOperation.Replace(replacementData));
        }

        public void DeleteEntry<T>(string partitionKey, string rowKey) where T : TableEntity
        {
            T existing = GetSingle<T>(partitionKey, rowKey);
            if (existing == null)
                return;

            table.Execute(TableOperation.Delete(existing));
        }
    }
}
