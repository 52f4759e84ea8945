/*
 * Reads PostgreSQL schema metadata. It adds views to the table list and keeps only tables and
 * views in the configured schema. It also builds catalog queries for indexes and their columns,
 * limited to that schema and to the tables already collected. Schema and table names are put into
 * the SQL as quoted literals, with each single quote doubled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql.Queries
{
	internal sealed class PostgreSqlSchemaInfoQuery : SchemaInfoQuery
	{
		public PostgreSqlSchemaInfoQuery( Database database ) : base( database )
		{

		}

		protected override void AppendTables( DatabaseInfo schema, Dictionary<string, List<DataRow>> dataRowsMap, DataColumn fieldTableSchemaColumn, DataColumn fieldNameColumn, DataColumn fieldTypeColumn, DataColumn fieldNullableColumn, DataColumn fieldSizeColumn, DataColumn fieldPrecisionColumn )
		{
			base.AppendTables( schema, dataRowsMap, fieldTableSchemaColumn, fieldNameColumn, fieldTypeColumn, fieldNullableColumn, fieldSizeColumn, fieldPrecisionColumn );

			// If there are no views, the method returns and the tables added by the base call stay
			// as they are.
			var views = Database.Executor.GetSchema( "Views" );

			if ( views.Rows.Count == 0 )
				return;

			var viewTableSchemaColumn = views.Columns[ "TABLE_SCHEMA" ];
			var viewNameColumn = views.Columns[ "TABLE_NAME" ];
			// The Views collection has no table-type column, so one is added under the name the
			// base code expects, and every view row reads as "VIEW".
			var viewTypeColumn = new DataColumn( GetTableTypeName() ) { DefaultValue = "VIEW" };

			views.Columns.Add( viewTypeColumn );

			// Views go through the same shared overload as tables, so they are filtered by
			// CanAddTable and matched to their columns in dataRowsMap.
			AppendTables( schema, views, dataRowsMap, viewTableSchemaColumn, viewNameColumn, viewTypeColumn, fieldTableSchemaColumn, fieldNameColumn, fieldTypeColumn, fieldNullableColumn, fieldSizeColumn, fieldPrecisionColumn );
		}

		protected override bool CanAddTable( DatabaseInfo schema, string tableSchema, string tableName, string tableType )
		{
			// The match ignores case and uses only the schema, so tables and views of any name or
			// type are accepted when their schema matches.
			return Database.Details.SchemaName.Equals( tableSchema, StringComparison.OrdinalIgnoreCase );
		}

		protected override string GetIndexesSql( DatabaseInfo schema )
		{
			// The text ends on an opening quote, and the schema literal is completed after it.
			// "Clustered" is filled from indisprimary.
			const string indicesQuery = @"
SELECT
  c.relname AS ""TableName"",
  ci.relname AS ""IndexName"",
  (i.indisvalid)::bool AS ""Enabled"",
  i.indisunique AS ""Unique"",
  i.indisprimary AS ""Clustered""
FROM pg_index i
JOIN pg_class c
  ON c.oid = i.indrelid
INNER JOIN pg_class ci
  ON ci.oid = i.indexrelid
WHERE
  c.relnamespace::regnamespace::text = '";

			var builder = CacheStringBuilder.GetBuilder();
			builder.Append( indicesQuery );
			AppendEscaped( builder, Database.Details.SchemaName );
			builder.Append( "' AND c.relname IN (" );

			// The IN list comes from schema.Tables, so this must run after the tables have been
			// appended.
			BuildTables( builder, schema );

			builder.Append( ')' );

			return CacheStringBuilder.GetString( builder );
		}

		protected override string GetIndexColumnsSql( DatabaseInfo schema )
		{
			// Only ordinary tables (relkind 'r') are matched. Included and Ascending are fixed
			// values, not read from the catalog.
			const string indexColumnsQuery = @"
SELECT
  i.relname AS ""IndexName"",
  a.attname AS ""ColumnName"",
  false AS ""Included"",
  true AS ""Ascending""
FROM
  pg_class t,
  pg_class i,
  pg_index ix,
  pg_attribute a
WHERE
  t.oid = ix.indrelid
  AND i.oid = ix.indexrelid
  AND a.attrelid = t.oid
  AND a.attnum = ANY(ix.indkey)
  AND t.relkind = 'r'
  AND t.relnamespace::regnamespace::text = '";

			var builder = CacheStringBuilder.GetBuilder();
			builder.Append( indexColumnsQuery );
			AppendEscaped( builder, Database.Details.SchemaName );
			builder.Append( "'\r\n  AND t.relname IN (" );

			BuildTables( builder, schema );

			builder.Append( ')' );

			return CacheStringBuilder.GetString( builder );
		}

		private static void BuildTables( StringBuilder builder, DatabaseInfo schema )
		{
			// Names are quoted and joined with commas. For example, tables a and o'b give 'a',
			// 'o''b'.
			var firstTable = true;

			foreach ( var table in schema.Tables )
			{
				if ( firstTable )
					firstTable = false;
				else
					builder.Append( ", " );

				builder.Append( '\'' );
				AppendEscaped( builder, table.Name );
				builder.Append( '\'' );
			}
		}

		private static void AppendEscaped( StringBuilder builder, string value )
		{
			// A null value appends nothing, which leaves an empty literal between the surrounding
			// quotes.
			if ( value != null )
				builder.Append( value.Replace( "'", "''" ) );
		}
	}
}
