using System;
using System.Collections.Generic;
using Oracle.ManagedDataAccess.Client;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle
{
    /// <summary>
    /// Oracle has neither server discovery nor a database list per server (a data source is one
    /// database), so only the schemas (users owning objects) are listed. Failures return empty
    /// lists instead of throwing.
    /// </summary>
    internal sealed class OracleFinder : DatabaseFinder
    {
        public override IReadOnlyCollection<string> GetServerNames(bool useMachineName = false) => Array.Empty<string>();

        public override IReadOnlyCollection<string> GetDatabaseNames(string serverName, string userName, string password) => Array.Empty<string>();

        public override IReadOnlyCollection<string> GetSchemaNames(string serverName, string userName, string password, string databaseName)
        {
            if (string.IsNullOrWhiteSpace(serverName))
                return Array.Empty<string>();

            try
            {
                var builder = new OracleConnectionStringBuilder
                {
                    DataSource = serverName,
                    UserID = userName,
                    Password = password ?? string.Empty
                };

                using (var connection = new OracleConnection(builder.ConnectionString))
                {
                    return GetSchemaNames(connection);
                }
            }
            catch
            {
                return Array.Empty<string>();
            }
        }

        protected override string GetSchemaNamesQuery()
        {
            return @"
            SELECT DISTINCT owner as schema_name
            FROM all_objects
            ORDER BY owner";
        }
    }
}
