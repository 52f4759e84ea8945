/*
 * Adds identifier lookup on top of the object list. Each added object goes into both the list and
 * the map through Append, and Find computes the object's id value with the reference processor and
 * reads it from the map.
 */
using SelroLia.DOCs.Synchronization.Database;
using SelroLia.DOCs.Synchronization.SyncData.Engine;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
    internal abstract class DatabaseTableDataWithMap : DatabaseTableData
    {
        private readonly ReferenceProcessor _processor;

        protected DatabaseTableDataWithMap(DynamicDataTable dataTable, TableInfo table, int capacity,
            SyncDataReferenceInfo dataReferenceInfo, IDataObjectsMap<DatabaseObject> objectsMap)
            : base(dataTable, table, capacity)
        {
            ObjectsMap = objectsMap;
            _processor = dataReferenceInfo.Processor;
            // Objects already in the shared list are replayed into the map. Append runs here,
            // before any derived constructor body, so overrides may only use state set before
            // that.
            foreach (DatabaseObject databaseObject in Objects)
            {
                Append(databaseObject);
            }
        }

        public IDataObjectsMap<DatabaseObject> ObjectsMap { get; }

        public override void Add(DatabaseObject databaseObject)
        {
            base.Add(databaseObject);
            Append(databaseObject);
        }

        public sealed override DatabaseObject Find(SyncDataObject dataObject)
        {
            object key = _processor.GetIdValue(dataObject);
            return ObjectsMap.Get(key);
        }

        /// <summary>
        /// List and map are cleared together so that lookups never return objects removed from the
        /// list.
        /// </summary>
        public sealed override void Clear()
        {
            base.Clear();
            ((IDataObjectsMap)ObjectsMap).Clear();
        }

        /// <summary>
        /// Derived types decide how an object's key goes into the map.
        /// </summary>
        protected abstract void Append(DatabaseObject databaseObject);
    }
}
