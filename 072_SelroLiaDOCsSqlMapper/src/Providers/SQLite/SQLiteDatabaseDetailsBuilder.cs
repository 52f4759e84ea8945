/*
 * Builds SQLite database details from constants and parameters alone: the version is always 3.0,
 * and only CanUseBulk is taken from the connection parameters.
 */
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite
{
    internal static class SQLiteDatabaseDetailsBuilder
    {
        public static DatabaseDetails Create(ConnectionParameters parameters, QueryExecutor executor)
        {
            return new SQLiteDatabaseDetails(new System.Version(3, 0), parameters.CanUseBulk);
        }
    }
}
