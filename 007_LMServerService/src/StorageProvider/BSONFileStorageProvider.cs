/*
 * Keeps table entities in one BSON file per table name, in an OfflineInventory folder under the
 * application's base directory. Every read deserializes the whole file into an EntityNode and
 * filters its entity list in memory. Every write reads the whole file, changes the list and
 * rewrites the file, all inside one lock. Before a rewrite, the existing file is copied to a .bak
 * file, and that copy is deleted once the new file has been written.
 */
using Microsoft.WindowsAzure.Storage.Table;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using StorageProvider.Repository;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;

namespace LMServerService.StorageProvider
{
    internal class BSONFileStorageProvider : IRepository
    {
        private string _fileStorageDir = "OfflineInventory";
        private string _filePath = string.Empty;
        /// <summary>
        /// The lock is static, so every instance shares it, whatever table it serves. Monitor locks
        /// are reentrant, so a write method can call Deserialize or Insert while it already holds
        /// this lock.
        /// </summary>
        private static readonly object _fileLock = new object();

        public BSONFileStorageProvider(string tableName)
        {
            var workingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            if (!Directory.Exists(workingDirectory + "\\" + _fileStorageDir))
            {
                Directory.CreateDirectory(workingDirectory + "\\" + _fileStorageDir);
            }

            // The file name is the table name, with no extension added.
            _filePath = workingDirectory + "\\" + _fileStorageDir + "\\" + tableName;
        }

        private EntityNode<TEntity> Deserialize<TEntity>() where TEntity : TableEntity
        {
            var returnObject = new EntityNode<TEntity>();

            lock (_fileLock)
            {
                // A table that has never been written reads as a freshly constructed EntityNode.
                if (!File.Exists(_filePath))
                    return returnObject;

                using (BsonDataReader reader = new BsonDataReader(File.Open(_filePath, FileMode.Open)))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    returnObject = (EntityNode<TEntity>)serializer.Deserialize(reader, typeof(EntityNode<TEntity>));
                    reader.Close();
                }
            }

            return returnObject;
        }

        /// <summary>
        /// Serialize takes no lock itself. Each caller holds _fileLock across the whole
        /// read-modify-write so that two writers cannot lose each other's changes.
        /// </summary>
        private void Serialize<TEntity>(EntityNode<TEntity> nodeToSerialize) where TEntity : TableEntity
        {
            if (File.Exists(_filePath))
            {
                //Preserve a backup
                File.Copy(_filePath, _filePath + ".bak", true);
            }

            // FileMode.Create truncates the file or creates it, so the file holds only the node
            // written now.
            using (BsonDataWriter writer = new BsonDataWriter(File.Open(_filePath, FileMode.Create)))
            {
                JsonSerializer serializer = new JsonSerializer();
                serializer.Serialize(writer, nodeToSerialize);
                writer?.Close();
            }

            // This line is reached only after the write completes. If serialization throws, the
            // .bak copy of the previous contents stays on disk.
            File.Delete(_filePath + ".bak");
        }

        public IList<T> GetAll<T>(string partitionKey) where T : TableEntity, new()
        {
            EntityNode<T> _query = Deserialize<T>();

            return _query.entities.Where(x => x.PartitionKey.Equals(partitionKey)).ToList();
        }

        public T GetSingle<T>(string partitionKey, string rowKey) where T : TableEntity
        {
            EntityNode<T> _query = Deserialize<T>();

            // Returns default (null) when no entity has both keys.
            return _query.entities.FirstOrDefault(x => x.PartitionKey.Equals(partitionKey) && x.RowKey.Equals(rowKey));
        }

        public void Insert<T>(T entity) where T : TableEntity
        {
            lock (_fileLock)
            {
                // Insert does not check for an existing key, so the same partition/row key pair
                // can be stored more than once. GetSingle and Replace then act on the first match.
                EntityNode<T> _query = Deserialize<T>();
                _query.entities.Add(entity);

                Serialize<T>(_query);
            }
        }

        public void Replace<T>(string paritionKey, string rowKey, T replacementData, bool insertOrReplace) where T : TableEntity
        {
            lock (_fileLock)
            {
                EntityNode<T> _query = Deserialize<T>();

                var toBeReplaced = _query.entities.FirstOrDefault(i => i.PartitionKey.Equals(paritionKey) && i.RowKey.Equals(rowKey));
                if (toBeReplaced != null)
                {
                    //get the index of the record to be replaced and replace it with replacementData
                    var i = _query.entities.IndexOf(toBeReplaced);
                    // Replace swaps the entity in place, which keeps its position in the stored
                    // list.
                    if (i != -1)
                        _query.entities[i] = replacementData;

                    Serialize<T>(_query);
                }
                else
                {
                    // Insert runs while this thread already holds _fileLock, and it reads the file
                    // again before appending.
                    if (insertOrReplace)
                        Insert(replacementData);
                }
            }
        }

        public void DeleteEntry<T>(string partitionKey, string rowKey) where T : TableEntity
        {
            lock (_fileLock)
            {
                EntityNode<T> _query = Deserialize<T>();

                // The file is rewritten only if at least one entity was removed.
                if (_query != null)
                    if (_query.entities.RemoveAll(x => x.PartitionKey == partitionKey && x.RowKey == rowKey) > 0)
                        Serialize<T>(_query);
            }
        }

        public void InsertBatch<T>(List<T> entities) where T : TableEntity
        {
            lock (_fileLock)
            {
                EntityNode<T> _query = Deserialize<T>();

                _query.entities.AddRange(entities);

                Serialize<T>(_query);
            }
        }
    }
}
