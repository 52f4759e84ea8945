/*
 * Builds the catalog query that lists the index names of every table in the configured schema,
 * with SQL for SQL Server, PostgreSQL or Oracle chosen by the database's server type. Each dialect
 * strips identifier quotes from the schema, doubles single quotes and formats the result into a
 * template. Every template returns the table name and then the index name, sorted the same way.
 * The dialect classes are private, so BuildReadAllIndexesNamesQuery is the only entry point.
 */
using System;
using System.Globalization;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.Database.Caches
{
	static class TableIndexExistsQueryBuilders
	{
		#region SqlServer

		private static class SqlServer
		{
			/// <summary>
			/// The schema id is resolved once into a variable and compared against sys.tables; rows
			/// with a null index name, which SQL Server uses for heaps, are left out.
			/// </summary>
			private const string _readAllIndexesName = @"DECLARE @schemaID int = SCHEMA_ID('{0}'); SELECT t.name [TableName], ind.name [IndexName] FROM sys.indexes ind INNER JOIN sys.tables t ON ind.object_id = t.object_id WHERE t.schema_id = @schemaID AND ind.name IS NOT NULL ORDER BY [TableName], [IndexName]";

			public static string GetAllIndexesNamesSql(DatabaseGateway database)
			{
				if (database == null)
					throw new ArgumentNullException(nameof(database));

				string scheme = database.Schema.Trim(new[] { '[', ']' }).Replace("'", "''");
				return String.Format(_readAllIndexesName, scheme);
			}
		}

		#endregion SqlServer
		#region PostgreSql

		private static class PostgreSql
		{
			/// <summary>
			/// pg_indexes already holds table and index names per schema, so no join is needed.
			/// </summary>
			private const string _readAllIndexesName = "SELECT tablename, indexname FROM pg_indexes WHERE schemaname = '{0}' AND indexname IS NOT NULL ORDER BY tablename, indexname;";

			public static string GetAllIndexesNamesSql(DatabaseGateway database)
			{
				if (database == null)
					throw new ArgumentNullException(nameof(database));

				string scheme = database.Schema.Trim(new[] { '"', '\'' }).Replace("'", "''");
				return String.Format(_readAllIndexesName, scheme);
			}
		}

		#endregion PostgreSql
		#region Oracle

		private static class Oracle
		{
			private const string _readAllIndexesName = @"SELECT TABLE_NAME, INDEX_NAME FROM ALL_INDEXES WHERE TABLE_OWNER = '{0}' AND INDEX_NAME <> '' AND INDEX_NAME IS NOT NULL ORDER BY 1, 2";

			public static string GetAllIndexesNamesSql(DatabaseGateway database)
			{
				if (database == null)
					throw new ArgumentNullException(nameof(database));

				// As with the primary-key query, Oracle is refused when the feature set reports no
				// sequence support.
				if (database.Features.IsSupported_Sequences == false)
					throw new PlatformNotSupportedException($"{database.DatabaseServer}: sequences not supported");

				// The owner is uppercased after its double quotes are trimmed, to match the
				// uppercase names in Oracle's catalog views.
				string scheme = database.Schema.Trim(new[] { '"' }).ToUpper(CultureInfo.CurrentCulture).Replace("'", "''");
				return String.Format(_readAllIndexesName, scheme);
			}
		}

		#endregion Oracle

		internal static Query BuildReadAllIndexesNamesQuery(DatabaseGateway database)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			string queryText;

			switch (database.DatabaseServer)
			{
				case Common.DatabaseServerType.SqlServer:
					queryText = SqlServer.GetAllIndexesNamesSql(database);
					break;
				case Common.DatabaseServerType.PostgreSql:
					queryText = PostgreSql.GetAllIndexesNamesSql(database);
					break;
				case Common.DatabaseServerType.Oracle:
					queryText = Oracle.GetAllIndexesNamesSql(database);
					break;
				default:
					// Any other server type throws with the server type name.
					throw new PlatformNotSupportedException($"{database.DatabaseServer}");
			}

			return new RawQuery(database, queryText, true);
		}
	}
}
