/*
 * Builds a full system schema through the setup actions, then saves and activates a reference
 * group named "Parts" that supports owners. A row is inserted with author 7 and owner 0. The
 * reference is then deactivated and activated again, and the test checks that activating the table
 * with existing rows filled the empty owner from the author. The same ImportContext is passed to
 * every group call. The connection opened by the root is closed before the database is dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.ServerSetup.Actions;
using Xunit;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part021
{
    /// <summary>
    /// A reference that supports owners, deactivated and activated again once its table holds an
    /// object: the object's empty owner is filled from its author.
    /// </summary>
    public class ReferenceActivationPostgreSqlTests
    {
        private sealed class SetupRoot : SetupAction
        {
        }

        [Fact]
        public void ActivatingAnExistingTableFillsEmptyOwnersFromAuthors()
        {
            string name = "docs_act021_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute(ServerConnectionString, "CREATE DATABASE " + name);
            try
            {
                // The schema and the pgcrypto extension are created in one command, with the
                // extension placed in the same default schema the gateway uses.
                Execute(ServerConnectionString + ";Database=" + name, "CREATE SCHEMA " + PostgreSqlDatabaseGateway.DefaultSchema +
                    "; CREATE EXTENSION IF NOT EXISTS pgcrypto SCHEMA " + PostgreSqlDatabaseGateway.DefaultSchema);
                var root = new SetupRoot();
                root.OpenConnection(DatabaseServerType.PostgreSql, "127.0.0.1", name, "postgres", "postgres", 5432);
                try
                {
                    // The steps run in list order: the case-insensitive collation step first, then
                    // one CreateSystemTableAction for each SystemTables value except Count.
                    var steps = new List<SetupAction> { new CreateCaseInsensitiveCollationForPostgreSqlAction() };
                    steps.AddRange(Enum.GetValues(typeof(SystemTables)).Cast<SystemTables>().Where(t => t != SystemTables.Count)
                        .Select(t => (SetupAction)new CreateSystemTableAction(t)));
                    foreach (var step in steps)
                    {
                        // Each step gets the root as Parent just before Run, so it works over the
                        // root's connection.
                        step.Parent = root;
                        step.Run();
                    }

                    var database = root.Database;
                    var groups = new ParameterGroupsGateway(database, ClientSessionData.CreateAdministratorSession());
                    // The group is a reference that supports owners and starts with no parameters.
                    // Its TableName "Parts" is the table the insert below writes into.
                    var parts = new ParameterGroup
                    {
                        Key = new GuidKey(Guid.NewGuid()),
                        GroupType = ParameterGroupType.Reference,
                        TableName = "Parts",
                        Caption = "Parts",
                        SupportsOwner = true,
                        Parameters = new ParameterInfoCollection(),
                    };
                    var import = new ImportContext(database, ImportMode.Replace);
                    // After this save and the activation that follows, the Parts table must exist,
                    // because the insert below writes into it.
                    groups.SaveParameterGroup(parts, null, null, import);
                    groups.SetReferenceActivityStatus(parts.Key.Id, true, import);

                    using (new DatabaseSession(database))
                    {
                        var insert = InsertQueryBuilder.Create(database.GetTableName("Parts"), database);
                        insert.SetFieldValue(insert.Field(SystemFields.Id), 1);
                        insert.SetFieldValue(insert.Field(SystemFields.AuthorId), 7);
                        // An OwnerId of 0 stands for the empty owner that activation is expected
                        // to fill in.
                        insert.SetFieldValue(insert.Field(SystemFields.OwnerId), 0);
                        insert.ExecuteNonQuery();
                    }

                    // The reference is deactivated and then activated again, so that the second
                    // activation meets a table that already holds a row.
                    groups.SetReferenceActivityStatus(parts.Key.Id, false, import);
                    groups.SetReferenceActivityStatus(parts.Key.Id, true, import);

                    // ExecuteInt reads the OwnerId of the single row. The expected value 7 is the
                    // AuthorId inserted above.
                    using (new DatabaseSession(database))
                        Assert.Equal(7, SelectQueryBuilder.Create(database.GetTableName("Parts"), database).AddField(SystemFields.OwnerId).ExecuteInt());
                }
                finally
                {
                    // The connection is closed before the outer finally clears caches and pools
                    // and drops the database.
                    root.CloseConnection();
                }
            }
            finally
            {
                ClearServerCaches();
                NpgsqlConnection.ClearAllPools();
                Execute(ServerConnectionString, "DROP DATABASE IF EXISTS " + name);
            }
        }
    }
}
