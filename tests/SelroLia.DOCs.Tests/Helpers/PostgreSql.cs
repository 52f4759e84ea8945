using System.Collections.Generic;
using Npgsql;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.Tests.Helpers
{
    /// <summary>
    /// The PostgreSQL server the tests use (127.0.0.1:5432, postgres/postgres, as .ci/run sets it up):
    /// statements and queries run beside the product's own code.
    /// </summary>
    internal static class PostgreSql
    {
        public const string ServerConnectionString = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres;Pooling=false";

        /// <summary>
        /// Empties the server's process-wide caches that the gateways fill from a database, so a
        /// test's database, dropped afterwards, leaves none of its classes, groups and system users to the next.
        /// </summary>
        public static void ClearServerCaches()
        {
            ParameterGroupCache.Clear();
            ParameterGroupTreeCache.Clear();
            ParameterInfoCache.Clear();
            ParameterGroupHierarchyCache.Clear();
            InstalledSystemParameterGroupCache.Clear();
            ParameterGroupOptionsCache.Clear();
            ParameterGroupDefaultStageCache.Clear();
            ClassesCache.Clear();
            GroupClassesCache.Clear();
            ChildObjectsCache.Clear();
            AccessCache.Instance.Clear();
            UsersGateway.AdministratorsGroupId = 0;
            UsersGateway.EvreTroId = 0;
            UsersGateway.EvreTroName = null;
        }

        public static void Execute(string connectionString, string sql)
        {
            using (var connection = new NpgsqlConnection(connectionString))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                    command.ExecuteNonQuery();
            }
        }

        /// <summary>The rows of a query on database name, each as its column values.</summary>
        public static List<object[]> Query(string name, string sql)
        {
            var rows = new List<object[]>();
            using (var connection = new NpgsqlConnection(ServerConnectionString + ";Database=" + name))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        rows.Add(values);
                    }
                }
            }

            return rows;
        }
    }
}
