/*
 * Builds DatabaseDetails from connection parameters. A blank schema falls back to "dbo", and bulk
 * support is taken from CanUseBulk.
 */
namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer
{
    using SelroLia.DOCs.SqlMapper.Databases;
    using SelroLia.DOCs.SqlMapper.Internal;

    internal static class SqlServerDatabaseDetailsBuilder
    {
        public static DatabaseDetails Create(ConnectionParameters parameters, QueryExecutor executor)
        {
            var schemaName = string.IsNullOrWhiteSpace(parameters.SchemaName) ? "dbo" : parameters.SchemaName;
            
            return new SqlServerDatabaseDetails(null, schemaName, parameters.CanUseBulk);
        }
    }
}
