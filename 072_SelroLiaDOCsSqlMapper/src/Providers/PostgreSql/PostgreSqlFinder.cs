/*
 * Both listing methods build a connection through CreateConnection and pass it to the base
 * DatabaseFinder helpers inside a using block, so the connection is disposed whether the query
 * succeeds or throws. The database list connects to the postgres database and passes the template
 * names to exclude. The schema list connects to the chosen database and relies on
 * GetSchemaNamesQuery for its filter. A blank server name returns an empty list without
 * connecting.
 */
using System;
using System.Collections.Generic;
using Npgsql;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql
{
    /// <summary>
    /// Lists the user databases and schemas on a PostgreSQL server; PostgreSQL has no network
    /// discovery, so no server names are listed. Failures return empty lists instead of throwing.
    /// </summary>
    internal sealed class PostgreSqlFinder : DatabaseFinder
    {
        /// <summary>
        /// Template databases left out of database listings.
        /// </summary>
        private static readonly HashSet<string> _systemDatabases = new HashSet<string>
        {
            "template0",
            "template1"
        };

        public override IReadOnlyCollection<string> GetServerNames(bool useMachineName = false) => Array.Empty<string>();

        public override IReadOnlyCollection<string> GetDatabaseNames(string serverName, string userName, string password)
        {
            if (string.IsNullOrWhiteSpace(serverName))
                return Array.Empty<string>();

            try
            {
                using (var connection = CreateConnection(serverName, userName, password))
                {
                    return GetDatabaseNames(connection, _systemDatabases, "Databases");
                }
            }
            catch
            {
                return Array.Empty<string>();
            }
        }

        public override IReadOnlyCollection<string> GetSchemaNames(string serverName, string userName, string password, string databaseName)
        {
            if (string.IsNullOrWhiteSpace(serverName))
                return Array.Empty<string>();

            try
            {
                using (var connection = CreateConnection(serverName, userName, password, databaseName))
                {
                    return GetSchemaNames(connection);
                }
            }
            catch
            {
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// Without a database name the connection goes to postgres, so databases can be listed
        /// before one is chosen. A null or empty name counts as none.
        /// </summary>
        private static NpgsqlConnection CreateConnection(string serverName, string userName, string password, string databaseName = null)
        {
            var builder = new NpgsqlConnectionStringBuilder
            {
                Host = serverName,
                Username = userName,
                Password = password ?? string.Empty,
                Database = string.IsNullOrEmpty(databaseName) ? "postgres" : databaseName
            };

            return new NpgsqlConnection(builder.ConnectionString);
        }

        /// <summary>
        /// Leaves out the system schemas (pg_*, information_schema).
        /// </summary>
        protected override string GetSchemaNamesQuery()
        {
            // The backslash escapes the underscore in LIKE, so only names starting with a literal
            // pg_ are dropped. pg_toast is excluded but pgdata is kept; an unescaped underscore
            // would match any character.
            return @"
            SELECT nspname as schema_name
            FROM pg_catalog.pg_namespace
            WHERE nspname NOT LIKE 'pg\_%' AND nspname <> 'information_schema'
            ORDER BY nspname";
        }
    }
}
