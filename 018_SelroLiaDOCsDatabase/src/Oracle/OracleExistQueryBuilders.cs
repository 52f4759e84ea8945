/*
 * Builds schema-inspection queries for an Oracle connection. Each method asks OracleExistQueries
 * for SQL text built from the gateway and the given names, then wraps that text in a RawQuery
 * bound to the same gateway. Callers therefore get an executable Query rather than a raw string,
 * and any change to the SQL belongs in OracleExistQueries, not here.
 */
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.Database.Oracle
{
	internal static class OracleExistQueryBuilders
	{
		/// <summary>
		/// Lists all tables, so it is the only builder here that takes no object name.
		/// </summary>
		public static Query GetAllTablesQuery(DatabaseGateway database)
		{
			string sql = OracleExistQueries.GetAllTablesSql(database);

			return new RawQuery(database, sql, true);
		}

		public static Query GetTableExistsQuery(DatabaseGateway database, string tableName)
		{
			string sql = OracleExistQueries.GetTableExistsSql(database, tableName);

			return new RawQuery(database, sql, true);
		}

		public static Query GetViewExistsQuery(DatabaseGateway database, string viewName)
		{
			string sql = OracleExistQueries.GetViewExistsSql(database, viewName);

			return new RawQuery(database, sql, true);
		}

		public static Query GetFieldExistsQuery(DatabaseGateway database, string tableName, string fieldName)
		{
			string sql = OracleExistQueries.GetFieldExistsSql(database, tableName, fieldName);

			return new RawQuery(database, sql, true);
		}

		public static Query GetIndexExistsQuery(DatabaseGateway database, string tableName, string indexName)
		{
			string sql = OracleExistQueries.GetIndexExistsSql(database, tableName, indexName);

			return new RawQuery(database, sql, true);
		}

		public static Query GetConstraintExistsQuery(DatabaseGateway database, string tableName, string constraintName)
		{
			string sql = OracleExistQueries.GetConstraintExistsSql(database, tableName, constraintName);

			return new RawQuery(database, sql, true);
		}

		public static Query GetTriggerExistsQuery(DatabaseGateway database, string triggerName)
		{
			string sql = OracleExistQueries.GetTriggerExistsSql(database, triggerName);

			return new RawQuery(database, sql, true);
		}

		/// <summary>
		/// Follows the same pattern as the existence checks, but its SQL comes from
		/// GetConstraintNameSql for the given table and constraint name.
		/// </summary>
		public static Query GetConstraintNameQuery(DatabaseGateway database, string tableName, string constraintName)
		{
			string sql = OracleExistQueries.GetConstraintNameSql(database, tableName, constraintName);

			return new RawQuery(database, sql, true);
		}
	}
}
