/*
 * Implements IRepository against one Azure table named at construction. The constructor builds a
 * table client in one of two ways. In test mode it uses the connection string from the credential
 * factory. Otherwise it uses the production account URL with that table's SAS token. If getting
 * the table reference throws outside test mode, it retries once after forcing the tokens to be
 * refetched. The operations below all run synchronously against that single table reference.
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;
using StorageProvider.Repository;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AzureTSProviderLib
{
    public partial class AzureTSProvider : IRepository
    {
        /// <summary>
        /// Assigned only by the constructor, and every operation targets it.
        /// </summary>
        private CloudTable table { get; set; }

        public AzureTSProvider(string TableName)
        {
            CloudTableClient tableClient = null;

            if (AzStorageCredFactory.Instance.UseTestTablesForLicense())
            {
                // Test mode skips SAS tokens entirely, and a missing
                // GFC_TEST_TABLE_CONNECTION_STRING makes Parse fail.
                tableClient = CloudStorageAccount.Parse(AzStorageCredFactory.Instance.TestTableConnectionString).CreateCloudTableClient();
            }
            else
            {
                StorageUri tableURI = new StorageUri(new Uri(AzStorageCredFactory.Instance.AccountURL));

                if (string.IsNullOrWhiteSpace(tableURI.ToString()))
                    throw new Exception("TableURI is null.");

                // Throws if the token server returned no entry for the lowercased table name.
                tableClient = new CloudTableClient(tableURI, AzStorageCredFactory.Instance.GetAzureTableSasCreds(TableName));
            }

            try
            {
                table = tableClient.GetTableReference(TableName);
            }
            catch
            {
                // In test mode the original exception is rethrown unchanged; otherwise one retry
                // with refreshed tokens runs, and a second failure propagates to the caller.
                if (AzStorageCredFactory.Instance.UseTestTablesForLicense())
                {
                    throw;
                }
                else
                {
                    //If an exception was thrown when attempting to execute with the SASToken,
                    //refetch the SASTokens from the function app and retry.

                    StorageUri tableURI = new StorageUri(new Uri(AzStorageCredFactory.Instance.AccountURL));

                    tableClient = null;
                    // Passing true forces a new post to the function app, which replaces the whole
                    // token cache before the lookup.
                    tableClient = new CloudTableClient(tableURI, AzStorageCredFactory.Instance.GetAzureTableSasCreds(TableName, true));

                    table = tableClient.GetTableReference(TableName);
                }
            }
        }

        public void Insert<T>(T data) where T : TableEntity
        {
            // Table storage rejects an Insert when an entity with the same PartitionKey and RowKey
            // already exists.
            TableOperation agentOperation = TableOperation.Insert(data);
            table.Execute(agentOperation);
        }

        public void InsertBatch<T>(List<T> data) where T : TableEntity
        {
            TableBatchOperation operations = new TableBatchOperation();

            foreach (T item in data)
            {
                operations.Insert(item);
            }

            // Sent as one entity group transaction, so Azure requires all items to share a
            // partition key and limits the batch to 100 operations; it succeeds or fails as a
            // whole.
            table.ExecuteBatch(operations);
        }

        public IList<T> GetAll<T>(string partitionKey) where T : TableEntity, new()
        {
            // Builds the filter PartitionKey eq '<partitionKey>'; ToList pulls every matching
            // entity into memory.
            TableQuery<T> query = new TableQuery<T>().Where(TableQuery.GenerateFilterCondition("PartitionKey", "eq", partitionKey));

            return table.ExecuteQuery(query).Select(entity => entity).ToList();
        }

        public void DeleteTable()
        {
            // Removes the whole table, not single entries, and does nothing if the table does not
            // exist.
            table.DeleteIfExists();
        }
    }
}
