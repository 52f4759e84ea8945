/*
 * Builds the setup actions that install, replace or remove the database functions and stored
 * procedures behind access rights and the access cache, and appends them to a caller's
 * SetupActionGroup. All methods except the two reference-support ones and the PostgreSQL-only one
 * return without adding anything unless the platform is SQL Server or PostgreSQL. Create methods
 * pass a TableFunctions or StoredProcedures member, a folder name from the three static fields and
 * a DatabaseEngine derived from the platform. Delete methods name the object as text, and on
 * PostgreSQL also give its argument types. Create and delete methods come in pairs over largely
 * the same objects. The methods only append actions, except that CreateARFunctionActions reads the
 * server's feature set to decide one step.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.Database.Objects;
using SelroLia.DOCs.Server.Common.Validators;
using SelroLia.DOCs.ServerSetup.Actions.Extensions;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    /// <summary>
    /// Holds no state apart from the three read-only folder names at the end, so the order of the
    /// resulting actions is set by the order in which the caller invokes these methods.
    /// </summary>
    internal static class AccessRightsActionsFactory
    {
        /// <summary>
        /// Adds one action with no platform check, so every database platform gets it.
        /// </summary>
        internal static void SetMandatorySupportInReferences(SetupActionGroup actions)
        {
            actions.Add(new SetMandatorySupportInReferencesAction());
        }

        /// <summary>
        /// Like SetMandatorySupportInReferences, adds a single action whatever the platform.
        /// </summary>
        internal static void SetCredentialsSupportInReferences(SetupActionGroup actions)
        {
            actions.Add(new SetCredentialsSupportInReferencesAction());
        }

        /// <summary>
        /// Installs the access-rights functions and the ObjectHasLink procedure. On SQL Server it
        /// also removes older cache functions and supplies STRING_SPLIT when the server lacks it.
        /// Most creates set SkipActionIfItemExists = true with the function's name as ItemName.
        /// f_xGetAccessObjectGroupsAll and the three creates after the SQL Server block set it to
        /// false. ObjectHasLink, f_GetAccessObjects and f_GetAccessStages leave it unset.
        /// </summary>
        internal static void CreateARFunctionActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            // Derived from the platform before the platform check and passed to every
            // CreateDatabaseObjectAction below.
            DatabaseEngine databaseEngine = SelroLia.DOCs.Database.Extensions.DatabaseServerTypeExtension.GetDatabaseEngine(configuration.Database.Platform);
            bool isMSSql = configuration.Database.Platform == DatabaseServerType.SqlServer;
            bool isPostgreSql = configuration.Database.Platform == DatabaseServerType.PostgreSql;

            // Any other platform, for example Oracle, gets no actions from this method.
            if (!isMSSql && !isPostgreSql)
                return;

            // The DatabaseInfo is read only for its Features on SQL Server, and the using block
            // disposes it when the method ends. None of the actions added inside are given the
            // DatabaseInfo itself.
            using (DatabaseInfo database = configuration.CreateDatabaseInfo())
            {
                actions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetUserGroups, _programmabilityFunctionsTable, databaseEngine, "") { SkipActionIfItemExists = true, ItemName = "f_GetUserGroups", ItemType = RDBMSItemType.IsScalarFunction });
                actions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetUserGroupsOnly, _programmabilityFunctionsTable, databaseEngine, "") { SkipActionIfItemExists = true, ItemName = "f_GetUserGroupsOnly", ItemType = RDBMSItemType.IsScalarFunction });
                actions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_ObjectMainAccessGroups, _programmabilityFunctionsTable, databaseEngine, "") { SkipActionIfItemExists = true, ItemName = "f_ObjectMainAccessGroups", ItemType = RDBMSItemType.IsScalarFunction });

                actions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetAllUsers, _programmabilityFunctionsTable, databaseEngine, "") { SkipActionIfItemExists = true, ItemName = "f_GetAllUsers", ItemType = RDBMSItemType.IsScalarFunction });
                actions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetInactiveUsers, _programmabilityFunctionsTable, databaseEngine, "") { SkipActionIfItemExists = true, ItemName = "f_GetInactiveUsers", ItemType = RDBMSItemType.IsScalarFunction });

                // DeleteARFunctionActions drops these three rights-holder functions on PostgreSQL
                // with one, two and five integer arguments respectively.
                actions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetRightsHolders_All, _programmabilityFunctionsTable, databaseEngine, "") { SkipActionIfItemExists = true, ItemName = "f_GetRightsHolders_All", ItemType = RDBMSItemType.IsScalarFunction });
                actions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetRightsHolders_Stage, _programmabilityFunctionsTable, databaseEngine, "") { SkipActionIfItemExists = true, ItemName = "f_GetRightsHolders_Stage", ItemType = RDBMSItemType.IsScalarFunction });
                actions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetRightsHolders_Reference, _programmabilityFunctionsTable, databaseEngine, "") { SkipActionIfItemExists = true, ItemName = "f_GetRightsHolders_Reference", ItemType = RDBMSItemType.IsScalarFunction });
                actions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_xGetLinkAccessRights, _programmabilityFunctionsTable, databaseEngine, "") { SkipActionIfItemExists = true, ItemName = "f_xGetLinkAccessRights", ItemType = RDBMSItemType.IsScalarFunction });
                // This procedure and the two functions after it set no skip flag, so they keep
                // whatever default the action class gives.
                actions.Add(new CreateDatabaseObjectAction<StoredProcedures>(StoredProcedures.ObjectHasLink, _programmabilityStoredProcedures, databaseEngine, ""));
                actions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetAccessObjects, _programmabilityFunctionsTable, databaseEngine, ""));
                actions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetAccessStages, _programmabilityFunctionsTable, databaseEngine, ""));
                actions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetAccessGroups, _programmabilityFunctionsTable, databaseEngine, "") { SkipActionIfItemExists = true, ItemName = "f_GetAccessGroups", ItemType = RDBMSItemType.IsScalarFunction });
                // Unlike its neighbours this create sets SkipActionIfItemExists = false, while
                // CreateSpecialARFunctionActions adds the same function with true.
                actions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_xGetAccessObjectGroupsAll, _programmabilityFunctionsTable, databaseEngine, "") { SkipActionIfItemExists = false, ItemName = "f_xGetAccessObjectGroupsAll", ItemType = RDBMSItemType.IsScalarFunction });

                // The removals below happen on SQL Server only; on PostgreSQL the method goes
                // straight to the three creates after this block.
                if (isMSSql)
                {
                    // f_GetAccessForObjects, f_GetAccessForOwner and f_GetAccessForStages are
                    // removed and not recreated by this method. The folder literal equals
                    // _programmabilityFunctionsTable.
                    actions.Add(new DeleteFunctionAction("f_GetAccessForObjects", "Programmability.Functions.Table"));
                    actions.Add(new DeleteFunctionAction("f_GetAccessForOwner", "Programmability.Functions.Table"));
                    actions.Add(new DeleteFunctionAction("f_GetAccessForStages", "Programmability.Functions.Table"));
                    actions.Add(new DeleteFunctionAction("f_GetAccessForCache", "Programmability.Functions.Table"));
                    actions.Add(new DeleteFunctionAction("f_GetAccessStagesForCache", "Programmability.Functions.Table"));

                    // f_GetActiveUsers, f_GetAccessForCache and f_GetAccessStagesForCache are
                    // deleted here and created again after the block. On SQL Server, each delete
                    // is added ahead of the matching create.
                    actions.Add(new DeleteFunctionAction("f_GetActiveUsers", "Programmability.Functions.Table"));

                    // The as-cast gives null when Features is not a SqlServerFeatures, and then
                    // the STRING_SPLIT step is skipped entirely.
                    var sqlFeatures = database.Database.Features as SelroLia.DOCs.Database.SqlServer.SqlServerFeatures;

                    // Only a server that reports no built-in STRING_SPLIT gets the function-based
                    // version. Where it is supported, nothing named STRING_SPLIT is dropped or
                    // created.
                    if (sqlFeatures != null && !sqlFeatures.IsSupported_StringSplit)
                    {
                        // The delete is added before the create, and the create sets
                        // SkipActionIfItemExists = false, so an existing STRING_SPLIT function is
                        // replaced rather than kept.
                        actions.Add(new DeleteFunctionAction("STRING_SPLIT", "Programmability.Functions.Table"));
                        actions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.STRING_SPLIT, _programmabilityFunctionsTable, databaseEngine, "") { SkipActionIfItemExists = false, ItemName = "STRING_SPLIT", ItemType = RDBMSItemType.IsScalarFunction });
                    }
                }

                // Added for both platforms. On SQL Server these follow the matching deletes above;
                // on PostgreSQL no delete precedes them.
                actions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetActiveUsers, _programmabilityFunctionsTable, databaseEngine, "") { SkipActionIfItemExists = false, ItemName = "f_GetActiveUsers", ItemType = RDBMSItemType.IsScalarFunction });
                actions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetAccessForCache, _programmabilityFunctionsTable, databaseEngine, "") { SkipActionIfItemExists = false, ItemName = "f_GetAccessForCache", ItemType = RDBMSItemType.IsScalarFunction });
                actions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetAccessStagesForCache, _programmabilityFunctionsTable, databaseEngine, "") { SkipActionIfItemExists = false, ItemName = "f_GetAccessStagesForCache", ItemType = RDBMSItemType.IsScalarFunction });
            }
        }

        /// <summary>
        /// Creates three PostgreSQL-only helper functions from the scalar metadata folder rather
        /// than the table-functions folder, and adds nothing for other platforms. Their ItemName
        /// values are lower case, the form PostgreSQL gives unquoted identifiers.
        /// </summary>
        internal static void AddPostgreARFunctionActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            // Computed before the platform check, so it is derived even when the method adds
            // nothing.
            DatabaseEngine databaseEngine = SelroLia.DOCs.Database.Extensions.DatabaseServerTypeExtension.GetDatabaseEngine(configuration.Database.Platform);

            if (configuration.Database.Platform == DatabaseServerType.PostgreSql)
            {
                actions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_ExistsFunction, _programmabilityFunctionsScalarMetaData, databaseEngine, "") { SkipActionIfItemExists = true, ItemName = "f_existsfunction", ItemType = RDBMSItemType.IsScalarFunction });
                actions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_ExistsTable, _programmabilityFunctionsScalarMetaData, databaseEngine, "") { SkipActionIfItemExists = true, ItemName = "f_existstable", ItemType = RDBMSItemType.IsScalarFunction });
                actions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_ExistsColumn, _programmabilityFunctionsScalarMetaData, databaseEngine, "") { SkipActionIfItemExists = true, ItemName = "f_existscolumn", ItemType = RDBMSItemType.IsScalarFunction });
            }
        }

        /// <summary>
        /// Creates four functions, each with SkipActionIfItemExists = true.
        /// DeleteSpecialARFunctionActions drops the same four in the reverse order.
        /// </summary>
        internal static void CreateSpecialARFunctionActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            DatabaseEngine databaseEngine = SelroLia.DOCs.Database.Extensions.DatabaseServerTypeExtension.GetDatabaseEngine(configuration.Database.Platform);

            bool isMSSql = configuration.Database.Platform == DatabaseServerType.SqlServer;
            bool isPostgreSql = configuration.Database.Platform == DatabaseServerType.PostgreSql;

            if (!isMSSql && !isPostgreSql)
                return;

            actions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_isObjectHasOwnRights, _programmabilityFunctionsTable, databaseEngine, "") { SkipActionIfItemExists = true, ItemName = "f_isObjectHasOwnRights", ItemType = RDBMSItemType.IsScalarFunction });
            actions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_xGetAccessObjectGroupsAll, _programmabilityFunctionsTable, databaseEngine, "") { SkipActionIfItemExists = true, ItemName = "f_xGetAccessObjectGroupsAll", ItemType = RDBMSItemType.IsScalarFunction });
            actions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_ObjectMainAccessGroups, _programmabilityFunctionsTable, databaseEngine, "") { SkipActionIfItemExists = true, ItemName = "f_ObjectMainAccessGroups", ItemType = RDBMSItemType.IsScalarFunction });
            actions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_xGetLinkAccessRights, _programmabilityFunctionsTable, databaseEngine, "") { SkipActionIfItemExists = true, ItemName = "f_xGetLinkAccessRights", ItemType = RDBMSItemType.IsScalarFunction });
        }

        /// <summary>
        /// Drops the four functions through the Setup.DropFunction query. Each call gets the name
        /// from EnumToString and, on PostgreSQL, an argument-type list; on SQL Server the list is
        /// empty. PostgreSQL identifies a function by its name together with its argument types.
        /// For example, f_isObjectHasOwnRights is dropped as the version taking two integers.
        /// </summary>
        internal static void DeleteSpecialARFunctionActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            bool isMSSql = configuration.Database.Platform == DatabaseServerType.SqlServer;
            bool isPostgreSql = configuration.Database.Platform == DatabaseServerType.PostgreSql;

            if (!isMSSql && !isPostgreSql)
                return;

            actions.Add(new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, TableFunctions.f_xGetLinkAccessRights.EnumToString(), isPostgreSql ? "integer, integer, integer, integer[]" : ""));
            actions.Add(new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, TableFunctions.f_ObjectMainAccessGroups.EnumToString(), isPostgreSql ? "integer, integer, integer, integer, integer, integer, integer, integer[], integer[]" : ""));
            actions.Add(new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, TableFunctions.f_xGetAccessObjectGroupsAll.EnumToString(), isPostgreSql ? "integer, integer, integer[], integer"  : ""));
            actions.Add(new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, TableFunctions.f_isObjectHasOwnRights.EnumToString(), isPostgreSql ? "integer, integer" : ""));
        }

        /// <summary>
        /// Removes the objects CreateARFunctionActions adds before its SQL Server block: the
        /// ObjectHasLink procedure and thirteen functions. f_GetActiveUsers, f_GetAccessForCache,
        /// f_GetAccessStagesForCache and STRING_SPLIT are left in place.
        /// </summary>
        internal static void DeleteARFunctionActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            bool isMSSql = configuration.Database.Platform == DatabaseServerType.SqlServer;
            bool isPostgreSql = configuration.Database.Platform == DatabaseServerType.PostgreSql;

            if (!isMSSql && !isPostgreSql)
                return;

            // удаляем процедуру проверки ссылок
            actions.Add(new HiddenQueryAction("Setup.DropProcedure", SqlValidatorMode.None, StoredProcedures.ObjectHasLink.EnumToString(), isPostgreSql ? "integer,integer,integer,integer,integer[]" : ""));

            // Functions go through the Setup.DropFunction query, while the procedure above goes
            // through Setup.DropProcedure.
            actions.Add(new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, TableFunctions.f_GetAccessObjects.EnumToString(), isPostgreSql ? "integer,integer,integer,integer" : ""));
            actions.Add(new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, TableFunctions.f_GetAccessStages.EnumToString(), isPostgreSql ? "integer,integer" : ""));
            actions.Add(new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, TableFunctions.f_GetAccessGroups.EnumToString(), isPostgreSql ? "integer,integer" : ""));
            // Dropped with the same PostgreSQL signature that DeleteSpecialARFunctionActions uses:
            // seven integers followed by two integer arrays.
            actions.Add(new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, TableFunctions.f_ObjectMainAccessGroups.EnumToString(), isPostgreSql ? "integer,integer,integer,integer,integer,integer,integer,integer[],integer[]" : ""));

            actions.Add(new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, TableFunctions.f_GetUserGroups.EnumToString(), isPostgreSql ? "integer" : ""));
            actions.Add(new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, TableFunctions.f_GetUserGroupsOnly.EnumToString(), isPostgreSql ? "integer" : ""));
            actions.Add(new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, TableFunctions.f_GetAllUsers.EnumToString(), isPostgreSql ? "integer" : ""));
            actions.Add(new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, TableFunctions.f_GetInactiveUsers.EnumToString(), isPostgreSql ? "integer" : ""));

            actions.Add(new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, TableFunctions.f_GetRightsHolders_All.EnumToString(), isPostgreSql ? "integer" : ""));
            actions.Add(new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, TableFunctions.f_GetRightsHolders_Stage.EnumToString(), isPostgreSql ? "integer, integer" : ""));
            actions.Add(new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, TableFunctions.f_GetRightsHolders_Reference.EnumToString(), isPostgreSql ? "integer, integer, integer, integer, integer" : ""));
            // Same PostgreSQL signature as in DeleteSpecialARFunctionActions: three integers and
            // an integer array.
            actions.Add(new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, TableFunctions.f_xGetLinkAccessRights.EnumToString(), isPostgreSql ? "integer,integer,integer,integer[]" : ""));
            actions.Add(new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, TableFunctions.f_xGetAccessObjectGroupsAll.EnumToString(), isPostgreSql ? "integer, integer, integer, integer, integer" : ""));
        }

        /// <summary>
        /// Installs the access-cache stage procedures and three functions for SQL Server or
        /// PostgreSQL. For older databases it first adds a maintenance script action.
        /// </summary>
        internal static void CreateARCProcedureActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            DatabaseEngine databaseEngine = SelroLia.DOCs.Database.Extensions.DatabaseServerTypeExtension.GetDatabaseEngine(configuration.Database.Platform);
            bool isMSSql = configuration.Database.Platform == DatabaseServerType.SqlServer;
            bool isPostgreSql = configuration.Database.Platform == DatabaseServerType.PostgreSql;

            if (!isMSSql && !isPostgreSql)
                return;

            // Uses <=, so for example version 15028 gets the script action with 17 and 18, and
            // 15029 does not.
            if (configuration.Context.DatabaseVersion <= 15028)
            {
                actions.Add(new MaintenanceScriptsAction("Maintenance.Optimization", 17, 18));
            }

            // Neither procedure sets a skip flag. Of the functions below, f_GetUserGroups and
            // f_GetUserGroupsOnly are also added by CreateARFunctionActions with the same
            // settings.
            actions.Add(new CreateDatabaseObjectAction<StoredProcedures>(StoredProcedures.accessCache_RefreshStage, _programmabilityStoredProcedures, databaseEngine, ""));
            actions.Add(new CreateDatabaseObjectAction<StoredProcedures>(StoredProcedures.accessCache_DeleteStage, _programmabilityStoredProcedures, databaseEngine, ""));

            // создать функции
            actions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetAccessObjectUsersAndGroups, _programmabilityFunctionsTable, databaseEngine, "") { SkipActionIfItemExists = true, ItemName = "f_GetAccessObjectUsersAndGroups", ItemType = RDBMSItemType.IsScalarFunction });
            actions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetUserGroups, _programmabilityFunctionsTable, databaseEngine, "") { SkipActionIfItemExists = true, ItemName = "f_GetUserGroups", ItemType = RDBMSItemType.IsScalarFunction });
            actions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetUserGroupsOnly, _programmabilityFunctionsTable, databaseEngine, "") { SkipActionIfItemExists = true, ItemName = "f_GetUserGroupsOnly", ItemType = RDBMSItemType.IsScalarFunction });
        }

        /// <summary>
        /// Deletes the access-cache procedures by name through DeleteProcedureAction, which takes
        /// no argument-type list. These include the two procedures CreateARCProcedureActions
        /// installs and others that no method here creates. It then drops that method's three
        /// functions through the signature-aware Setup.DropFunction query.
        /// </summary>
        internal static void DeleteARCProcedureActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            bool isMSSql = configuration.Database.Platform == DatabaseServerType.SqlServer;
            bool isPostgreSql = configuration.Database.Platform == DatabaseServerType.PostgreSql;

            if (!isMSSql && !isPostgreSql)
                return;

            // удалить процедуры
            actions.Add(new DeleteProcedureAction("accessCache_DeleteAuthor", _programmabilityStoredProcedures));
            actions.Add(new DeleteProcedureAction("accessCache_DeleteReference", _programmabilityStoredProcedures));
            actions.Add(new DeleteProcedureAction("accessCache_DeleteUser", _programmabilityStoredProcedures));
            actions.Add(new DeleteProcedureAction("accessCache_DeleteObject", _programmabilityStoredProcedures));
            actions.Add(new DeleteProcedureAction("accessCache_DeleteStage", _programmabilityStoredProcedures));

            actions.Add(new DeleteProcedureAction("accessCache_RefreshCache", _programmabilityStoredProcedures));

            actions.Add(new DeleteProcedureAction("accessCache_RefreshUser", _programmabilityStoredProcedures));
            actions.Add(new DeleteProcedureAction("accessCache_RefreshUserReferences", _programmabilityStoredProcedures));
            actions.Add(new DeleteProcedureAction("accessCache_RefreshUserReference", _programmabilityStoredProcedures));
            actions.Add(new DeleteProcedureAction("accessCache_RefreshUserObjects", _programmabilityStoredProcedures));
            actions.Add(new DeleteProcedureAction("accessCache_RefreshUserObject", _programmabilityStoredProcedures));

            actions.Add(new DeleteProcedureAction("accessCache_RefreshReferences", _programmabilityStoredProcedures));
            actions.Add(new DeleteProcedureAction("accessCache_RefreshReference", _programmabilityStoredProcedures));
            actions.Add(new DeleteProcedureAction("accessCache_RefreshObjects", _programmabilityStoredProcedures));
            actions.Add(new DeleteProcedureAction("accessCache_RefreshObject", _programmabilityStoredProcedures));

            actions.Add(new DeleteProcedureAction("accessCache_RefreshUserStages", _programmabilityStoredProcedures));
            actions.Add(new DeleteProcedureAction("accessCache_RefreshStages", _programmabilityStoredProcedures));
            actions.Add(new DeleteProcedureAction("accessCache_RefreshStage", _programmabilityStoredProcedures));

            actions.Add(new DeleteProcedureAction("accessCache_GetCorrectDataForESI", _programmabilityStoredProcedures));
            actions.Add(new DeleteProcedureAction("accessCache_GetCorrectDataFromESI", _programmabilityStoredProcedures));

            // On PostgreSQL this function is dropped as taking two integers, and the two group
            // functions after it as taking one.
            actions.Add(new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, TableFunctions.f_GetAccessObjectUsersAndGroups.ToString(), isPostgreSql ? "integer, integer" : ""));
            actions.Add(new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, TableFunctions.f_GetUserGroups.EnumToString(), isPostgreSql ? "integer" : ""));
            actions.Add(new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, TableFunctions.f_GetUserGroupsOnly.EnumToString(), isPostgreSql ? "integer" : ""));
        }

        /// <summary>
        /// Folder names given to the actions alongside each object. They are set once and shared by
        /// all the methods of the class.
        /// </summary>
        private static readonly string _programmabilityFunctionsTable = "Programmability.Functions.Table";
        /// <summary>
        /// Used by every procedure create and procedure delete in this class.
        /// </summary>
        private static readonly string _programmabilityStoredProcedures = "Programmability.StoredProcedures";
        /// <summary>
        /// Used only by AddPostgreARFunctionActions.
        /// </summary>
        private static readonly string _programmabilityFunctionsScalarMetaData = "Programmability.Functions.Scalar.MetaData";
    }
}
