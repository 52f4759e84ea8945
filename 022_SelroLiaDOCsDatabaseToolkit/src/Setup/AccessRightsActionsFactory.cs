/*
 * Builds the setup steps that create and drop the access-rights table functions, the access-cache
 * stored procedures and three PostgreSQL metadata helper functions. Each method reads the platform
 * from the setup configuration and appends actions to the caller's SetupActionGroup. Nothing is
 * executed here and no state is kept between calls. Every method adds something only for SQL
 * Server or PostgreSQL and adds nothing for any other platform. Creation uses
 * CreateDatabaseObjectAction with an enum member, a script location string and the engine resolved
 * from the platform. Removal uses HiddenQueryAction with a drop query key, or
 * DeleteProcedureAction by name.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseToolkit.Actions;
using SelroLia.DOCs.DatabaseToolkit.Checking;
using SelroLia.DOCs.DatabaseToolkit.Properties;
using SelroLia.DOCs.Directories;
using SelroLia.DOCs.FileServer;
using SelroLia.DOCs.Model.FileServerConfig.DatabaseProviderSettings;
using SelroLia.DOCs.Model.FileServerConfig.MSSQL;

namespace SelroLia.DOCs.DatabaseToolkit.Setup
{
    /// <summary>
    /// Static and stateless: its methods read the platform and, in one method, the database
    /// version, and change only the action group passed in. No method here calls another, so the
    /// caller decides which groups are built and in what sequence.
    /// </summary>
    internal static class AccessRightsActionsFactory
    {
        /// <summary>
        /// Queues creation of the access-rights table functions and the ObjectHasLink procedure,
        /// then a references-function step. The functions are appended in a fixed order and the
        /// group receives them in that sequence. The engine is resolved before the platform check
        /// but is used only by actions added after it, so an unsupported platform gets no actions.
        /// </summary>
        internal static void CreateARFunctionActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            // The engine comes from an extension on the platform value and is handed unchanged to
            // every creation action below.
            var engine = configuration.Database.Platform.GetDatabaseEngine();

            // Both flags compare the same platform value, so at most one is true. A platform that
            // is neither returns before anything is added.
            var isMsSql = configuration.Database.Platform == DatabaseServerType.SqlServer;
            var isPostgreSql = configuration.Database.Platform == DatabaseServerType.PostgreSql;

            if (!isMsSql && !isPostgreSql)
                return;

            //Функции предоставления прав доступа
            actions.Add(
                new CreateDatabaseObjectAction<TableFunctions>(
                    TableFunctions.f_GetUserGroups,
                    "Programmability.Functions.Table",
                    engine)
                {
                    CheckItemExistance = true,
                    ItemName = "f_GetUserGroups",
                    ItemType = RDBMSItemType.Function
                });
            // Each existence-checked function sets ItemName to the same text as the enum member
            // being created and sets ItemType to Function. As a result, the check and the creation
            // refer to one name.
            actions.Add(
                new CreateDatabaseObjectAction<TableFunctions>(
                    TableFunctions.f_GetUserGroupsOnly,
                    "Programmability.Functions.Table",
                    engine)
                {
                    CheckItemExistance = true,
                    ItemName = "f_GetUserGroupsOnly",
                    ItemType = RDBMSItemType.Function
                });
            // f_ObjectMainAccessGroupsSlow and f_ObjectMainAccessGroups are separate objects. For
            // PostgreSQL the drop step gives eight argument types for the first and nine for the
            // second, the extra one being a second integer array.
            actions.Add(
                new CreateDatabaseObjectAction<TableFunctions>(
                    TableFunctions.f_ObjectMainAccessGroupsSlow,
                    "Programmability.Functions.Table",
                    engine)
                {
                    CheckItemExistance = true,
                    ItemName = "f_ObjectMainAccessGroupsSlow",
                    ItemType = RDBMSItemType.Function
                });
            // f_ObjectMainAccessGroups is also queued with identical settings by
            // CreateSpecialARFunctionActions, so a group fed by both methods contains it twice.
            actions.Add(
                new CreateDatabaseObjectAction<TableFunctions>(
                    TableFunctions.f_ObjectMainAccessGroups,
                    "Programmability.Functions.Table",
                    engine)
                {
                    CheckItemExistance = true,
                    ItemName = "f_ObjectMainAccessGroups",
                    ItemType = RDBMSItemType.Function
                });
            // f_GetAllUsers and f_GetInactiveUsers each take a single integer argument on
            // PostgreSQL, as their drop steps show.
            actions.Add(
                new CreateDatabaseObjectAction<TableFunctions>(
                    TableFunctions.f_GetAllUsers,
                    "Programmability.Functions.Table",
                    engine)
                {
                    CheckItemExistance = true,
                    ItemName = "f_GetAllUsers",
                    ItemType = RDBMSItemType.Function
                });
            actions.Add(
                new CreateDatabaseObjectAction<TableFunctions>(
                    TableFunctions.f_GetInactiveUsers,
                    "Programmability.Functions.Table",
                    engine)
                {
                    CheckItemExistance = true,
                    ItemName = "f_GetInactiveUsers",
                    ItemType = RDBMSItemType.Function
                });

            // The three rights-holder functions differ in PostgreSQL arity. The drop steps give
            // one integer argument for _All, two for _Stage and five for _Reference.
            actions.Add(
                new CreateDatabaseObjectAction<TableFunctions>(
                    TableFunctions.f_GetRightsHolders_All,
                    "Programmability.Functions.Table",
                    engine)
                {
                    CheckItemExistance = true,
                    ItemName = "f_GetRightsHolders_All",
                    ItemType = RDBMSItemType.Function
                });
            actions.Add(
                new CreateDatabaseObjectAction<TableFunctions>(
                    TableFunctions.f_GetRightsHolders_Stage,
                    "Programmability.Functions.Table",
                    engine)
                {
                    CheckItemExistance = true,
                    ItemName = "f_GetRightsHolders_Stage",
                    ItemType = RDBMSItemType.Function
                });
            actions.Add(
                new CreateDatabaseObjectAction<TableFunctions>(
                    TableFunctions.f_GetRightsHolders_Reference,
                    "Programmability.Functions.Table",
                    engine)
                {
                    CheckItemExistance = true,
                    ItemName = "f_GetRightsHolders_Reference",
                    ItemType = RDBMSItemType.Function
                });
            // f_xGetLinkAccessRights is also queued with the same settings by
            // CreateSpecialARFunctionActions. Its PostgreSQL signature ends with an integer array.
            actions.Add(
                new CreateDatabaseObjectAction<TableFunctions>(
                    TableFunctions.f_xGetLinkAccessRights,
                    "Programmability.Functions.Table",
                    engine)
                {
                    CheckItemExistance = true,
                    ItemName = "f_xGetLinkAccessRights",
                    ItemType = RDBMSItemType.Function
                });
            // ObjectHasLink is a stored procedure, so the action is typed on StoredProcedures and
            // uses the stored-procedure script location. This procedure and the next two functions
            // set no existence-check properties, so they keep the action's defaults.
            actions.Add(
                new CreateDatabaseObjectAction<StoredProcedures>
                    (StoredProcedures.ObjectHasLink,
                    "Programmability.StoredProcedures",
                    engine));
            actions.Add(
                new CreateDatabaseObjectAction<TableFunctions>(
                    TableFunctions.f_GetAccessObjects,
                    "Programmability.Functions.Table",
                    engine));
            actions.Add(
                new CreateDatabaseObjectAction<TableFunctions>(
                    TableFunctions.f_GetAccessStages,
                    "Programmability.Functions.Table",
                    engine));
            // f_GetAccessGroups goes back to the existence-checked form used by the earlier
            // functions. Its PostgreSQL drop signature is two integers.
            actions.Add(
                new CreateDatabaseObjectAction<TableFunctions>(
                    TableFunctions.f_GetAccessGroups,
                    "Programmability.Functions.Table",
                    engine)
                {
                    CheckItemExistance = true,
                    ItemName = "f_GetAccessGroups",
                    ItemType = RDBMSItemType.Function
                });

            // Appended after every access-rights object above. Its only argument is a resource
            // text, so it carries no platform or engine value of its own.
            actions.Add(new CreateReferencesFunctionsAction(Properties.Resources.RefreshingOfStoredFunctionsForAccessRights));
        }

        /// <summary>
        /// Queues the three metadata helper functions for PostgreSQL only; SQL Server and every
        /// other platform get nothing. They are typed as TableFunctions but use the scalar metadata
        /// script location.
        /// </summary>
        internal static void AddPostgreARFunctionActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            var engine = configuration.Database.Platform.GetDatabaseEngine();

            if (configuration.Database.Platform == DatabaseServerType.PostgreSql)
            {
                // The item names here are lower case, the form in which PostgreSQL stores unquoted
                // identifiers, unlike the mixed-case names used for the functions shared with SQL
                // Server.
                actions.Add(
                    new CreateDatabaseObjectAction<TableFunctions>(
                    TableFunctions.f_ExistsFunction,
                    "Programmability.Functions.Scalar.MetaData",
                    engine)
                    {
                        CheckItemExistance = true,
                        ItemName = "f_existsfunction",
                        ItemType = RDBMSItemType.Function
                    });
                actions.Add(
                    new CreateDatabaseObjectAction<TableFunctions>(
                    TableFunctions.f_ExistsTable,
                    "Programmability.Functions.Scalar.MetaData",
                    engine)
                    {
                        CheckItemExistance = true,
                        ItemName = "f_existstable",
                        ItemType = RDBMSItemType.Function
                    });
                actions.Add(
                    new CreateDatabaseObjectAction<TableFunctions>(
                    TableFunctions.f_ExistsColumn,
                    "Programmability.Functions.Scalar.MetaData",
                    engine)
                    {
                        CheckItemExistance = true,
                        ItemName = "f_existscolumn",
                        ItemType = RDBMSItemType.Function
                    });
            }
        }

        /// <summary>
        /// Queues four access-rights functions for SQL Server and PostgreSQL. Two of them,
        /// f_ObjectMainAccessGroups and f_xGetLinkAccessRights, are also queued by
        /// CreateARFunctionActions with the same settings. Unlike that method, it adds neither the
        /// ObjectHasLink procedure nor the references-function step.
        /// </summary>
        internal static void CreateSpecialARFunctionActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            var engine = configuration.Database.Platform.GetDatabaseEngine();
            // Wraps the additions in a condition instead of returning early; the result for other
            // platforms is the same: no actions.
            if (configuration.Database.Platform == DatabaseServerType.SqlServer
                || configuration.Database.Platform == DatabaseServerType.PostgreSql)
            {
                actions.Add(
                    new CreateDatabaseObjectAction<TableFunctions>(
                        TableFunctions.f_isObjectHasOwnRights,
                        "Programmability.Functions.Table",
                        engine)
                    {
                        CheckItemExistance = true,
                        ItemName = "f_isObjectHasOwnRights",
                        ItemType = RDBMSItemType.Function
                    });
                // f_isObjectHasOwnRights and f_xGetAccessObjectGroupsAll are queued only by this
                // method, and neither appears among the drop steps in DeleteARFunctionActions.
                actions.Add(
                    new CreateDatabaseObjectAction<TableFunctions>(
                        TableFunctions.f_xGetAccessObjectGroupsAll,
                        "Programmability.Functions.Table",
                        engine)
                    {
                        CheckItemExistance = true,
                        ItemName = "f_xGetAccessObjectGroupsAll",
                        ItemType = RDBMSItemType.Function
                    });
                // These last two entries repeat, field for field, the ones in
                // CreateARFunctionActions.
                actions.Add(
                    new CreateDatabaseObjectAction<TableFunctions>(
                        TableFunctions.f_ObjectMainAccessGroups,
                        "Programmability.Functions.Table",
                        engine)
                    {
                        CheckItemExistance = true,
                        ItemName = "f_ObjectMainAccessGroups",
                        ItemType = RDBMSItemType.Function
                    });
                actions.Add(
                    new CreateDatabaseObjectAction<TableFunctions>(
                        TableFunctions.f_xGetLinkAccessRights,
                        "Programmability.Functions.Table",
                        engine)
                    {
                        CheckItemExistance = true,
                        ItemName = "f_xGetLinkAccessRights",
                        ItemType = RDBMSItemType.Function
                    });
            }
        }

        /// <summary>
        /// Queues drop steps for the objects created by CreateARFunctionActions, apart from the
        /// references-function step. Each HiddenQueryAction gets a query key and a two-element
        /// array: the object name and an argument type list. The list is empty for SQL Server. For
        /// PostgreSQL it spells out the signature, because PostgreSQL can hold several functions
        /// under one name and identifies one by its name plus its argument types.
        /// </summary>
        internal static void DeleteARFunctionActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            var isMsSql = configuration.Database.Platform == DatabaseServerType.SqlServer;
            var isPostgreSql = configuration.Database.Platform == DatabaseServerType.PostgreSql;

            if (!isMsSql && !isPostgreSql)
                return;

            // Example: on PostgreSQL this step receives ObjectHasLink's name and
            // "integer,integer,integer,integer,integer[]", meaning five parameters with the last
            // being an integer array. On SQL Server the second element is empty.
            actions.Add(
                new HiddenQueryAction(
                    "Setup.DropProcedure",
                    new []
                    {
                        StoredProcedures.ObjectHasLink.EnumToString(),
                        isPostgreSql
                            ? "integer,integer,integer,integer,integer[]"
                            : ""
                    })); //Функции предоставления прав доступа

            // If a function's PostgreSQL parameters change, its type list here must change with
            // it, since name and types together pick the function to drop.
            actions.Add(
                new HiddenQueryAction(
                    "Setup.DropFunction",
                    new []
                    {
                        TableFunctions.f_GetAccessObjects.EnumToString(),
                        isPostgreSql
                            ? "integer,integer,integer,integer" 
                            : ""
                    }));

            actions.Add(
                new HiddenQueryAction(
                    "Setup.DropFunction",
                    new []
                    {
                        TableFunctions.f_GetAccessStages.EnumToString(),
                        isPostgreSql 
                            ?"integer,integer"
                            : ""
                    }));

            actions.Add(
                new HiddenQueryAction(
                    "Setup.DropFunction",
                    new []
                    {
                        TableFunctions.f_GetAccessGroups.EnumToString(),
                        isPostgreSql 
                            ?"integer,integer"
                            : ""
                    }));

            // Eight types, the last an integer array. The next entry for f_ObjectMainAccessGroups
            // has nine, ending in two integer arrays.
            actions.Add(
                new HiddenQueryAction(
                    "Setup.DropFunction",
                    new []
                    {
                        TableFunctions.f_ObjectMainAccessGroupsSlow.ToString(),
                        isPostgreSql 
                            ?"integer,integer,integer,integer,integer,integer,integer,integer[]"
                            : ""
                    }));
            actions.Add(
                new HiddenQueryAction(
                    "Setup.DropFunction",
                    new []
                    {
                        TableFunctions.f_ObjectMainAccessGroups.ToString(),
                        isPostgreSql 
                            ?"integer,integer,integer,integer,integer,integer,integer,integer[],integer[]"
                            : ""
                    })); 
            // The single-integer signature is shared by f_GetUserGroups, f_GetUserGroupsOnly,
            // f_GetAllUsers, f_GetInactiveUsers and f_GetRightsHolders_All.
            actions.Add(
                new HiddenQueryAction(
                    "Setup.DropFunction",
                    new []
                    {
                        TableFunctions.f_GetUserGroups.ToString(),
                        isPostgreSql
                            ?"integer"
                            : ""
                    }));
            actions.Add(
                new HiddenQueryAction(
                    "Setup.DropFunction",
                    new []
                    {
                        TableFunctions.f_GetUserGroupsOnly.ToString(),
                        isPostgreSql 
                            ?"integer"
                            : ""
                    }));
            actions.Add(
                new HiddenQueryAction(
                    "Setup.DropFunction",
                    new []
                    {
                        TableFunctions.f_GetAllUsers.ToString(),
                        isPostgreSql 
                            ?"integer"
                            : ""
                    }));
            actions.Add(
                new HiddenQueryAction(
                    "Setup.DropFunction",
                    new []
                    {
                        TableFunctions.f_GetInactiveUsers.ToString(),
                        isPostgreSql 
                            ?"integer"
                            : ""
                    }));
            actions.Add(
                new HiddenQueryAction(
                    "Setup.DropFunction",
                    new []
                    {
                        TableFunctions.f_GetRightsHolders_All.ToString(),
                        isPostgreSql 
                            ?"integer"
                            : ""
                    }));
            // Some type lists have a space after each comma and others do not. Each is passed
            // exactly as written.
            actions.Add(
                new HiddenQueryAction(
                    "Setup.DropFunction",
                    new []
                    {
                        TableFunctions.f_GetRightsHolders_Stage.ToString(),
                        isPostgreSql 
                            ?"integer, integer"
                            : ""
                    }));
            actions.Add(
                new HiddenQueryAction(
                    "Setup.DropFunction",
                    new []
                    {
                        TableFunctions.f_GetRightsHolders_Reference.ToString(),
                        isPostgreSql 
                            ?"integer, integer, integer, integer, integer"
                            : ""
                    }));
            // f_xGetLinkAccessRights is the last drop step, with three integers followed by an
            // integer array on PostgreSQL.
            actions.Add(
                new HiddenQueryAction(
                    "Setup.DropFunction",
                    new []
                    {
                        TableFunctions.f_xGetLinkAccessRights.ToString(),
                        isPostgreSql 
                            ?"integer,integer,integer,integer[]"
                            : ""
                    }));
        }

        /// <summary>
        /// Queues creation of the eighteen access-cache stored procedures and the
        /// f_GetAccessObjectUsersAndGroups function for SQL Server and PostgreSQL. On databases at
        /// version 15028 or below it first queues a maintenance scripts action, so that action
        /// comes before every procedure in the group.
        /// </summary>
        internal static void CreateARCProcedureActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            // Resolved once and shared by every creation action in this method.
            var engine = configuration.Database.Platform.GetDatabaseEngine();

            var isMsSql = configuration.Database.Platform == DatabaseServerType.SqlServer;
            var isPostgreSql = configuration.Database.Platform == DatabaseServerType.PostgreSql;

            if (!isMsSql && !isPostgreSql)
                return;

            // Inclusive bound: a database at 15028 gets the extra action and one at 15029 does
            // not. The values 17 and 18 are passed to the action together with the
            // "Maintenance.Optimization" location.
            if (configuration.Context.DatabaseVersion <= 15028)
            {
                actions.Add(
                    new MaintenanceScriptsAction(
                        "Maintenance.Optimization",
                        17, 18));
            }
            
            // The refresh procedures are queued first: stage, object and reference, then the
            // per-user variants, the user refresh and the cache refresh. The delete procedures
            // follow. None of the procedures set existence-check properties.
            actions.Add(
                new CreateDatabaseObjectAction<StoredProcedures>(
                    StoredProcedures.accessCache_RefreshStage,
                    "Programmability.StoredProcedures",
                    engine));
            actions.Add(
                new CreateDatabaseObjectAction<StoredProcedures>(
                    StoredProcedures.accessCache_RefreshStages,
                    "Programmability.StoredProcedures",
                    engine));
            actions.Add(
                new CreateDatabaseObjectAction<StoredProcedures>(
                    StoredProcedures.accessCache_RefreshUserStages,
                    "Programmability.StoredProcedures",
                    engine));
            actions.Add(
                new CreateDatabaseObjectAction<StoredProcedures>(
                    StoredProcedures.accessCache_RefreshObject,
                    "Programmability.StoredProcedures",
                    engine));
            actions.Add(
                new CreateDatabaseObjectAction<StoredProcedures>(
                    StoredProcedures.accessCache_RefreshObjects,
                    "Programmability.StoredProcedures",
                    engine));
            actions.Add(
                new CreateDatabaseObjectAction<StoredProcedures>(
                    StoredProcedures.accessCache_RefreshReference,
                    "Programmability.StoredProcedures",
                    engine));
            actions.Add(
                new CreateDatabaseObjectAction<StoredProcedures>(
                    StoredProcedures.accessCache_RefreshReferences,
                    "Programmability.StoredProcedures",
                    engine));
            actions.Add(
                new CreateDatabaseObjectAction<StoredProcedures>(
                    StoredProcedures.accessCache_RefreshUserObject,
                    "Programmability.StoredProcedures",
                    engine));
            actions.Add(
                new CreateDatabaseObjectAction<StoredProcedures>(
                    StoredProcedures.accessCache_RefreshUserObjects,
                    "Programmability.StoredProcedures",
                    engine));
            actions.Add(
                new CreateDatabaseObjectAction<StoredProcedures>(
                    StoredProcedures.accessCache_RefreshUserReference,
                    "Programmability.StoredProcedures",
                    engine));
            actions.Add(
                new CreateDatabaseObjectAction<StoredProcedures>(
                    StoredProcedures.accessCache_RefreshUserReferences,
                    "Programmability.StoredProcedures",
                    engine));
            actions.Add(
                new CreateDatabaseObjectAction<StoredProcedures>(
                    StoredProcedures.accessCache_RefreshUser,
                    "Programmability.StoredProcedures",
                    engine));
            actions.Add(
                new CreateDatabaseObjectAction<StoredProcedures>(
                    StoredProcedures.accessCache_RefreshCache,
                    "Programmability.StoredProcedures",
                    engine));
            // The delete procedures for user, stage, reference, object and author come after all
            // refresh procedures. DeleteARCProcedureActions removes these five first.
            actions.Add(
                new CreateDatabaseObjectAction<StoredProcedures>(
                    StoredProcedures.accessCache_DeleteUser,
                    "Programmability.StoredProcedures",
                    engine));
            actions.Add(
                new CreateDatabaseObjectAction<StoredProcedures>(
                    StoredProcedures.accessCache_DeleteStage,
                    "Programmability.StoredProcedures",
                    engine));
            actions.Add(
                new CreateDatabaseObjectAction<StoredProcedures>(
                    StoredProcedures.accessCache_DeleteReference,
                    "Programmability.StoredProcedures",
                    engine));
            actions.Add(
                new CreateDatabaseObjectAction<StoredProcedures>(
                    StoredProcedures.accessCache_DeleteObject,
                    "Programmability.StoredProcedures",
                    engine));
            actions.Add(
                new CreateDatabaseObjectAction<StoredProcedures>(
                    StoredProcedures.accessCache_DeleteAuthor,
                    "Programmability.StoredProcedures",
                    engine));
            // This is the only function in this method and the only entry with existence-check
            // settings. It is queued after all eighteen procedures.
            actions.Add(
                new CreateDatabaseObjectAction<TableFunctions>(
                    TableFunctions.f_GetAccessObjectUsersAndGroups,
                    "Programmability.Functions.Table",
                    engine)
                {
                    CheckItemExistance = true,
                    ItemName = "f_GetAccessObjectUsersAndGroups",
                    ItemType = RDBMSItemType.Function
                });
        }

        /// <summary>
        /// Queues removal of what CreateARCProcedureActions creates, apart from the maintenance
        /// scripts action. The eighteen procedures are removed by name in exactly the reverse of
        /// their creation order. The function is dropped last through the drop-function query.
        /// </summary>
        internal static void DeleteARCProcedureActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            var isMsSql = configuration.Database.Platform == DatabaseServerType.SqlServer;
            var isPostgreSql = configuration.Database.Platform == DatabaseServerType.PostgreSql;

            if (!isMsSql && !isPostgreSql)
                return;

            // Procedure names are string literals rather than enum members, so renaming a
            // StoredProcedures member does not change them.
            actions.Add(new DeleteProcedureAction("accessCache_DeleteAuthor", "Programmability.StoredProcedures"));
            actions.Add(new DeleteProcedureAction("accessCache_DeleteObject", "Programmability.StoredProcedures"));
            actions.Add(new DeleteProcedureAction("accessCache_DeleteReference", "Programmability.StoredProcedures"));
            actions.Add(new DeleteProcedureAction("accessCache_DeleteStage", "Programmability.StoredProcedures"));
            actions.Add(new DeleteProcedureAction("accessCache_DeleteUser", "Programmability.StoredProcedures"));
            actions.Add(new DeleteProcedureAction("accessCache_RefreshCache", "Programmability.StoredProcedures"));
            actions.Add(new DeleteProcedureAction("accessCache_RefreshUser", "Programmability.StoredProcedures"));
            actions.Add(new DeleteProcedureAction("accessCache_RefreshUserReferences", "Programmability.StoredProcedures"));
            actions.Add(new DeleteProcedureAction("accessCache_RefreshUserReference", "Programmability.StoredProcedures"));
            actions.Add(new DeleteProcedureAction("accessCache_RefreshUserObjects", "Programmability.StoredProcedures"));
            actions.Add(new DeleteProcedureAction("accessCache_RefreshUserObject", "Programmability.StoredProcedures"));
            actions.Add(new DeleteProcedureAction("accessCache_RefreshReferences", "Programmability.StoredProcedures"));
            actions.Add(new DeleteProcedureAction("accessCache_RefreshReference", "Programmability.StoredProcedures"));
            actions.Add(new DeleteProcedureAction("accessCache_RefreshObjects", "Programmability.StoredProcedures"));
            actions.Add(new DeleteProcedureAction("accessCache_RefreshObject", "Programmability.StoredProcedures"));
            actions.Add(new DeleteProcedureAction("accessCache_RefreshUserStages", "Programmability.StoredProcedures"));
            actions.Add(new DeleteProcedureAction("accessCache_RefreshStages", "Programmability.StoredProcedures"));
            actions.Add(new DeleteProcedureAction("accessCache_RefreshStage", "Programmability.StoredProcedures"));
            // Example: on PostgreSQL the parameters are the function name and "integer, integer";
            // on SQL Server the type list is empty.
            actions.Add(new HiddenQueryAction(
                "Setup.DropFunction", 
                new []
                {
                    TableFunctions.f_GetAccessObjectUsersAndGroups.ToString(),
                    isPostgreSql
                        ? "integer, integer"
                        : ""
                }));
        }
    }
}
