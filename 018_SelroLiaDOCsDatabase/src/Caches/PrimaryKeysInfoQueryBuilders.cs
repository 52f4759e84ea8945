/*
 * Builds the catalog query that lists primary-key columns, either for one table or for every table
 * in the configured schema, in the dialect of the database's server type. Each dialect fills the
 * schema and table name into a fixed SQL template with String.Format, after stripping identifier
 * quotes and doubling single quotes. Every template returns three columns in this order: table
 * name, column name and an integer identity flag, sorted by table and then column. Only the SQL
 * Server templates compute the flag; the PostgreSQL and Oracle ones return the constant 0, so
 * their keys are never marked as identity. The two Build methods at the end pick the dialect and
 * wrap the text in a RawQuery.
 */
using System;
using System.Globalization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.Database.Caches
{
	static class PrimaryKeysInfoQueryBuilders
	{
		#region SqlServer

		public static class SqlServer
		{
			/// <summary>
			/// Keeps only the columns of constraints that OBJECTPROPERTY reports as primary keys,
			/// and asks COLUMNPROPERTY for 'IsIdentity', which SQL Server answers with 1 or 0.
			/// </summary>
			private const string _readTablePrimaryKeys = @"SELECT TABLE_NAME, COLUMN_NAME, columnproperty(object_id(TABLE_NAME), COLUMN_NAME, 'IsIdentity') IS_IDENTITY FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE WHERE OBJECTPROPERTY(OBJECT_ID(CONSTRAINT_SCHEMA + '.' + QUOTENAME(CONSTRAINT_NAME)), 'IsPrimaryKey') = 1 AND TABLE_SCHEMA = '{0}' AND TABLE_NAME = '{1}' ORDER BY 1, 2";

			/// <summary>
			/// Same as the single-table template, but without the TABLE_NAME filter.
			/// </summary>
			private const string _readAllTablesPrimaryKeys = @"SELECT TABLE_NAME, COLUMN_NAME, columnproperty(object_id(TABLE_NAME), COLUMN_NAME, 'IsIdentity') IS_IDENTITY  FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE WHERE OBJECTPROPERTY(OBJECT_ID(CONSTRAINT_SCHEMA + '.' + QUOTENAME(CONSTRAINT_NAME)), 'IsPrimaryKey') = 1 AND TABLE_SCHEMA = '{0}' ORDER BY 1, 2";

			public static string GetTablePrimaryKeysSql(DatabaseGateway database, string tableName)
			{
				if (database == null)
					throw new ArgumentNullException(nameof(database));

				// Brackets are trimmed because the template compares against the bare name, so
				// "[dbo]" becomes "dbo"; doubling single quotes keeps a name such as "a'b" inside
				// the string literal as "a''b".
				string scheme = database.Schema.Trim(new[] { '[', ']' }).Replace("'", "''");
				// Only the bare table name is filled in; a null result stays null, and
				// String.Format writes it as an empty value.
				string tableNameOnly = database.Naming.GetTableNameOnly(tableName)?.Replace("'", "''");
				return String.Format(_readTablePrimaryKeys, scheme, tableNameOnly);
			}

			public static string GetAllTablesPrimaryKeyColumnsSql(DatabaseGateway database)
			{
				if (database == null)
					throw new ArgumentNullException(nameof(database));

				string scheme = database.Schema.Trim(new[] { '[', ']' }).Replace("'", "''");
				return String.Format(_readAllTablesPrimaryKeys, scheme);
			}
		}

		#endregion SqlServer
		#region PostgreSql

		public static class PostgreSql
		{
			/// <summary>
			/// Joins table_constraints with key_column_usage on constraint name and schema, and
			/// keeps only 'PRIMARY KEY' constraints.
			/// </summary>
			private const string _readTablePrimaryKeys = @"select kcu.table_name,       kcu.column_name as key_column,       0 AS is_identity  from information_schema.table_constraints tco join information_schema.key_column_usage kcu     on kcu.constraint_name = tco.constraint_name     and kcu.constraint_schema = tco.constraint_schema     and kcu.constraint_name = tco.constraint_name where kcu.table_schema = '{0}' AND kcu.table_name = '{1}' AND tco.constraint_type = 'PRIMARY KEY' order by 1, 2";

			private const string _readAllTablesPrimaryKeys = @"select kcu.table_name,       kcu.column_name as key_column,       0 AS is_identity  from information_schema.table_constraints tco join information_schema.key_column_usage kcu     on kcu.constraint_name = tco.constraint_name     and kcu.constraint_schema = tco.constraint_schema     and kcu.constraint_name = tco.constraint_name where kcu.table_schema = '{0}' AND tco.constraint_type = 'PRIMARY KEY' order by 1, 2";

			internal static string GetTablePrimaryKeysSql(DatabaseGateway database, string tableName)
			{
				if (database == null)
					throw new ArgumentNullException(nameof(database));

				// Both double and single quotes are stripped from the ends of the schema before
				// quote doubling, so a schema written as public in double quotes becomes public.
				string scheme = database.Schema.Trim(new[] { '"', '\'' }).Replace("'", "''");
				// The PostgreSQL helper reduces the table name, and it also receives the raw
				// schema.
				string tableNameOnly = PostgreSqlExtensions.GetTableNameOnly(database.Schema, tableName)?.Replace("'", "''");
				return String.Format(_readTablePrimaryKeys, scheme, tableNameOnly);
			}

			internal static string GetAllTablesPrimaryKeyColumnsSql(DatabaseGateway database)
			{
				if (database == null)
					throw new ArgumentNullException(nameof(database));

				string scheme = database.Schema.Trim(new[] { '"', '\'' }).Replace("'", "''");
				return String.Format(_readAllTablesPrimaryKeys, scheme);
			}
		}

		#endregion PostgreSql
		#region Oracle

		public static class Oracle
		{
			/// <summary>
			/// Selects the constraint columns whose owner and table have a constraint of type 'P'
			/// with the same name; owner and table are compared exactly, so both values are
			/// uppercased before they are filled in.
			/// </summary>
			private const string _readTablePrimaryKeys = @"
SELECT ACC.TABLE_NAME, ACC.COLUMN_NAME, 0 AS IS_IDENTITY
FROM ALL_CONS_COLUMNS ACC
WHERE EXISTS
(
	SELECT 1
	FROM ALL_CONSTRAINTS AC
	WHERE AC.CONSTRAINT_NAME = ACC.CONSTRAINT_NAME
	AND ACC.OWNER = AC.OWNER
	AND ACC.TABLE_NAME = AC.TABLE_NAME
	AND AC.CONSTRAINT_TYPE = 'P'
)
AND ACC.OWNER = '{0}'
AND ACC.TABLE_NAME = '{1}'
ORDER BY 1, 2";

			/// <summary>
			/// Gives the same result as the single-table query, written as an inner join and
			/// filtered on the owner only.
			/// </summary>
			private const string _readAllTablesPrimaryKeys = @"SELECT acc.table_name, acc.column_name, 0 AS is_identity FROM all_cons_columns acc INNER JOIN all_constraints ac    ON ac.constraint_name = acc.constraint_name  AND acc.OWNER = ac.OWNER  AND acc.TABLE_NAME = ac.TABLE_NAME  AND ac.CONSTRAINT_TYPE = 'P' WHERE  ac.OWNER = '{0}' ORDER BY 1, 2";

			internal static string GetTablePrimaryKeysSql(DatabaseGateway database, string tableName)
			{
				if (database == null)
					throw new ArgumentNullException(nameof(database));

				// Oracle stores unquoted identifiers in uppercase in its catalog views, so the
				// schema is uppercased with the current culture after its double quotes are
				// trimmed; for example, a quoted hr becomes HR.
				string scheme = database.Schema.Trim(new[] { '"' }).ToUpper(CultureInfo.CurrentCulture).Replace("'", "''");
				string tableNameOnly = OracleExtensions.GetTableNameOnly(database.Schema, tableName).ToUpper(CultureInfo.CurrentCulture).Replace("'", "''");
				return String.Format(_readTablePrimaryKeys, scheme, tableNameOnly);
			}

			internal static string GetAllTablesPrimaryKeyColumnsSql(DatabaseGateway database)
			{
				if (database == null)
					throw new ArgumentNullException(nameof(database));

				// When the feature set reports no sequence support, the all-tables query is
				// refused with PlatformNotSupportedException before any SQL is built.
				if (database.Features.IsSupported_Sequences == false)
					throw new PlatformNotSupportedException($"{database.DatabaseServer}: sequences not supported");

				string scheme = database.Schema.Trim(new[] { '"' }).ToUpper(CultureInfo.CurrentCulture).Replace("'", "''");
				return String.Format(_readAllTablesPrimaryKeys, scheme);
			}
		}

		#endregion Oracle

		/// <summary>
		/// A null or empty table name throws ArgumentNullException here, before the server type is
		/// examined.
		/// </summary>
		internal static Query BuildReadTablePrimaryKeyColumnsQuery(DatabaseGateway database, string tableName)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			if (String.IsNullOrEmpty(tableName))
				throw new ArgumentNullException(nameof(tableName));

			string queryText;

			// Only SqlServer, PostgreSql and Oracle are handled; any other server type throws
			// PlatformNotSupportedException carrying the server type name.
			switch (database.DatabaseServer)
			{
				case Common.DatabaseServerType.SqlServer:
					queryText = SqlServer.GetTablePrimaryKeysSql(database, tableName);
					break;
				case Common.DatabaseServerType.PostgreSql:
					queryText = PostgreSql.GetTablePrimaryKeysSql(database, tableName);
					break;
				case Common.DatabaseServerType.Oracle:
					queryText = Oracle.GetTablePrimaryKeysSql(database, tableName);
					break;
				default:
					throw new PlatformNotSupportedException($"{database.DatabaseServer}");
			}

			return new RawQuery(database, queryText, true);
		}

		/// <summary>
		/// Builds the schema-wide variant used for a full reload; it takes no table name and
		/// dispatches on the server type the same way.
		/// </summary>
		internal static Query BuildReadAllTablesPrimaryKeyColumnsQuery(DatabaseGateway database)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			string queryText;

			switch (database.DatabaseServer)
			{
				case Common.DatabaseServerType.SqlServer:
					queryText = SqlServer.GetAllTablesPrimaryKeyColumnsSql(database);
					break;
				case Common.DatabaseServerType.PostgreSql:
					queryText = PostgreSql.GetAllTablesPrimaryKeyColumnsSql(database);
					break;
				case Common.DatabaseServerType.Oracle:
					queryText = Oracle.GetAllTablesPrimaryKeyColumnsSql(database);
					break;
				default:
					throw new PlatformNotSupportedException($"{database.DatabaseServer}");
			}

			return new RawQuery(database, queryText, true);
		}
	}
}
