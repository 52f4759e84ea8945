/*
 * Tests ConvertOldACLToxAccessRightsAction on PostgreSQL with minimal tables built by raw SQL.
 * WithDatabase creates a uniquely named database over the server connection and drops it in a
 * finally block. Execute and Scalar open a fresh non-pooled connection per statement, with a
 * search path that puts the default schema ahead of public, so unqualified table names resolve
 * there. Run opens the action's own connection, runs the action and closes the connection even on
 * failure.
 */
using System;
using Npgsql;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.ServerSetup.Actions;
using Xunit;

namespace SelroLia.DOCs.Tests.Part068
{
    /// <summary>
    /// The old-rights conversion on PostgreSQL: rights of the old xACLList table move into
    /// xAccessRights (command 5 rows kept, the command taken from the access group), a command 7
    /// row is added per parameter group with a class; where xACLList is missing nothing changes.
    /// </summary>
    public class ConvertOldACLPostgreSqlTests
    {
        /// <summary>
        /// Pooling=false makes every connection really close, so the final DROP DATABASE meets no
        /// idle session.
        /// </summary>
        private const string Server = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres;Pooling=false";

        /// <summary>
        /// Shared xAccessRights layout: the columns of xACLList plus AccessCommand.
        /// </summary>
        private const string RightsTable = "CREATE TABLE \"xAccessRights\" (\"AccessCommand\" int, \"AccessGroupID\" int, \"Id\" int, \"ObjectID\" int, \"Allow\" int, \"ObjectType\" int, \"TimeStamp\" int)";

        [Fact]
        public void WithoutOldTableTheRightsStayUntouched()
        {
            WithDatabase(name =>
            {
                Execute(name, RightsTable);
                Execute(name, "INSERT INTO \"xAccessRights\" (\"AccessCommand\", \"AccessGroupID\") VALUES (1, 2)");

                Run(new ConvertOldACLToxAccessRightsAction(), name);

                Assert.Equal(1L, Scalar(name, "SELECT count(*) FROM \"xAccessRights\""));
            });
        }

        [Fact]
        public void OldRightsAreMovedAndGroupsWithClassesGetCommand7()
        {
            WithDatabase(name =>
            {
                Execute(name, RightsTable);
                // Row (5, 3) is a command-5 right that must stay; row (1, 2) is not among the rows
                // expected afterwards.
                Execute(name, "INSERT INTO \"xAccessRights\" (\"AccessCommand\", \"AccessGroupID\") VALUES (1, 2), (5, 3)");
                Execute(name, "CREATE TABLE \"xACLList\" (\"AccessGroupID\" int, \"Id\" int, \"ObjectID\" int, \"Allow\" int, \"ObjectType\" int, \"TimeStamp\" int)");
                Execute(name, "INSERT INTO \"xACLList\" VALUES (10, 100, 1000, 1, 4, 7)");
                Execute(name, "CREATE TABLE \"AccessGroups\" (\"PK\" int, \"ObjectId\" int)");
                // Group 10 has ObjectId 77, which becomes the moved row's AccessCommand; group 11
                // has no xACLList row.
                Execute(name, "INSERT INTO \"AccessGroups\" VALUES (10, 77), (11, 88)");
                Execute(name, "CREATE TABLE \"ParameterGroups\" (\"PK\" int, \"ClassId\" int)");
                // Only group 20 has a non-zero ClassId, so only it yields a command-7 row, with
                // AccessGroupID 30 (its class) and ObjectID 20 (its PK).
                Execute(name, "INSERT INTO \"ParameterGroups\" VALUES (20, 30), (21, 0)");

                Run(new ConvertOldACLToxAccessRightsAction(), name);

                // 3 = the kept command-5 row + the moved xACLList row + one command-7 row, so the
                // command-1 row is gone.
                Assert.Equal(3L, Scalar(name, "SELECT count(*) FROM \"xAccessRights\""));
                Assert.Equal(1L, Scalar(name, "SELECT count(*) FROM \"xAccessRights\" WHERE \"AccessCommand\" = 5 AND \"AccessGroupID\" = 3"));
                Assert.Equal(1L, Scalar(name, "SELECT count(*) FROM \"xAccessRights\" WHERE \"AccessCommand\" = 77 AND \"AccessGroupID\" = 10 AND \"Id\" = 100 AND \"ObjectID\" = 1000 AND \"Allow\" = 1 AND \"ObjectType\" = 4 AND \"TimeStamp\" = 7"));
                Assert.Equal(1L, Scalar(name, "SELECT count(*) FROM \"xAccessRights\" WHERE \"AccessCommand\" = 7 AND \"AccessGroupID\" = 30 AND \"ObjectID\" = 20"));
            });
        }

        private static void Run(DatabaseAction action, string name)
        {
            action.OpenConnection(DatabaseServerType.PostgreSql, "127.0.0.1", name, "postgres", "postgres", 5432);
            try
            {
                action.Run();
            }
            finally
            {
                action.CloseConnection();
            }
        }

        private static void WithDatabase(Action<string> job)
        {
            string name = "docs_acl068_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute(Server, "CREATE DATABASE " + name, true);
            try
            {
                job(name);
            }
            finally
            {
                NpgsqlConnection.ClearAllPools();
                Execute(Server, "DROP DATABASE IF EXISTS " + name, true);
            }
        }

        /// <summary>
        /// With server true, name is a full connection string; otherwise it is a database name, and
        /// the default schema is created if missing so the tables land in it.
        /// </summary>
        private static void Execute(string name, string sql, bool server = false)
        {
            using (var connection = new NpgsqlConnection(server ? name : Server + ";Database=" + name + ";Search Path=" + PostgreSqlDatabaseGateway.DefaultSchema + ",public"))
            {
                connection.Open();
                if (!server)
                {
                    using (var schema = new NpgsqlCommand("CREATE SCHEMA IF NOT EXISTS " + PostgreSqlDatabaseGateway.DefaultSchema, connection))
                        schema.ExecuteNonQuery();
                }
                using (var command = new NpgsqlCommand(sql, connection))
                    command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// count(*) returns bigint, hence the long results compared with 1L and 3L.
        /// </summary>
        private static long Scalar(string name, string sql)
        {
            using (var connection = new NpgsqlConnection(Server + ";Database=" + name + ";Search Path=" + PostgreSqlDatabaseGateway.DefaultSchema + ",public"))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                    return Convert.ToInt64(command.ExecuteScalar());
            }
        }
    }
}
