/*
 * Adapts the shared schema reader to Oracle metadata. It names the columns the base class reads,
 * adds views alongside tables, and builds the SQL that lists indexes and their columns. The owner
 * is fixed once in the constructor, and a table or view is kept only if its owner matches it,
 * ignoring case, and its name is not already in the schema. AppendTables runs the base table pass
 * before the view pass, so a view never replaces a table of the same name. The index queries
 * filter by an IN list built from schema.Tables, so they only see tables collected before they are
 * built.
 */
using System.Collections.Generic;
using System.Data;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle.Queries
{
    internal sealed class OracleSchemaInfoQuery : SchemaInfoQuery
    {
        /// <summary>
        /// Owner name compared in CanAddTable. It falls back to the database name when no schema
        /// name is configured.
        /// </summary>
        private readonly string _schemaName;

        public OracleSchemaInfoQuery(Database database) : base(database)
        {
            _schemaName = string.IsNullOrEmpty(Database.Parameters.SchemaName) ? Database.Parameters.DatabaseName : Database.Parameters.SchemaName;
        }

        protected override void AppendTables(DatabaseInfo schema, Dictionary<string, List<DataRow>> dataRowsMap, DataColumn fieldTableSchemaColumn, DataColumn fieldNameColumn, DataColumn fieldTypeColumn, DataColumn fieldNullableColumn, DataColumn fieldSizeColumn, DataColumn fieldPrecisionColumn)          
        {
            base.AppendTables(schema, dataRowsMap, fieldTableSchemaColumn, fieldNameColumn, fieldTypeColumn, fieldNullableColumn, fieldSizeColumn, fieldPrecisionColumn);

            // Views are read from the executor's "Views" schema collection. An empty result leaves
            // only the tables from the base pass.
            DataTable viewsSchema = Database.Executor.GetSchema("Views");
            if (viewsSchema.Rows.Count == 0)
            {
                return;
            }

            DataColumn schemaNameColumn = viewsSchema.Columns["OWNER"];
            DataColumn viewNameColumn = viewsSchema.Columns["VIEW_NAME"];

            // The views result has no table-type column, so one is added under the name the base
            // class expects. Because its DefaultValue is VIEW, existing rows take that value.
            DataColumn tableTypeColumn = new DataColumn(GetTableTypeName())
            {
                DefaultValue = "VIEW"
            };

            viewsSchema.Columns.Add(tableTypeColumn);

            AppendTables(schema, viewsSchema, dataRowsMap, schemaNameColumn, viewNameColumn, tableTypeColumn, fieldTableSchemaColumn, fieldNameColumn, fieldTypeColumn, fieldNullableColumn, fieldSizeColumn, fieldPrecisionColumn);
        }

        protected override bool CanAddTable(DatabaseInfo schema, string tableSchema, string tableName, string tableType)
        {
            // For example, schema HR accepts owner hr, but rejects a name that
            // schema.ContainsTable already reports.
            return _schemaName.Equals(tableSchema, System.StringComparison.OrdinalIgnoreCase) && !schema.ContainsTable(tableName);
        }

        /// <summary>
        /// These overrides give the column names the base class looks up in the Oracle schema
        /// tables.
        /// </summary>
        protected override string GetTableTypeName()
        {
            return "Type";
        }

        protected override string GetColumnTypeName()
        {
            return "DATATYPE";
        }

        protected override string GetColumnNullableName()
        {
            return "NULLABLE";
        }

        protected override string GetColumnSizeName()
        {
            return "LENGTHINCHARS";
        }

        protected override string GetColumnPrecisionName()
        {
            return "PRECISION";
        }


        protected override string GetIndexesSql(DatabaseInfo schema)
        {
            StringBuilder builder = CacheStringBuilder.GetBuilder();
            // Unique is 1 when USER_INDEXES marks the index UNIQUE. Clustered is 1 when a
            // constraint of type P shares the index's name, and the LEFT JOIN leaves other indexes
            // at 0. Only NORMAL indexes are listed, and Enabled is always 1.
            builder.Append(@"
SELECT
  i.TABLE_NAME AS ""TableName"",
  i.INDEX_NAME AS ""IndexName"",
  1 AS ""Enabled"",
  (CASE WHEN i.UNIQUENESS = 'UNIQUE' THEN 1 ELSE 0 END) AS ""Unique"",
  (CASE WHEN uc.Constraint_type = 'P' THEN 1 ELSE 0 END) AS ""Clustered""
FROM USER_INDEXES i
LEFT JOIN user_constraints uc
  ON uc.constraint_name = i.INDEX_NAME
WHERE
  i.INDEX_TYPE = 'NORMAL'
  AND i.TABLE_OWNER = '");
            // The owner is escaped by doubling quotes, so it fits inside the quoted literal opened
            // just before.
            builder.Append(EscapeLiteral(Database.Details.SchemaName));
            builder.Append("' AND i.TABLE_NAME IN (");
            BuildTables(builder, schema);
            builder.Append(')');

            return CacheStringBuilder.GetString(builder);
        }

        protected override string GetIndexColumnsSql(DatabaseInfo schema)
        {
            StringBuilder builder = CacheStringBuilder.GetBuilder();
            // Included is always 0 and Ascending always 1. Column rows come from all_ind_columns,
            // matched on index name and owner.
            builder.Append(@"
SELECT
  i.INDEX_NAME AS ""IndexName"",
  c.COLUMN_NAME AS ""ColumnName"",
  0 AS ""Included"",
  1 AS ""Ascending""
FROM USER_INDEXES i
LEFT JOIN all_ind_columns c
  ON i.index_name = c.index_name AND i.table_owner = c.index_owner
WHERE
  i.INDEX_TYPE = 'NORMAL'
  AND i.TABLE_OWNER = '");
            builder.Append(EscapeLiteral(Database.Details.SchemaName));
            // This filter is on c.TABLE_NAME, the joined side, so an index with no matching column
            // row is excluded.
            builder.Append(@"'
  AND c.TABLE_NAME IN (");
            BuildTables(builder, schema);
            builder.Append(')');

            return CacheStringBuilder.GetString(builder);
        }

        /// <summary>
        /// Writes each table name as an escaped, quoted literal, separated by commas. For example,
        /// ORDERS and O'X give 'ORDERS', 'O''X'.
        /// </summary>
        private static void BuildTables(StringBuilder builder, DatabaseInfo schema)
        {
            bool first = true;
            foreach (TableInfo table in schema.Tables)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    builder.Append(", ");
                }

                builder.Append('\'').Append(EscapeLiteral(table.Name)).Append('\'');
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside an SQL string literal. A null
        /// value is returned as null.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
