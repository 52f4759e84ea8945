/*
 * Discovers SQL Server instances on the network and lists databases and schemas on a chosen
 * server, for connection pickers. Server discovery uses SqlDataSourceEnumerator. Database and
 * schema listing open a short-lived SqlConnection built by CreateConnection and hand it to
 * DatabaseFinder helpers. Schema listing runs the query returned by GetSchemaNamesQuery. Every
 * public method swallows exceptions and returns an empty collection, so callers cannot tell a
 * failure from an empty result.
 */
using System;
using System.Collections.Generic;
using System.Data.Sql;
using System.Data.SqlClient;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer
{
    internal sealed class SqlServerFinder : DatabaseFinder
    {
        /// <summary>
        /// These four system databases are passed to the base listing helper together with the
        /// connection.
        /// </summary>
        private static readonly HashSet<String> _systemDatabases = new HashSet<String>
        {
            "master",
            "model",
            "msdb",
            "tempdb"
        };

        public override IReadOnlyCollection<string> GetServerNames(bool useMachineName = false)
        {
            try
            {
                // The enumerator's table has the server name in column 0 and the instance name in
                // column 1. For "HOST" with instance "SQLEXPRESS" the entry becomes
                // "HOST\SQLEXPRESS". A default instance has an empty instance name and yields just
                // "HOST".
                var dt = SqlDataSourceEnumerator.Instance.GetDataSources();

                var list = new List<String>(dt.Rows.Count);
                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    var row = dt.Rows[i];
                    var instanceName = row[1].ToString();

                    if (instanceName.Length != 0)
                    {
                        instanceName = String.Format("{0}\\{1}", row[0], instanceName);
                    }
                    else
                    {
                        instanceName = row[0].ToString();
                    }

                    list.Add(instanceName);
                }

                // Sorting uses the default string comparer, which depends on the current culture.
                list.Sort();

                return list;
            }
            catch
            {
                return Array.Empty<string>();
            }
        }

        public override IReadOnlyCollection<string> GetDatabaseNames(string serverName, string userName, string password)
        {
            // A blank server name returns an empty list without trying to connect.
            if (String.IsNullOrWhiteSpace(serverName))
                return Array.Empty<string>();

            try
            {
                // The connection is disposed after the helper returns, whether or not the helper
                // opened it.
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

        public override IReadOnlyCollection<String> GetSchemaNames(String serverName, String userName, String password, String databaseName)
        {
            if (String.IsNullOrWhiteSpace(serverName))
                return Array.Empty<String>();

            try
            {
                using (var connection = CreateConnection(serverName, userName, password, databaseName))
                {
                    return GetSchemaNames(connection);
                }
            }
            catch
            {
                return Array.Empty<String>();
            }
        }

        /// <summary>
        /// With no user name the connection uses Windows authentication. Otherwise it uses SQL
        /// login, with a null password sent as an empty string. The catalog is set only when a
        /// database name is given, so database listing connects to the login's default database.
        /// </summary>
        private static SqlConnection CreateConnection(String serverName, String userName, String password, String databaseName = null)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = serverName,
            };

            if (String.IsNullOrEmpty(userName))
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = userName;
                builder.Password = password ?? String.Empty;
            }

            if (!String.IsNullOrEmpty(databaseName))
            {
                builder.InitialCatalog = databaseName;
            }

            return new SqlConnection(builder.ConnectionString);
        }

        protected override string GetSchemaNamesQuery()
        {
            // This leaves out the built-in schemas and those named after the fixed database roles,
            // so only user-created schemas and dbo come back.
            return @"
            SELECT name as schema_name
            FROM sys.schemas
            WHERE name NOT IN ('sys', 'INFORMATION_SCHEMA', 'guest', 'db_owner', 'db_accessadmin', 
                              'db_securityadmin', 'db_ddladmin', 'db_backupoperator', 
                              'db_datareader', 'db_datawriter', 'db_denydatareader', 
                              'db_denydatawriter')";
        }
    }
}
