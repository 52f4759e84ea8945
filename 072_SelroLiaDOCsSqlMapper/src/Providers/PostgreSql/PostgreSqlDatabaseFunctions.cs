/*
 * Provides a singleton with no overrides, so PostgreSQL keeps the base DatabaseFunctions behavior;
 * the private constructor makes Instance the only object.
 */
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql
{
	#region Class PostgreSqlDatabaseFunctions

	internal sealed class PostgreSqlDatabaseFunctions : DatabaseFunctions
	{
		#region Private Constructors

		private PostgreSqlDatabaseFunctions()
		{
		}

		#endregion
		#region Static Properties

		public static DatabaseFunctions Instance { get; } = new PostgreSqlDatabaseFunctions();
        #endregion
	}

	#endregion
}
