using System.Collections.Generic;
using Npgsql;

namespace SelroLia.DOCs.Tests.Helpers
{
    /// <summary>
    /// The PostgreSQL server the tests use (127.0.0.1:5432, postgres/postgres, as .ci/run sets it up):
    /// statements and queries run beside the product's own code.
    /// </summary>
    internal static class PostgreSql
    {
        public const string ServerConnectionString = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres;Pooling=false";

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
