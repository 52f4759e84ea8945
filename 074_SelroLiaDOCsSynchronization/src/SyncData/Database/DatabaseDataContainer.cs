/*
 * Base for write containers that stage rows in memory before they reach a database, all sharing
 * one DynamicDataSet whose capacity is the write packet size. Reference and relation lookups first
 * read the database schema, then fetch or create the in-memory table for the target, so repeated
 * lookups reuse the same table. Relation tables are created on first use with only the master and
 * slave key columns and carry type info, key and column tags. Cell writes run the reference's
 * BeforeSet behaviors, mark the item as set, then resolve the value and store it in a column
 * writer at the given row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Synchronization.Database;
using SelroLia.DOCs.Synchronization.SyncData.Containers;
using SelroLia.DOCs.Synchronization.SyncData.Engine;
using SelroLia.DOCs.SqlMapper;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.SyncData.Model;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
    internal abstract class DatabaseDataContainer : WriteDataContainer
    {
        protected DatabaseDataContainer(SyncDataProvider dataProvider, DatabaseAdapter database)
            : base(dataProvider)
        {
            Database = database;
            // The shared set's capacity comes from WritePacketSize, so every table staged by this
            // container belongs to the same packet.
            DataSet = new DynamicDataSet()
            {
                Capacity = dataProvider.Settings.WritePacketSize,
            };
        }

        public DatabaseAdapter Database { get; }

        public DynamicDataSet DataSet { get; }

        /// <summary>
        /// The token is taken from the reference's own provider, not this container's. onlyKeys is
        /// passed unchanged to both the main table load and the hierarchy table load.
        /// </summary>
        protected async ValueTask<DatabaseReferenceData> GetReferenceTableAsync(SyncDataReferenceInfo dataReferenceInfo, bool onlyKeys = false)
        {
            CancellationToken cancellationToken = dataReferenceInfo.DataProvider.Token;
            DatabaseInfo schema = await Database.GetSchemaAsync(cancellationToken).ConfigureAwait(false);
            (DynamicDataTable dataTable, TableInfo table) = await DatabaseWriteHelper.GetTableAsync(Database, DataSet, dataReferenceInfo, schema, onlyKeys).ConfigureAwait(false);

            DynamicDataTable hierarchyDataTable = null;
            TableInfo hierarchyTable = null;
            // Only a complex hierarchy has its own table. Otherwise both hierarchy values stay
            // null, and DatabaseReferenceData then leaves its hierarchy data unset.
            if (dataReferenceInfo.DataHierarchyInfo is SyncDataComplexHierarchyInfo dataHierarchyInfo)
            {
                (hierarchyDataTable, hierarchyTable) = await DatabaseWriteHelper.GetTableAsync(Database, DataSet, dataHierarchyInfo, schema, onlyKeys).ConfigureAwait(false);
            }

            return new DatabaseReferenceData(dataReferenceInfo, dataTable, table, hierarchyDataTable, hierarchyTable);
        }

        protected async ValueTask<(DynamicDataTable DataTable, TableInfo Table)> GetRelationTableAsync(SyncDataRelationInfo dataRelationInfo)
        {
            // A missing, non-string or empty receiver key yields (null, null), so callers must
            // check both parts before use.
            if (!(dataRelationInfo.ReceiverKey is string tableName) || tableName.Length == 0)
            {
                return (null, null);
            }

            CancellationToken cancellationToken = DataProvider.Token;
            DatabaseInfo schema = await Database.GetSchemaAsync(cancellationToken).ConfigureAwait(false);
            // A table absent from the schema also yields (null, null) rather than an error.
            TableInfo table = schema.FindTable(tableName);
            if (table == null)
            {
                return (null, null);
            }

            // Looking the table up by schema name first means only the first call builds columns
            // and tags, and later calls share that table.
            DynamicDataTable dataTable = DataSet.Find(table.Name);
            if (dataTable == null)
            {
                // Key fields that the table lacks are skipped, so the new table may end up with
                // two, one or zero columns.
                List<FieldInfo> fields = new List<FieldInfo>(2);
                if (table.TryGetField(dataRelationInfo.MasterKey, out FieldInfo fieldInfo))
                {
                    fields.Add(fieldInfo);
                }

                if (table.TryGetField(dataRelationInfo.SlaveKey, out fieldInfo))
                {
                    fields.Add(fieldInfo);
                }

                dataTable = DataSet.AddTable(table.Name, fields.Count);
                foreach (FieldInfo field in fields)
                {
                    dataTable.AddColumn(field.Name, field.Type.GetLanguageType(), field.Nullable);
                }

                // Columns gets its own copy of the key set, so adding columns later does not
                // change the Keys tag.
                HashSet<string> keys = fields.Select(f => f.Name).ToHashSet();

                TableMapping tableMapping = new TableMapping(dataTable, table.Name, keys);
                dataTable.Tags["TypeInfo"] = new DatabaseTypeInfo(table, tableMapping);
                dataTable.Tags["Keys"] = keys;
                dataTable.Tags["Columns"] = new HashSet<string>(keys);
            }

            return (dataTable, table);
        }

        /// <summary>
        /// BeforeSet runs before IsSet is raised and before the value is read, so behaviors can
        /// affect the value that gets written.
        /// </summary>
        protected static ValueTask WriteCellAsync(SyncDataParameter dataParameter, object owner, DataColumnWriter columnWriter, int row)
        {
            dataParameter.DataReferenceInfo.BehaviorsProcessor.BeforeSet(dataParameter);
            dataParameter.IsSet = true;

            return WriteParameterCellAsync(dataParameter, owner, columnWriter, row);
        }

        protected static ValueTask WriteCellAsync(SyncDataRelation dataRelation, object owner, DataColumnWriter columnWriter, int row)
        {
            dataRelation.DataRelationInfo.DataReferenceInfo.BehaviorsProcessor.BeforeSet(dataRelation);
            dataRelation.IsSet = true;

            // IsSet is already true here, yet with zero or several related objects no cell is
            // written at all.
            if (dataRelation.ValueObjects.Count != 1)
            {
                return new ValueTask();
            }

            // The cell receives the identifier parameter value of the single related object, not
            // the relation itself.
            SyncDataParameter dataParameter = dataRelation.ValueObjects[0].IdentificatorParameter;
            if (dataParameter == null)
            {
                return new ValueTask();
            }

            return WriteParameterCellAsync(dataParameter, owner, columnWriter, row);
        }

        private static async ValueTask WriteParameterCellAsync(SyncDataParameter dataParameter, object owner, DataColumnWriter columnWriter, int row)
        {
            object value = await SyncDataParameterHelper.GetValueAsync(dataParameter, owner, null).ConfigureAwait(false);
            columnWriter.SetValue(row, value);
        }
    }
}
