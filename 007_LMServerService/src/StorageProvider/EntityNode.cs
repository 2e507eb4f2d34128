using System.Collections.Generic;

namespace LMServerService.StorageProvider
{
    /// <summary>
    /// The content of one table file of the BSON file store: all entities of the table.
    /// </summary>
    public class EntityNode<T>
    {
        public List<T> entities = new List<T>();
    }
}
