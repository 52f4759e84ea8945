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
    /// Objects added to the Users system reference on PostgreSQL through ReferenceGateway.AddRecord
    /// (as the reference import adds them): each is written under its own object Guid, which the
    /// unique check and the users gateway read, so the users gateway finds the administrators group
    /// and the system user that the access cache starts from.
    /// </summary>
    public class UsersReferenceObjectsPostgreSqlTests
    {
        private sealed class SetupRoot : SetupAction
        {
        }

        [Fact]
        public void UsersGatewayFindsTheAdministratorsGroupAndSystemUserAddedToTheUsersReference()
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

                    var database = root.Database;
                    var groups = new ParameterGroupsGateway(database, null);
                    var parameters = new ParametersGateway(database, null);

                    var users = new ParameterGroup
                    {
                        Key = new GuidKey(SystemParameterGroups.Users),
                        GroupType = ParameterGroupType.Reference,
                        TableName = "Users",
                        Caption = "Users",
                        HierarchyType = ParameterGroupHierarchyType.None,
                        SupportsClasses = true,
                        SystemType = SystemObjectType.System,
                        Parameters = new ParameterInfoCollection(),
                        SystemParameters = new List<SystemFields> { SystemFields.ObjectGuid },
                    };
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

                    groups.SetReferenceActivityStatus(groups.GetParameterGroup(users.Key.Id, true), null, true, false);
                    ParameterGroupCache.Clear();
                    var read = new ParameterGroupsGateway(database, null).GetParameterGroup(SystemParameterGroups.Users, true, true, true, true);
                    // The record writer writes an object's Guid for the ObjectGuid system parameter; groups read
                    // back from the database carry no system parameters (nothing loads them yet).
                    read.SystemParameters = new List<SystemFields> { SystemFields.ObjectGuid };
                    var refGateway = new ReferenceGateway(database, ClientSessionData.CreateAdministratorSession(), read.Key.Id);
                    foreach (var g in new[] { Tuple.Create(SystemObjects.AdiministratorsGroup, "Administrators"), Tuple.Create(SystemObjects.EvreTro, "System user"), Tuple.Create(SystemObjects.AdiministratorObject, "Administrator") })
                    {
                        var obj = new ReferenceDataObject(g.Item1) { GroupId = read.Key.Id };
                        obj.Parameters.Add(new Parameter(read.Parameters.Find(SystemObjects.UserFullName).Key.Id, g.Item2));
                        refGateway.AddRecord(obj, checkAccess: false);
                    }

                    // The objects are written under their own Guid and the id generator reads the
                    // object id column: the access cache finds the administrators group and the
                    // system user by those Guids.
                    using (new DatabaseSession(database))
                        Assert.True(UsersGateway.InitSystemPropperties(-1, database));
                    Assert.True(UsersGateway.AdministratorsGroupId > 0);
                    Assert.True(UsersGateway.EvreTroId > 0);
                    Assert.NotEqual(UsersGateway.AdministratorsGroupId, UsersGateway.EvreTroId);

                    // The reference tree (as the exporter and the import read it) carries the
                    // parameters of its one-to-one user parameters table too.
                    ParameterGroupCollection tree;
                    using (new DatabaseSession(database))
                        tree = new ParameterGroupsGateway(database, null).GetParameterGroupTree(read.Key.Id, LoadChildParameterGroupsMode.All, true);
                    Assert.NotNull(tree.Find(SystemObjects.UserParameters).Parameters);
                }
                finally
                {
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
