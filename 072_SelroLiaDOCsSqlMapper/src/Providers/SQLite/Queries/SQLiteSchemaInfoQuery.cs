using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite.Queries
{
    internal sealed class SQLiteSchemaInfoQuery : SchemaInfoQuery
    {
		#region Конструкторы

		public SQLiteSchemaInfoQuery(Database database) : base(database) { }

        #endregion

        #region Защищенные методы

        // -------------------------------------------------------------------------------------------------------------
        protected override bool CanAddTable(DatabaseInfo schema, string tableSchema, string tableName, string tableType)
        {
            // sqlite_sequence is the internal table SQLite keeps for AUTOINCREMENT counters, so it
            // is skipped by name, ignoring case.
            return !tableName.Equals("sqlite_sequence", StringComparison.OrdinalIgnoreCase);
        }
        protected override bool CanAddField(string fieldName, string columnTableSchema, string tableSchema)
        {
            return true;
        }
        protected override string GetIndexesSql(DatabaseInfo schema)
        {
            var builder = CacheStringBuilder.GetBuilder();

            // Enabled is always true and Clustered is true only for the index SQLite created for a
            // primary key (origin 'pk').
            builder.Append(
                    @"
SELECT
  m.tbl_name AS ""TableName"",
  il.name AS ""IndexName"",
  TRUE AS ""Enabled"",
  il.[unique] AS ""Unique"",
  il.origin = 'pk' AS ""Clustered""
FROM sqlite_master AS m,
  pragma_index_list(m.name) AS il
WHERE
  m.type = 'table'
  and m.tbl_name IN (")
                ;
            // With no tables in the schema this yields "IN ()", so no index rows are returned.
            BuildTables(builder, schema);
            builder
                .Append(')')
                ;

            return CacheStringBuilder.GetString(builder);
        }
        protected override string GetIndexColumnsSql(DatabaseInfo schema)
        {
            var builder = CacheStringBuilder.GetBuilder();

            builder.Append(
                    @"
SELECT
  il.name AS ""IndexName"",
  ii.name AS ""ColumnName"",
  false AS ""Included"",
  true AS ""Ascending""
FROM sqlite_master AS m,
  pragma_index_list(m.name) AS il,
  pragma_index_info(il.name) AS ii
WHERE
  m.type = 'table'
  and m.tbl_name IN (")
                ;
            BuildTables(builder, schema);
            builder
                .Append(')')
                ;

            return CacheStringBuilder.GetString(builder);
        }

        /// <summary>
        /// Writes a comma-separated list of quoted table names; for tables A and B the output is
        /// 'A', 'B'. The first flag keeps the separator off the first item.
        /// </summary>
        private static void BuildTables(StringBuilder builder, DatabaseInfo schema)
        {
            var first = true;

            foreach (var table in schema.Tables)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    builder.Append(", ");
                }

                builder.Append('\'').Append(table.Name).Append('\'');
            }
        }
        protected override void AppendTables(DatabaseInfo schema, Dictionary<string, List<DataRow>> dataRowsMap, DataColumn fieldTableSchemaColumn, DataColumn fieldNameColumn, DataColumn fieldTypeColumn, DataColumn fieldNullableColumn, DataColumn fieldSizeColumn, DataColumn fieldPrecisionColumn)
        {
            base.AppendTables(schema, dataRowsMap, fieldTableSchemaColumn, fieldNameColumn, fieldTypeColumn, fieldNullableColumn, fieldSizeColumn, fieldPrecisionColumn);

            DataTable views = Database.Executor.GetSchema("Views");

            // Returning before the column is added leaves an empty views table unchanged.
            if (views.Rows.Count == 0)
            {
                return;
            }

            DataColumn tableSchemaColumn = views.Columns["TABLE_SCHEMA"];
            DataColumn tableNameColumn = views.Columns["TABLE_NAME"];

            // The column takes the base's table-type name so the shared overload reads it like a
            // table row. Its default value fills the rows already loaded, so every view is typed
            // VIEW.
            var tableTypeColumn = new DataColumn(GetTableTypeName()) { DefaultValue = "VIEW" };

            views.Columns.Add(tableTypeColumn);

            AppendTables(schema, views, dataRowsMap, tableSchemaColumn, tableNameColumn, tableTypeColumn, fieldTableSchemaColumn, fieldNameColumn, fieldTypeColumn, fieldNullableColumn, fieldSizeColumn, fieldPrecisionColumn);
        }
        #endregion
    }
}
