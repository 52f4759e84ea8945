/*
 * Builds a read-only DatabaseInfo from ADO.NET schema metadata, and can add index metadata too.
 * Get loads the Columns collection first and groups its rows by table name in ordinal order.
 * AppendTables then loads the Tables collection and adds each accepted table with its fields taken
 * from that grouping. Derived classes supply the index SQL and may rename metadata columns or
 * filter tables and fields through the virtual hooks. When index loading is enabled, ReadIndexes
 * runs two queries in one executor session: indexes first, then their columns. The whole read is
 * bracketed by an optional log.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.ORM;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	public abstract class SchemaInfoQuery : Query, ICommandQuery
	{
		public sealed override string Description => "GetSchema";

		/// <summary>
		/// Index metadata is read only when this is set and the database reports index support.
		/// </summary>
		public bool LoadIndexes { get; set; }

		protected abstract string GetIndexesSql(DatabaseInfo schema);
		protected abstract string GetIndexColumnsSql(DatabaseInfo schema);
		/// <summary>
		/// These hooks name the metadata columns to read, so a provider whose GetSchema uses
		/// different column names can override them.
		/// </summary>
		protected virtual string GetTableTypeName() => "TABLE_TYPE";
		protected virtual string GetColumnTypeName() => "DATA_TYPE";
		protected virtual string GetColumnNullableName() => "IS_NULLABLE";
		protected virtual string GetColumnSizeName() => "CHARACTER_MAXIMUM_LENGTH";
		protected virtual string GetColumnPrecisionName() => "NUMERIC_PRECISION";

		protected SchemaInfoQuery(Database database)
			: base(database)
		{ }

		public DatabaseInfo Get()
		{
			var log = Database.Options.CreateLog(Description);
			// The log may be null; SQL text is null because metadata comes from GetSchema, not
			// from a statement.
			log?.Start((string)null, new SqlContext(false), int.MaxValue);

			var columnsDataTable = Database.Executor.GetSchema(DbMetaDataCollectionNames.Columns);

			// TABLE_SCHEMA is preferred and OWNER is the fallback. If neither exists this is null
			// and every field's schema reads as null.
			var fieldTableSchemaColumn = columnsDataTable.Columns["TABLE_SCHEMA"] ?? columnsDataTable.Columns["OWNER"];
			var fieldTableNameColumn = columnsDataTable.Columns["TABLE_NAME"];
			var fieldNameColumn = columnsDataTable.Columns["COLUMN_NAME"];
			var fieldTypeColumn = columnsDataTable.Columns[GetColumnTypeName()];
			var fieldNullableColumn = columnsDataTable.Columns[GetColumnNullableName()];
			var fieldSizeColumn = columnsDataTable.Columns[GetColumnSizeName()];
			var fieldPrecisionColumn = columnsDataTable.Columns[GetColumnPrecisionName()];
			var ordinalPositionColumn = columnsDataTable.Columns["ORDINAL_POSITION"];

			var schema = new DatabaseInfo(Database.Parameters.DatabaseName, Database.Parameters.ServerName, Database.Parameters.FileExtension, Database.Details.SupportOffset)
			{
				IsReadOnly = true
			};

			// Field rows are grouped before the tables are read, so each table can find its
			// columns by name.
			var dataRowsMap = BuildDataRowsMap(columnsDataTable, ordinalPositionColumn, fieldTableNameColumn);

			AppendTables(schema, dataRowsMap,
				fieldTableSchemaColumn, fieldNameColumn,
				fieldTypeColumn, fieldNullableColumn, fieldSizeColumn, fieldPrecisionColumn);

			// Index reading is skipped when no table was added, since every index row must match
			// an existing table.
			if (LoadIndexes && Database.Details.SupportIndexes && schema.Tables.Count > 0)
			{
				ReadIndexes(schema);
			}

			log?.Finish(null);

			return schema;
		}

		/// <summary>
		/// Virtual so a provider can get the table list another way; by default the Tables
		/// collection is read with the same schema-column fallback.
		/// </summary>
		protected virtual void AppendTables(DatabaseInfo schema, Dictionary<string, List<DataRow>> dataRowsMap,
			DataColumn fieldTableSchemaColumn, DataColumn fieldNameColumn, DataColumn fieldTypeColumn,
			DataColumn fieldNullableColumn, DataColumn fieldSizeColumn, DataColumn fieldPrecisionColumn)
		{
			var dataTables = Database.Executor.GetSchema(DbMetaDataCollectionNames.Tables);

			var tableSchemaColumn = dataTables.Columns["TABLE_SCHEMA"] ?? dataTables.Columns["OWNER"];
			var tableNameColumn = dataTables.Columns["TABLE_NAME"];
			var tableTypeColumn = dataTables.Columns[GetTableTypeName()];

			AppendTables(schema, dataTables, dataRowsMap, tableSchemaColumn, tableNameColumn, tableTypeColumn,
				fieldTableSchemaColumn, fieldNameColumn, fieldTypeColumn, fieldNullableColumn, fieldSizeColumn, fieldPrecisionColumn);
		}

		protected void AppendTables(DatabaseInfo schema, DataTable dataTables, Dictionary<string, List<DataRow>> dataRowsMap, DataColumn tableSchemaColumn,
			DataColumn tableNameColumn, DataColumn tableTypeColumn, DataColumn fieldTableSchemaColumn, DataColumn fieldNameColumn, DataColumn fieldTypeColumn,
			DataColumn fieldNullableColumn, DataColumn fieldSizeColumn, DataColumn fieldPrecisionColumn)
		{
			foreach (var dataTableRow in dataTables.Rows.OfType<DataRow>())
			{
				AppendTable(schema, dataTableRow, dataRowsMap,
					tableSchemaColumn, tableNameColumn, tableTypeColumn,
					fieldTableSchemaColumn, fieldNameColumn,
					fieldTypeColumn, fieldNullableColumn, fieldSizeColumn, fieldPrecisionColumn);
			}
		}

		private void AppendTable(DatabaseInfo schema, DataRow dataTableRow, Dictionary<string, List<DataRow>> dataRowsMap,
			DataColumn tableSchemaColumn, DataColumn tableNameColumn, DataColumn tableTypeColumn, DataColumn fieldTableSchemaColumn, DataColumn fieldNameColumn, DataColumn fieldTypeColumn,
			DataColumn fieldNullableColumn, DataColumn fieldSizeColumn, DataColumn fieldPrecisionColumn)
		{
			// The schema uses "as string", so DBNull becomes null. Name and type use direct casts
			// and expect strings.
			var tableSchema = tableSchemaColumn == null ? null : dataTableRow[tableSchemaColumn] as string;
			var tableName = (string)dataTableRow[tableNameColumn];
			var tableType = tableTypeColumn == null ? null : (string)dataTableRow[tableTypeColumn];

			// Rows with an empty name, or rejected by CanAddTable, add nothing.
			if (string.IsNullOrEmpty(tableName) || !CanAddTable(schema, tableSchema, tableName, tableType)) return;

			// A table counts as a view only if its type equals "VIEW" ignoring case. A null type
			// means not a view.
			var table = new TableInfo(tableName)
			{
				Exists = true,
				IsView = tableType?.Equals("VIEW", StringComparison.OrdinalIgnoreCase) ?? false,
			};

			schema.AddTableInternal(table);

			// A table with no column rows is still added, with no fields.
			if (!dataRowsMap.TryGetValue(tableName, out var dataRows)) return;

			// The map is keyed by table name alone, so rows for same-named tables in other schemas
			// arrive here; CanAddField sorts them out by schema.
			foreach (var dataRow in dataRows)
			{
				AppendField(table, tableSchema, dataRow, fieldTableSchemaColumn, fieldNameColumn, fieldTypeColumn, fieldNullableColumn, fieldSizeColumn, fieldPrecisionColumn);
			}
		}

		private void AppendField(TableInfo table, string tableSchema, DataRow dataRow, DataColumn fieldTableSchemaColumn, DataColumn fieldNameColumn, DataColumn fieldTypeColumn,
			DataColumn fieldNullableColumn, DataColumn fieldSizeColumn, DataColumn fieldPrecisionColumn)
		{
			var columnTableSchema = fieldTableSchemaColumn == null ? null : dataRow[fieldTableSchemaColumn] as string;
			var fieldName = (string)dataRow[fieldNameColumn];
			// A leading U+FEFF byte order mark is removed from the column name.
			if (fieldName[0] == 0xFEFF) fieldName = fieldName.Substring(1);

			if (!CanAddField(fieldName, columnTableSchema, tableSchema)) return;

			var dataType = dataRow[fieldTypeColumn];
			var dbTypeName = Database.DataTypes.GetDbTypeName(dataType);
			var dataTypes = Database.DataTypes.GetType(dataType);

			// DBNull gives false for nullability and 0 for size and precision, through the
			// converters below.
			var isNullable = ConvertToBool(dataRow[fieldNullableColumn]);
			var size = ConvertToInt32(dataRow[fieldSizeColumn]);
			var precision = ConvertToInt32(dataRow[fieldPrecisionColumn]);

			var field = new FieldInfo(fieldName, dbTypeName, dataTypes, isNullable, size, precision);
			table.AddFieldInternal(field);
		}

		protected virtual bool CanAddTable(DatabaseInfo schema, string tableSchema, string tableName, string tableType) => true;

		/// <summary>
		/// By default a field is kept only when its schema equals the table's schema; two nulls
		/// also match.
		/// </summary>
		protected virtual bool CanAddField(string fieldName, string columnTableSchema, string tableSchema) => columnTableSchema == tableSchema;

		private static Dictionary<string, List<DataRow>> BuildDataRowsMap(DataTable dataColumns, DataColumn ordinalPositionColumn, DataColumn fieldTableNameColumn)
		{
			var map = new Dictionary<string, List<DataRow>>();

			// Rows are ordered by ordinal position, cast as int or long to match the column's
			// type; without that column, source order is kept. Example: ordinals 3,1,2 for table T
			// give T the list [1,2,3].
			var dataRows = (ordinalPositionColumn == null) ? dataColumns.Rows.OfType<DataRow>() :
				(ordinalPositionColumn.DataType == typeof(int)) ? dataColumns.Rows.OfType<DataRow>().OrderBy(r => (int)r[ordinalPositionColumn]) :
				dataColumns.Rows.OfType<DataRow>().OrderBy(r => (long)r[ordinalPositionColumn]);

			foreach (var dataRow in dataRows)
			{
				var tableName = (string)dataRow[fieldTableNameColumn];
				// Appending keeps the sorted order, so each table's fields are added in ordinal
				// order.
				if (!map.TryGetValue(tableName, out var dataRowList))
				{
					map.Add(tableName, dataRowList = new List<DataRow>());
				}
				dataRowList.Add(dataRow);
			}

			return map;
		}

		private void ReadIndexes(DatabaseInfo schema)
		{
			// One hour: 3600 seconds for each index query.
			var timeout = (int)TimeSpan.FromHours(1).TotalSeconds;

			var indexesMap = new Dictionary<string, IndexInfo>();

			// Both readers run in one executor session. The finally block ends it on success, on
			// exception, and on the early return when no index is found.
			Database.Executor.BeginSession();
			try
			{
				using (var reader = Database.GetReader(GetIndexesSql(schema), null, timeout, Description))
				{
					while (reader.Read())
					{
						// The index query must return table name, index name, unique, primary and
						// clustered, in that column order.
						var tableName = reader.GetString(0);
						var indexName = reader.GetString(1);
						var isUnique = reader.GetBoolean(2);
						var isPrimary = reader.GetBoolean(3);
						var isClustered = reader.GetBoolean(4);

						// An index for a table not in the schema throws, with the table name as
						// message.
						var table = schema.FindTable(tableName) ?? throw new InvalidOperationException(tableName);

						var index = new IndexInfo(indexName, isUnique, isPrimary, isClustered)
						{
							Exists = true,
						};
						table.AddIndexInternal(index);

						// Index names are the key for the column query, so a repeated name throws
						// from Dictionary.Add.
						indexesMap.Add(indexName, index);
					}
				}

				// Without indexes the column query is not run.
				if (indexesMap.Count == 0) return;

				using (var reader = Database.GetReader(GetIndexColumnsSql(schema), null, timeout, Description))
				{
					while (reader.Read())
					{
						// The column query must return index name, column name, included flag and
						// descending flag.
						var indexName = reader.GetString(0);
						var fieldName = reader.GetString(1);
						var isIncluding = reader.GetBoolean(2);
						var isDescending = reader.GetBoolean(3);

						if (!indexesMap.TryGetValue(indexName, out var index)) throw new InvalidOperationException(indexName);

						// Included columns are stored by name only. Key columns get an ascending
						// or descending sort order.
						if (isIncluding)
						{
							index.AddIncludingFieldInternal(fieldName);
						}
						else
						{
							var sortOrder = isDescending ? SortOrder.Descending : SortOrder.Ascending;
							var indexField = new IndexFieldInfo(fieldName, sortOrder, false);
							index.AddFieldInternal(indexField);
						}
					}
				}
			}
			finally
			{
				Database.Executor.EndSession();
			}
		}

		/// <summary>
		/// Strings count as true only for "YES" or "Y" in any case, so "NO" gives false. Types
		/// other than DBNull, bool and string throw NotSupportedException.
		/// </summary>
		private static bool ConvertToBool(object value)
		{
			if (value is DBNull) return false;
			if (value is bool boolValue) return boolValue;
			if (value is string stringValue) return
					string.Equals(stringValue, "YES", StringComparison.OrdinalIgnoreCase) ||
					string.Equals(stringValue, "Y", StringComparison.OrdinalIgnoreCase);
			throw new NotSupportedException();
		}

		/// <summary>
		/// Long and decimal are cast to int, and a decimal loses its fraction: 10.7m gives 10.
		/// Types not listed throw NotSupportedException.
		/// </summary>
		private static int ConvertToInt32(object value)
		{
			if (value is DBNull) return 0;
			if (value is byte byteValue) return byteValue;
			if (value is int int32Value) return int32Value;
			if (value is long int64Value) return (int)int64Value;
			if (value is decimal decimalValue) return (int)decimalValue;
			throw new NotSupportedException();
		}

		/// <summary>
		/// No SQL text is produced, since Get reads metadata through GetSchema and provider index
		/// SQL instead.
		/// </summary>
		internal sealed override void BuildSql(StringBuilder builder, SqlContext context)
		{
		}
	}
}
