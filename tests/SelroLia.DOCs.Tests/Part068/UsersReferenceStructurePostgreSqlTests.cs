/*
 * Builds the Users reference on a throwaway PostgreSQL database and checks what activation leaves
 * behind. The setup root opens one connection and runs the collation step, every system table step
 * and the extended-parameter table groups. The test then saves the reference group, its full-name
 * parameter and its one-to-one UserParameters group through the gateways and activates the
 * reference. The assertions check information_schema, the group read back with the cache cleared,
 * and the access cache refusing to start. Server caches, pools and the database are cleared in the
 * outer finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerSetup.Actions;
using Xunit;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part068
{
    /// <summary>
    /// The Users system reference made on PostgreSQL the way the reference import saves a structure:
    /// its parameter groups and parameters through 021's gateways, then the reference activated, which
    /// makes its tables; the reference reads back with its full-name parameter, and the access cache
    /// finds it and stops at the missing administrators group.
    /// </summary>
    public class UsersReferenceStructurePostgreSqlTests
    {
        /// <summary>
        /// An empty action that serves as Parent for every step and holds their shared connection.
        /// </summary>
        private sealed class SetupRoot : SetupAction
        {
        }

        [Fact]
        public void ActivatedUsersReferenceGetsItsTablesAndReadsBack()
        {
            string name = "docs_db068u_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute(ServerConnectionString, "CREATE DATABASE " + name);
            try
            {
                // As CreatePostgreSqlDatabaseAction leaves a new database: the schema with pgcrypto in it.
                Execute(ServerConnectionString + ";Database=" + name, "CREATE SCHEMA " + PostgreSqlDatabaseGateway.DefaultSchema +
                    "; CREATE EXTENSION IF NOT EXISTS pgcrypto SCHEMA " + PostgreSqlDatabaseGateway.DefaultSchema);

                var root = new SetupRoot();
                root.OpenConnection(DatabaseServerType.PostgreSql, "127.0.0.1", name, "postgres", "postgres", 5432);
                try
                {
                    // Steps run in list order: the collation step, every system table except
                    // Count, then the extended-parameter table actions that the factory adds to
                    // one group.
                    var steps = new List<SetupAction> { new CreateCaseInsensitiveCollationForPostgreSqlAction() };
                    steps.AddRange(Enum.GetValues(typeof(SystemTables)).Cast<SystemTables>().Where(t => t != SystemTables.Count)
                        .Select(t => (SetupAction)new CreateSystemTableAction(t)));
                    var extended = new SetupActionGroup("extended parameters");
                    SystemLogicActionsFactory.CreateExtParamsTablesActions(extended);
                    SystemLogicActionsFactory.CreateExtParamsValueSetsTablesActions(extended, false);
                    steps.Add(extended);
                    foreach (var step in steps)
                    {
                        step.Parent = root;
                        step.Run();
                    }

                    // root.Database is the gateway of the open setup connection, and all gateways
                    // below share it.
                    var database = root.Database;
                    var groups = new ParameterGroupsGateway(database, null);
                    var parameters = new ParametersGateway(database, null);

                    var users = new ParameterGroup
                    {
                        Key = new GuidKey(SystemParameterGroups.Users),
                        GroupType = ParameterGroupType.Reference,
                        TableName = "Users",
                        Caption = "Users",
                        HierarchyType = ParameterGroupHierarchyType.Complex,
                        SupportsClasses = true,
                        SystemType = SystemObjectType.System,
                        Parameters = new ParameterInfoCollection(),
                    };
                    // users.Key.Id is read after this save and used as the parameter's GroupId and
                    // the child group's MasterGroupId, so this save must come first.
                    groups.SaveParameterGroup(users);
                    parameters.SaveParameterInfo(new ParameterInfo(ParameterTypeId.NVarChar)
                    {
                        Key = new GuidKey(SystemObjects.UserFullName),
                        GroupId = users.Key.Id,
                        FieldName = "FullName",
                        Caption = "Full name",
                        Length = 255,
                        SystemType = SystemObjectType.System,
                    });
                    groups.SaveParameterGroup(new ParameterGroup
                    {
                        Key = new GuidKey(SystemObjects.UserParameters),
                        GroupType = ParameterGroupType.CommonTableOneToOne,
                        TableName = "UserParameters",
                        Caption = "User parameters",
                        MasterGroupId = users.Key.Id,
                        SystemType = SystemObjectType.System,
                        Parameters = new ParameterInfoCollection(),
                    });

                    // Activation receives the group as reloaded by its id. This is the step that
                    // makes the tables whose columns are checked next.
                    groups.SetReferenceActivityStatus(groups.GetParameterGroup(users.Key.Id, true), null, true, false);

                    // Each column comes back as "table.column". FullName comes from the
                    // parameter's FieldName, and ObjectId is a column of the one-to-one
                    // UserParameters table.
                    var columns = Query(name, "SELECT table_name || '.' || column_name FROM information_schema.columns WHERE table_schema = 'dbo'")
                        .Select(r => (string)r[0]).ToList();
                    Assert.Contains("Users.FullName", columns);
                    Assert.Contains("UserParameters.ObjectId", columns);

                    // Read back as UsersGateway.InitSystemPropperties reads it.
                    ParameterGroupCache.Clear();
                    // The cache was cleared just before, so this read goes to the database rather
                    // than returning the group saved above.
                    var read = new ParameterGroupsGateway(database, null).GetParameterGroup(SystemParameterGroups.Users, true, true, true, true);
                    Assert.NotNull(read);
                    // The parameter is found by its Guid and must keep the FieldName it was saved
                    // with.
                    Assert.Equal("FullName", read.Parameters.Find(SystemObjects.UserFullName).FieldName);

                    // The access cache finds the reference; with no administrators group among its
                    // objects it refuses to start.
                    Assert.Throws<GroupAdministratorsNotFoundException>(() => AccessCache.Instance.Initialize(database, -1, true));
                    // After the failed start, the cache must also report itself as not valid.
                    Assert.False(AccessCache.Instance.IsValid);
                }
                finally
                {
                    root.CloseConnection();
                }
            }
            finally
            {
                // The group cache and the access cache are process-wide and were filled from this
                // database. Server caches are cleared before the database is dropped.
                ClearServerCaches();
                NpgsqlConnection.ClearAllPools();
                Execute(ServerConnectionString, "DROP DATABASE IF EXISTS " + name);
            }
        }

    }
}
