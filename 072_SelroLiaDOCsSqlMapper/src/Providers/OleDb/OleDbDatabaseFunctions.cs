/*
 * Singleton DatabaseFunctions for OLE DB that adds nothing to the base; the private constructor
 * keeps Instance the only one.
 */
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb
{
	internal sealed class OleDbDatabaseFunctions : DatabaseFunctions
	{
		private OleDbDatabaseFunctions()
		{
		}

		public static DatabaseFunctions Instance { get; } = new OleDbDatabaseFunctions();
	}
}
