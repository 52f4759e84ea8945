/*
 * Supplies SQL Server-specific parts of schema discovery. CanAddTable keeps only tables in the
 * configured schema. The two index queries then read sys.indexes metadata restricted to the object
 * ids of the tables already collected in the DatabaseInfo, which BuildTableIds writes as an IN
 * list. Each query string is assembled in a builder taken from CacheStringBuilder and returned
 * through its GetString.
 */
using System;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer.Queries
{
	internal sealed class SqlServerSchemaInfoQuery : SchemaInfoQuery
	{
		#region Ctor

		public SqlServerSchemaInfoQuery(Database database)
			: base(database)
		{}

		#endregion

		#region SchemaInfoQuery

		/// <inheritdoc />
		protected override bool CanAddTable(DatabaseInfo schema, string tableSchema, string tableName, string tableType)
		{
			// Compares schema names without regard to case, so a table in "DBO" is kept when the
			// configured schema is "dbo".
			return this.Database.Details.SchemaName.Equals(tableSchema, StringComparison.OrdinalIgnoreCase);
		}

		/// <inheritdoc />
		protected override string GetIndexesSql(DatabaseInfo schema)
		{
			var builder = CacheStringBuilder.GetBuilder();
			// is_disabled ^ 1 flips the flag into Enabled. The i.name IS NOT NULL filter drops the
			// unnamed rows that sys.indexes holds for heaps.
			builder.Append(@"
SELECT
  OBJECT_NAME(i.object_id) AS 'TableName',
  i.name AS 'IndexName',
  Convert(BIT, i.is_disabled ^ 1) AS 'Enabled',
  i.is_unique AS 'Unique',
  Convert(BIT, CASE WHEN i.type_desc = 'CLUSTERED' THEN 1 ELSE 0 END) AS 'Clustered'
FROM sys.indexes AS i
WHERE i.name IS NOT NULL AND i.object_id IN (");
			this.BuildTableIds(builder, schema);
			builder.Append(')');

			return CacheStringBuilder.GetString(builder);
		}

		protected override string GetIndexColumnsSql(DatabaseInfo schema)
		{
			var builder = CacheStringBuilder.GetBuilder();
			// The joins turn index column ids into column names. Included columns are flagged as
			// Included, and is_descending_key ^ 1 gives Ascending.
			builder.Append(@"
SELECT
  i.Name AS 'IndexName',
  c.Name AS 'ColumnName',
  ic.is_included_column AS 'Included',
  Convert(BIT, ic.is_descending_key ^ 1) AS 'Ascending'
FROM
  sys.indexes i
INNER JOIN
  sys.index_columns ic ON ic.object_id = i.object_id AND ic.index_id = i.index_id
INNER JOIN
  sys.columns c ON c.object_id = ic.object_id AND c.column_id = ic.column_id
WHERE i.object_id IN (");
			this.BuildTableIds(builder, schema);
			builder.Append(')');

			return CacheStringBuilder.GetString(builder);
		}

		#endregion

		#region Private members

		private void BuildTableIds(StringBuilder builder, DatabaseInfo schema)
		{
			string schemaName = this.Database.Details.SchemaName?.Replace("'", "''");
			bool isFirst = true;
			foreach (var table in schema.Tables)
			{
				if (isFirst)
				{
					isFirst = false;
				}
				else
				{
					builder.Append(", ");
				}

				// For schema dbo and tables A and B this writes OBJECT_ID('dbo.A'),
				// OBJECT_ID('dbo.B'). Single quotes are doubled because the names sit inside
				// string literals.
				builder.Append("OBJECT_ID('").Append(schemaName).Append('.').Append(table.Name?.Replace("'", "''")).Append("')");
			}
		}

		#endregion
	}
}
