/*
 * Oracle function set that adds nothing to the base class. A private constructor keeps it as a
 * single shared instance.
 */
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle
{
	/// <summary>Функции Oracle.</summary>
	internal sealed class OracleDatabaseFunctions : DatabaseFunctions
	{
		private OracleDatabaseFunctions() {}
		public static DatabaseFunctions Instance { get; } = new OracleDatabaseFunctions();
	}
}
