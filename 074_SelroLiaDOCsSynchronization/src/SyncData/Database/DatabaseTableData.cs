/*
 * Holds the state for one staged table: the table, its schema, column writers and the list of
 * database objects. The list is kept in the table's "Objects" tag, so every instance built over
 * the same DynamicDataTable shares it. Create picks a subtype with a key lookup when the table has
 * key columns, and otherwise the plain type, whose Find never matches.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Synchronization.Database;
using SelroLia.DOCs.Synchronization.SyncData;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
    internal class DatabaseTableData
    {
        public DatabaseTableData(DynamicDataTable dataTable, TableInfo table, int capacity)
        {
            DataTable = dataTable ?? throw new ArgumentNullException(nameof(dataTable));
            Table = table ?? throw new ArgumentNullException(nameof(table));
            ColumnWriters = DataColumnWriters.Create(dataTable);
            // An existing list in the tag is reused, so capacity only takes effect when the list
            // is first created.
            if (!dataTable.Tags.TryGetValue("Objects", out object objects) || !(objects is List<DatabaseObject> list))
            {
                dataTable.Tags["Objects"] = list = new List<DatabaseObject>(capacity);
            }

            Objects = list;
        }

        public static DatabaseTableData Create(SyncDataReferenceInfo dataReferenceInfo, DynamicDataTable dataTable, TableInfo table, int capacity)
        {
            if (dataReferenceInfo is null)
            {
                throw new ArgumentNullException(nameof(dataReferenceInfo));
            }

            // A non-empty "Keys" tag decides whether objects can be looked up by identifier.
            if (dataTable.Tags["Keys"] is HashSet<string> keys && keys.Count > 0)
            {
                SyncDataParameterInfo[] parameterInfos = dataReferenceInfo.Processor.GetIdDataParameterInfos();
                // Exactly one id parameter gives the single-key variant. Any other count,
                // including zero, goes to the multiple-key variant.
                if (parameterInfos.Length == 1)
                {
                    return new SingleDatabaseTableData(dataTable, table, capacity, dataReferenceInfo, parameterInfos[0]);
                }

                return new MultipleDatabaseTableData(dataTable, table, capacity, dataReferenceInfo, parameterInfos);
            }

            return new DatabaseTableData(dataTable, table, capacity);
        }

        public DynamicDataTable DataTable { get; }

        public TableInfo Table { get; }

        public List<DataColumnWriter> ColumnWriters { get; }

        public List<DatabaseObject> Objects { get; }

        public virtual void Add(DatabaseObject databaseObject)
        {
            Objects.Add(databaseObject);
        }

        /// <summary>
        /// Without key columns there is no lookup, so every search misses.
        /// </summary>
        public virtual DatabaseObject Find(SyncDataObject dataObject)
        {
            return null;
        }

        /// <summary>
        /// This clears the shared tag list as well, so other instances over the same table see it
        /// empty.
        /// </summary>
        public virtual void Clear()
        {
            Objects.Clear();
        }

        public sealed override string ToString() => DataTable.Name;
    }
}
