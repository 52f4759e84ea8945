/*
 * Builds PostgreSQL details directly from the parameters: the version is null, a blank schema
 * becomes "dbo" (matching the naming choice in PostgreSqlDatabase), and bulk support follows
 * CanUseBulk.
 */
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql
{
	#region Class PostgreSqlDatabaseDetailsBuilder

	internal static class PostgreSqlDatabaseDetailsBuilder
	{
		#region Methods

		public static DatabaseDetails Create(ConnectionParameters parameters, QueryExecutor executor)
		{
			string schemaName = string.IsNullOrWhiteSpace(parameters.SchemaName) ? "dbo" : parameters.SchemaName;
			return new PostgreSqlDatabaseDetails(null, schemaName, parameters.CanUseBulk);
		}
		#endregion
	}

	#endregion
}
