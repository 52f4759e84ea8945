/*
 * Produces FoxPro database details without using the connection. The parameters and executor are
 * ignored, and the version is always null.
 */
using System.Data.OleDb;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;
using SelroLia.DOCs.SqlMapper.Parameters;
using SelroLia.DOCs.SqlMapper.Providers.OleDb;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDbFoxPro
{
    internal static class OleDbFoxProDatabaseDetailsBuilder
    {
        public static DatabaseDetails Create(ConnectionParameters parameters, QueryExecutor executor)
        {
            return new OleDbFoxProDatabaseDetails(null);
        }
    }
}
