/*
 * Runs setup actions that drop structure against throwaway PostgreSQL databases and checks the
 * catalog afterwards. Each test makes a database with a random name, builds the tables or function
 * it needs, runs one action through Run, which opens and always closes the action's connection,
 * then counts rows in information_schema. The database is dropped in a finally block, so a failing
 * assertion still removes it.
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
    /// Setup steps that drop structure on PostgreSQL: a system table column is dropped without the
    /// SQL Server procedure that clears its dependants, and a foreign key is dropped by its logical
    /// name (PostgreSQL keeps constraint names in lower case), a second run finding nothing to drop
    /// and not failing.
    /// </summary>
    public class DropActionsPostgreSqlTests
    {
        /// <summary>
        /// Pooling is off, so each helper connection really closes on Dispose and leaves no session
        /// open on the test database.
        /// </summary>
        private const string Server = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres;Pooling=false";

        [Fact]
        public void SystemTableColumnIsDropped()
        {
            WithDatabase(name =>
            {
                Execute(name, "CREATE TABLE \"Items\" (\"Id\" int PRIMARY KEY, \"Obsolete\" int, \"Name\" varchar(50))");

                // Id and Name must survive, so only the named column is removed: 3 columns before,
                // 2 after.
                Run(new DeleteSystemTableFieldAction("Items", "Obsolete"), name);

                Assert.Equal(0L, Scalar(name, "SELECT count(*) FROM information_schema.columns WHERE table_name = 'Items' AND column_name = 'Obsolete'"));
                Assert.Equal(2L, Scalar(name, "SELECT count(*) FROM information_schema.columns WHERE table_name = 'Items'"));
            });
        }

        [Fact]
        public void ForeignKeyIsDroppedAndASecondRunDoesNothing()
        {
            WithDatabase(name =>
            {
                Execute(name, "CREATE TABLE \"Owners\" (\"Id\" int PRIMARY KEY)");
                // The constraint is created in lower case, while the action below is given
                // FK_Items_Owners, so the drop has to match the name without regard to case.
                Execute(name, "CREATE TABLE \"Items\" (\"Id\" int PRIMARY KEY, \"OwnerId\" int CONSTRAINT fk_items_owners REFERENCES \"Owners\" (\"Id\"))");

                Run(new DeleteForeignKeyConstraintAction("Items", "FK_Items_Owners"), name);
                Assert.Equal(0L, Scalar(name, "SELECT count(*) FROM information_schema.table_constraints WHERE constraint_type = 'FOREIGN KEY'"));

                // The second run finds no such constraint and must not throw.
                Run(new DeleteForeignKeyConstraintAction("Items", "FK_Items_Owners"), name);
                // Owner 42 does not exist, so this insert only succeeds because the foreign key is
                // really gone.
                Execute(name, "INSERT INTO \"Items\" VALUES (1, 42)");
            });
        }

        [Fact]
        public void AutoFunctionsOfTheSchemaAreDropped()
        {
            WithDatabase(name =>
            {
                // Created without a schema, so it lands in the default schema, which is first on
                // the search path set in Execute.
                Execute(name, "CREATE FUNCTION autofn_1() RETURNS int AS 'SELECT 1' LANGUAGE sql");

                Run(new DropAutoFunctionsAction(), name);

                Assert.Equal(0L, Scalar(name, "SELECT count(*) FROM information_schema.routines WHERE routine_name = 'autofn_1'"));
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
                // Closing in finally keeps a failed Run from leaving a session that would block
                // the database drop.
                action.CloseConnection();
            }
        }

        private static void WithDatabase(Action<string> job)
        {
            // Twelve hex characters of a GUID keep names distinct between runs; they are lower
            // case, so the unquoted name needs no quoting.
            string name = "docs_db068_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // Run on the server connection, since a database cannot be created or dropped from a
            // connection to itself.
            Execute(Server, "CREATE DATABASE " + name, true);
            try
            {
                job(name);
            }
            finally
            {
                // Idle pooled connections are closed first, because PostgreSQL refuses to drop a
                // database that still has sessions.
                NpgsqlConnection.ClearAllPools();
                Execute(Server, "DROP DATABASE IF EXISTS " + name, true);
            }
        }

        private static void Execute(string name, string sql, bool server = false)
        {
            // When server is true, name is already a full connection string; otherwise it is a
            // database name, and the search path puts the default schema first so unqualified
            // tables are created there.
            using (var connection = new NpgsqlConnection(server ? name : Server + ";Database=" + name + ";Search Path=" + PostgreSqlDatabaseGateway.DefaultSchema + ",public"))
            {
                connection.Open();
                if (!server)
                {
                    // The default schema is created on each connection before the statement, since
                    // a fresh database has only public.
                    using (var schema = new NpgsqlCommand("CREATE SCHEMA IF NOT EXISTS " + PostgreSqlDatabaseGateway.DefaultSchema, connection))
                        schema.ExecuteNonQuery();
                }
                using (var command = new NpgsqlCommand(sql, connection))
                    command.ExecuteNonQuery();
            }
        }

        private static long Scalar(string name, string sql)
        {
            // No search path is set here; the information_schema queries filter by table or
            // routine name and do not depend on it.
            using (var connection = new NpgsqlConnection(Server + ";Database=" + name))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                    return Convert.ToInt64(command.ExecuteScalar());
            }
        }
    }
}
