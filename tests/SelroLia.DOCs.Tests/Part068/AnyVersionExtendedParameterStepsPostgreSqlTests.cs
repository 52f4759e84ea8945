/*
 * Checks two update repair steps and the value-table key builder, each against a fresh PostgreSQL
 * database. WithDatabase creates a uniquely named database with only the default schema and drops
 * it afterwards. Each test builds just the tables it needs through setup actions, seeds rows by
 * raw SQL and runs the steps under one connection via RunSteps. Results are read back with the
 * shared Query helper and compared as strings or key lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.ServerSetup.Actions;
using SelroLia.DOCs.ServerSetup.Actions.Maintenance;
using Xunit;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part068
{
    /// <summary>
    /// The extended-parameter repair steps that every update runs, on tables created from the
    /// shipped structures: the type repair rewrites only rows whose TypeId is 0 (a Date parameter
    /// keeps its Type 0), and the link repair drops links with an empty group GUID while a link
    /// without a class stays; the value-table key step finds the key column on new value tables.
    /// </summary>
    public class AnyVersionExtendedParameterStepsPostgreSqlTests
    {
        /// <summary>
        /// Memberless concrete parent that holds the connection for the steps.
        /// </summary>
        private sealed class SetupRoot : SetupAction
        {
        }

        [Fact]
        public void UpdateRepairStepsRunOnTheShippedTablesAndTouchOnlyBrokenRows()
        {
            WithDatabase(name =>
            {
                RunSteps(name, new SetupAction[]
                {
                    new CreateSystemTableAction(ExtendedParameters.Tables.ExtendedParameters),
                    new CreateSystemTableAction(ExtendedParameters.Tables.ExtendedParameterRefLinks),
                    new CreateSystemTableAction(ExtendedParameters.StorageTables.ExtendedParametersStorages),
                    new CreateSystemTableAction(SystemTables.ParameterGroups),
                });

                Guid group = Guid.NewGuid();
                Query(name, "INSERT INTO dbo.\"ParameterGroups\" (\"PK\", \"Guid\") VALUES (1, '" + group + "') RETURNING 0");
                // Row 1 has Type 0 with TypeId NULL, row 2 has TypeId 0 and is the one to be
                // repaired, and row 3 has TypeId 7, which must stay unchanged.
                Query(name, "INSERT INTO dbo.\"ExtendedParameters\" (\"PK\", \"Type\", \"TypeId\", \"ValueTypeId\") VALUES (1, 0, NULL, NULL), (2, 3, 0, 5), (3, 3, 7, 5) RETURNING 0");
                // Link 1 has a real group and an empty class guid; link 2 has the empty group guid
                // and is the only one expected to go.
                Query(name, "INSERT INTO dbo.\"ExtendedParameterRefLinks\" (\"PK\", \"Guid\", \"GroupGuid\", \"ClassGuid\") VALUES " +
                    "(1, '" + Guid.NewGuid() + "', '" + group + "', '" + Guid.Empty + "'), " +
                    "(2, '" + Guid.NewGuid() + "', '" + Guid.Empty + "', '" + Guid.NewGuid() + "') RETURNING 0");

                // The type repair runs before the refs repair, both over one connection.
                RunSteps(name, new SetupAction[] { new FixExtendedParametersTypeAction(), new FixExtendedParametersRefsAction() });

                var parameters = Query(name, "SELECT \"PK\", \"Type\", \"TypeId\", \"ValueTypeId\" FROM dbo.\"ExtendedParameters\" ORDER BY 1")
                    .Select(r => string.Join(" ", r.Select(v => v is DBNull ? "-" : v.ToString()))).ToArray();
                Assert.Equal(new[] { "1 0 - -", "2 3 24 800", "3 3 7 5" }, parameters);

                // Convert.ToInt32 accepts whatever integer type the PK column is read back as.
                var links = Query(name, "SELECT \"PK\" FROM dbo.\"ExtendedParameterRefLinks\" ORDER BY 1").Select(r => Convert.ToInt32(r[0])).ToArray();
                Assert.Equal(new[] { 1 }, links);
            });
        }

        [Fact]
        public void ObjectKeyStepFindsTheKeyOnValueTablesCreatedFromTheShippedStructures()
        {
            WithDatabase(name =>
            {
                // built shows the delegate actually ran, so a null keyBatch cannot come from the
                // delegate being skipped.
                bool built = false;
                Batch keyBatch = null;
                RunSteps(name, new SetupAction[]
                {
                    new CreateExtParametersValueTables(0, true),
                    new DatabaseDelegateAction(database =>
                    {
                        // Runs after the previous step has created the value tables; the test
                        // expects a null batch here.
                        keyBatch = CreateExtParametersValueTablesKeyBatchBuilder.Build(database, 0);
                        built = true;
                    }),
                });

                Assert.True(built);
                Assert.Null(keyBatch);
            });
        }

        private static void RunSteps(string name, IEnumerable<SetupAction> steps)
        {
            var root = new SetupRoot();
            root.OpenConnection(DatabaseServerType.PostgreSql, "127.0.0.1", name, "postgres", "postgres", 5432);
            try
            {
                foreach (var step in steps)
                {
                    step.Parent = root;
                    step.Run();
                }
            }
            finally
            {
                root.CloseConnection();
            }
        }

        private static void WithDatabase(Action<string> job)
        {
            string name = "docs_db068x_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute(ServerConnectionString, "CREATE DATABASE " + name);
            try
            {
                Execute(ServerConnectionString + ";Database=" + name, "CREATE SCHEMA " + PostgreSqlDatabaseGateway.DefaultSchema);
                job(name);
            }
            finally
            {
                // Pooled connections are cleared so DROP DATABASE finds none attached.
                NpgsqlConnection.ClearAllPools();
                Execute(ServerConnectionString, "DROP DATABASE IF EXISTS " + name);
            }
        }

    }
}
