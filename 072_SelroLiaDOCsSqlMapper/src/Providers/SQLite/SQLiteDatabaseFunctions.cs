/*
 * Provides SQLite's DatabaseFunctions as one shared instance that adds nothing beyond the base
 * class.
 */
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite
{
    internal sealed class SQLiteDatabaseFunctions : DatabaseFunctions
    {
        private SQLiteDatabaseFunctions()
        {
        }

        public static DatabaseFunctions Instance { get; } = new SQLiteDatabaseFunctions();
    }
}
