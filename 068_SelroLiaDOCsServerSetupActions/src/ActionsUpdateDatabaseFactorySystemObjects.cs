/*
 * Builds the ordered list of schema and data upgrade steps for an existing database: it compares
 * the stored version number with a long series of thresholds and appends one action object per
 * step to a shared SetupActionGroup. AppendActions is the single entry point and passes the same
 * configuration and group to one appender per major version. Each appender adds its steps in the
 * order they must appear in the group. Platform flags for SQL Server, PostgreSQL and Oracle gate
 * the steps that differ by engine. CheckDbVersion13 handles the overlap between the three-digit
 * numbering and the 13xxx numbering. Database calls appear only inside lambdas handed to actions,
 * not while the list is being built.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Mail;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Objects;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Server.Common.Validators;
using SelroLia.DOCs.ServerSetup.Actions.Extensions;
using SelroLia.DOCs.ServerSetup.Configuration;
using ExtendedParametersTables = SelroLia.DOCs.Data.ExtendedParameters.Tables;
using ExtendedParametersValueTables = SelroLia.DOCs.Data.ExtendedParameters.ValueTables;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    internal static partial class ActionsUpdateDatabaseFactorySystemObjects
    {
        /// <summary>
        /// Calls the per-version appenders in ascending order, all writing into one updateActions
        /// group, so steps for older thresholds land before newer ones. Every check is a plain
        /// integer comparison with configuration.Context.DatabaseVersion. The bands grow: hundreds,
        /// then 13xxx, 15xxx, 16xxx, five-digit 17xxx, then nine-digit 17xxxxxxx and 18xxxxxxx. A
        /// database in a low band therefore passes every check in the higher bands. For example,
        /// 15010 satisfies &lt; 16000, &lt; 17001, &lt; 170002049 and &lt; 180000001, so it
        /// collects steps from all later appenders too.
        /// </summary>
        internal static void AppendActions(
            SetupConfiguration configuration, SetupActionGroup updateActions)
        {
            // Reordering these calls would move whole groups of steps relative to each other. Some
            // tables, such as ProjectModel, are created in one appender and dropped and recreated
            // in a later one.
            AppendUpdateSystemObjectsActionsBeforeVersion14(configuration, updateActions);
            AppendUpdateSystemObjectsActionsVersion14(configuration, updateActions);
            AppendUpdateSystemObjectsActionsVersion15(configuration, updateActions);
            AppendUpdateSystemObjectsActionsVersion16(configuration, updateActions);
            AppendUpdateSystemObjectsActionsVersion17(configuration, updateActions);
            AppendUpdateSystemObjectsActionsVersion18(configuration, updateActions);
        }

        /// <summary>
        /// Handles the three-digit numbering and the 13xxx range up to 13054. A plain `&lt; 13xxx`
        /// check also passes for every three-digit version, because those are all below 13000. The
        /// CheckDbVersion13 checks pair a three-digit threshold with a 13xxx one, so both ranges
        /// receive the step.
        /// </summary>
        private static void AppendUpdateSystemObjectsActionsBeforeVersion14(
            SetupConfiguration configuration, SetupActionGroup updateActions)
        {
            // At most one of the three flags can be true, since each compares the same Platform
            // value. On any other platform all three stay false, and only the steps without a
            // platform condition are queued.
            var msSql = configuration.Database.Platform == DatabaseServerType.SqlServer;
            var postgreSql = configuration.Database.Platform == DatabaseServerType.PostgreSql;
            var oracle = configuration.Database.Platform == DatabaseServerType.Oracle;
            // The engine derived from the platform goes to every CreateDatabaseObjectAction and
            // UpdateFunctionAction in this method, together with a resource path such as
            // Programmability.Functions.Table.
            var databaseEngine = SelroLia.DOCs.Database.Extensions.DatabaseServerTypeExtension.GetDatabaseEngine(configuration.Database.Platform);

            // Only three-digit versions can be below 138. No 13xxx database matches this check.
            if (configuration.Context.DatabaseVersion < 138)
                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.Settings, "ValueComparisonOperator"));

            // Both columns are queued under one threshold: IsCreateProjects on ParameterGroups and
            // ShowFolderAlways on Classes. Any version up to 139 gets both.
            if (configuration.Context.DatabaseVersion < 140)
            {
                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.ParameterGroups, "IsCreateProjects"));

                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.Classes, "ShowFolderAlways"));
            }

            if (configuration.Context.DatabaseVersion < 146)
                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.ParameterGroups, "LinkParameterNameFormat"));

            // Worked case: for 150, the test 150 < 155 holds, so the procedure is created. For
            // 13001, the value is not below 155 but lies in [13000, 13002), so it is created too.
            // Both 13002 and 156 fail the check.
            if (CheckDbVersion13(configuration.Context.DatabaseVersion, 155, 13002))
                updateActions.Add(new CreateDatabaseObjectAction<StoredProcedures>(
                    StoredProcedures.proc_ConvertInheritNomenclatureClasses,
                    "Programmability.StoredProcedures", databaseEngine));

            // The SupportsHierarchyDuplication column is deleted before
            // SupportsHierarchyDesignContexts is added. This pair is queued for versions below 159
            // and for 13000 to 13006.
            if (CheckDbVersion13(configuration.Context.DatabaseVersion, 159, 13007))
            {
                updateActions.Add(new DeleteSystemTableFieldAction(
                    SystemTables.ParameterGroups, "SupportsHierarchyDuplication"));

                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.ParameterGroups, "SupportsHierarchyDesignContexts"));
            }

            // The final true is passed on unique-key names (UK_...) throughout this class. The IX_
            // index deletions pass false.
            if (CheckDbVersion13(configuration.Context.DatabaseVersion, 161, 13010))
                updateActions.Add(new DeleteIndexAction(
                    SystemTables.SignatureTypes.EnumToString(), "UK_SignatureTypes", true));

            // This if and the else-if below are exclusive: the second check is evaluated only when
            // the first fails. 163 fails the first check (it is not < 163 and is below 13000) but
            // passes the second (163 < 164). 13016 fails the first check but lies in [13000,
            // 13017). So the drop-and-recreate branch is reached only for exactly 163 or 13016,
            // while older versions take the full creation path here.
            if (CheckDbVersion13(configuration.Context.DatabaseVersion, 163, 13016))
            {
                // On Oracle, four type scripts are queued ahead of the xAccessRights table. The
                // table functions in this block are gated on SQL Server or PostgreSQL, so Oracle
                // gets the types and no functions here.
                if (oracle)
                {
                    updateActions.Add(new QueryAction("Setup.Types.T_ACCESSOBJECT", SqlValidatorMode.None, string.Empty));
                    updateActions.Add(new QueryAction("Setup.Types.T_ACCESSOBJECTS", SqlValidatorMode.None, string.Empty));
                    updateActions.Add(new QueryAction("Setup.Types.T_ACCESSSTAGE", SqlValidatorMode.None, string.Empty));
                    updateActions.Add(new QueryAction("Setup.Types.T_ACCESSSTAGES", SqlValidatorMode.None, string.Empty));
                }

                // The same table creation and AccessGroupId addition are queued again in the <
                // 13054 block. A database at 150 passes both checks, so it receives both pairs,
                // and both creations carry SkipCreationIfExists.
                updateActions.Add(new CreateSystemTableAction(SystemTables.xAccessRights)
                { SkipCreationIfExists = true });

                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.xAccessRights, "AccessGroupId"));

                // f_GetAccessObjects is queued before f_GetAccessStages. Both go to the
                // Programmability.Functions.Table path for the selected engine.
                if (msSql || postgreSql)
                {
                    updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(
                        TableFunctions.f_GetAccessObjects,
                        "Programmability.Functions.Table", databaseEngine));

                    updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(
                        TableFunctions.f_GetAccessStages,
                        "Programmability.Functions.Table", databaseEngine));
                }
            }
            else if (CheckDbVersion13(configuration.Context.DatabaseVersion, 164, 13017))
                if (msSql || postgreSql)
                {
                    // Setup.DropFunction receives the function name and a parameter type list. The
                    // list is filled only for PostgreSQL, which identifies a function by its name
                    // together with its argument types. Dropping first puts the removal of the
                    // existing function ahead of the create step that follows.
                    updateActions.Add(new HiddenQueryAction("Setup.DropFunction",
                        args: [TableFunctions.f_GetAccessStages.EnumToString(),
                            postgreSql ? "integer,integer" : ""]));

                    updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(
                        TableFunctions.f_GetAccessStages,
                        "Programmability.Functions.Table", databaseEngine));
                }

            // Equality, not a range: only a database stored at exactly 13000 has ServerTasks
            // deleted. The < 13019 block further down queues creation of ServerTasks with
            // SkipCreationIfExists, so a 13000 database gets the deletion and then the creation.
            if (configuration.Context.DatabaseVersion == 13000)
                updateActions.Add(new DeleteTablesAction(
                    new[] { SystemTables.ServerTasks }, ""));

            if (configuration.Context.DatabaseVersion < 13004)
                updateActions.Add(new CreateSystemTableAction(SystemTables.ClientConfigurations));

            // The mail-table steps come from a helper that is given only the version and the
            // platform. Its actions are placed between the ClientConfigurations creation and the <
            // 13018 block.
            AppendUpdateMailTables(configuration.Context.DatabaseVersion, configuration.Database.Platform, updateActions);

            if (configuration.Context.DatabaseVersion < 13018)
            {
                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.DialogPages, "AllowRemovePage"));

                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.WorkingPages, "PageNativeType"));

                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.WorkingPages, "IsInitiated"));

                updateActions.Add(new CreateSystemTableAction("PagesSettingsHistory"));
                updateActions.Add(new CreateSystemTableAction("DialogPagesLastUsers"));
            }

            if (configuration.Context.DatabaseVersion < 13019)
                updateActions.Add(new CreateSystemTableAction(SystemTables.ServerTasks)
                { SkipCreationIfExists = true });

            if (configuration.Context.DatabaseVersion < 13020)
            {
                updateActions.Add(new CreateSystemTableAction(SystemTables.SettingsDefaultViews));
                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.Settings, "IsDefault"));
            }

            if (configuration.Context.DatabaseVersion < 13021)
                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.Settings, "IsCustomized"));

            // IsDefault is added to Settings below 13020 and deleted here, after
            // AddSettingsDefaultViewsAction. A database at 13019 gets the column addition, the
            // default-views step and the column deletion, in that order. A database at 13021 gets
            // only the last two.
            if (configuration.Context.DatabaseVersion < 13022)
            {
                updateActions.Add(new CreateSystemTableAction(SystemTables.MailTaskUsers));
                updateActions.Add(new CreateSystemTableAction("Notices"));
                updateActions.Add(new AddSettingsDefaultViewsAction());
                updateActions.Add(new DeleteSystemTableFieldAction(
                    SystemTables.Settings, "IsDefault"));
            }

            // ShowTrashFolder is added to Classes in the same block that creates the
            // ClassHierarchyGroups table by string name.
            if (configuration.Context.DatabaseVersion < 13024)
            {
                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.Classes, "ShowTrashFolder"));

                updateActions.Add(new CreateSystemTableAction("ClassHierarchyGroups"));
            }

            if (configuration.Context.DatabaseVersion < 13026)
                updateActions.Add(new CreateSystemTableAction("Dependencies"));

            if (configuration.Context.DatabaseVersion < 13030)
                updateActions.Add(new UpdateFunctionAction<ScalarFunctions>(
                    ScalarFunctions.f_GetTaskUsers,
                    "Programmability.Functions.Scalar", databaseEngine));

            // ClassRevisionSettings is created first, and RevisionSettingsCacheStatus is added to
            // Classes last. The ClientConfigurations columns between them depend on a second
            // version check.
            if (configuration.Context.DatabaseVersion < 13033)
            {
                updateActions.Add(new CreateSystemTableAction("ClassRevisionSettings"));

                // Environment and FileCache are queued only for 13004 and above. Below 13004, this
                // same method queues creation of ClientConfigurations instead, so the additions go
                // only to a table that was not created in this run.
                if (configuration.Context.DatabaseVersion >= 13004)
                {
                    updateActions.Add(new AddSystemTableFieldAction(
                        SystemTables.ClientConfigurations, "Environment"));

                    updateActions.Add(new AddSystemTableFieldAction(
                        SystemTables.ClientConfigurations, "FileCache"));
                }

                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.Classes, "RevisionSettingsCacheStatus"));
            }

            // IsRestored and IsFavorite are both added to WorkingPages. Earlier blocks in this
            // method also add PageNativeType and IsInitiated, and the version 17 appender later
            // adds PageIcon.
            if (configuration.Context.DatabaseVersion < 13035)
            {
                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.WorkingPages, "IsRestored"));

                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.WorkingPages, "IsFavorite"));
            }

            if (configuration.Context.DatabaseVersion < 13037)
                updateActions.Add(new DeleteTempSignatureTypesAction());

            // The Nomenclature parameter group is passed with two representation type names. The
            // second is the first with .WithRootObject appended.
            if (configuration.Context.DatabaseVersion < 13038)
                updateActions.Add(new CopySettingsAction(
                    SystemParameterGroups.Nomenclature,
                    "SelroLia.DOCs.UI.Objects.References.Nomenclature.NomenclatureExplorerVisualRepresentation",
                    "SelroLia.DOCs.UI.Objects.References.Nomenclature.NomenclatureExplorerVisualRepresentation.WithRootObject"));

            if (configuration.Context.DatabaseVersion < 13039)
                updateActions.Add(new CreateSystemTableAction(SystemTables.Changelists));

            // Both DataLog tables are deleted in one action and then recreated one by one. The <
            // 13043 step that follows removes Autostart from DataLog_PerColumn, so for versions
            // below 13042 that deletion comes after the recreation.
            if (configuration.Context.DatabaseVersion < 13042)
            {
                updateActions.Add(new DeleteTablesAction(new[]
                {
                    "DataLog_PerRow",
                    "DataLog_PerColumn",
                }, ""));

                updateActions.Add(new CreateSystemTableAction("DataLog_PerColumn"));
                updateActions.Add(new CreateSystemTableAction("DataLog_PerRow"));
            }

            if (configuration.Context.DatabaseVersion < 13043)
                updateActions.Add(new DeleteSystemTableFieldAction(
                    "DataLog_PerColumn", "Autostart"));

            if (configuration.Context.DatabaseVersion < 13044)
                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.ParameterGroups, "FileHeader"));

            // The DesignContextId column on WorkingPages is queued before the DesignContexts table
            // is created.
            if (configuration.Context.DatabaseVersion < 13046)
            {
                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.WorkingPages, "DesignContextId"));

                updateActions.Add(new CreateSystemTableAction("DesignContexts"));
            }

            if (configuration.Context.DatabaseVersion < 13047)
                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.DialogPages, "WindowCommand"));

            if (configuration.Context.DatabaseVersion < 13048)
                updateActions.Add(new DeleteIndexAction(
                    SystemTables.Dialogs.EnumToString(), "UK_Dialogs", true));

            // Repeats the xAccessRights creation and the AccessGroupId addition from the 13016
            // block. On SQL Server and PostgreSQL it then drops and recreates both access
            // functions, queuing both drops before either create. On PostgreSQL,
            // f_GetAccessObjects is identified by four integer parameters and f_GetAccessStages by
            // two.
            if (configuration.Context.DatabaseVersion < 13054)
            {
                updateActions.Add(new AddSystemTableFieldAction(
                     SystemTables.Dialogs, "DefaultProject"));

                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.SchemeStagesGraph, "IsOnExecute"));

                updateActions.Add(new CreateSystemTableAction(SystemTables.xAccessRights)
                { SkipCreationIfExists = true });

                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.xAccessRights, "AccessGroupId"));

                if (msSql || postgreSql) // Индексы с функциями были удалены автоматически
                {
                    updateActions.Add(new HiddenQueryAction("Setup.DropFunction",
                        args: [TableFunctions.f_GetAccessObjects.EnumToString(),
                            postgreSql ? "integer,integer,integer,integer" : ""]));

                    updateActions.Add(new HiddenQueryAction("Setup.DropFunction",
                        args: [TableFunctions.f_GetAccessStages.EnumToString(),
                            postgreSql ? "integer,integer" : ""]));

                    updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(
                        TableFunctions.f_GetAccessObjects,
                        "Programmability.Functions.Table", databaseEngine));

                    updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(
                        TableFunctions.f_GetAccessStages,
                        "Programmability.Functions.Table", databaseEngine));
                }
            }
        }

        /// <summary>
        /// Handles the 15xxx band. Several conditions use `&amp;` instead of `&amp;&amp;`. With two
        /// bool operands, both are evaluated and the result is the same, so those steps depend on
        /// version and platform together.
        /// </summary>
        private static void AppendUpdateSystemObjectsActionsVersion15(
            SetupConfiguration configuration, SetupActionGroup updateActions)
        {
            var msSql = configuration.Database.Platform == DatabaseServerType.SqlServer;
            var postgreSql = configuration.Database.Platform == DatabaseServerType.PostgreSql;
            var oracle = configuration.Database.Platform == DatabaseServerType.Oracle;
            var databaseEngine = SelroLia.DOCs.Database.Extensions.DatabaseServerTypeExtension.GetDatabaseEngine(configuration.Database.Platform);

            if (configuration.Context.DatabaseVersion < 15000)
            {
                updateActions.Add(new MergeConfigurationLicensesAction());
            }

            if (configuration.Context.DatabaseVersion < 15003)
            {
                // An optimization index is added to MailItems by name.
                updateActions.Add(new AddIndexAction(SystemTables.MailItems, "IX_MailItems_Optimize2"));
            }

            // FilesHistory is created with SkipCreationIfExists. The version 17 and 18 appenders
            // later add IsRemoved, Description, FileKey, ClientAddress, LocalPath, FileName and a
            // primary key to it.
            if (configuration.Context.DatabaseVersion < 15004)
                updateActions.Add(new CreateSystemTableAction(SystemTables.FilesHistory)
                { SkipCreationIfExists = true });

            // Both maintenance procedures are dropped before either is created.
            // Maintenance_CreateIndex is then created ahead of
            // Maintenance_CreateLinksOptimizeIndexes. Only Maintenance_CreateIndex gets a
            // PostgreSQL parameter list of four varchar values.
            if (configuration.Context.DatabaseVersion < 15005 && (msSql || postgreSql))
            {
                updateActions.Add(new HiddenQueryAction("Setup.DropProcedure",
                    args: [StoredProcedures.Maintenance_CreateLinksOptimizeIndexes.EnumToString(), ""]));

                updateActions.Add(new HiddenQueryAction("Setup.DropProcedure",
                    args: [StoredProcedures.Maintenance_CreateIndex.EnumToString(),
                        postgreSql ? "varchar, varchar, varchar, varchar" : ""]));

                updateActions.Add(new CreateDatabaseObjectAction<StoredProcedures>(
                    StoredProcedures.Maintenance_CreateIndex,
                    "Programmability.StoredProcedures", databaseEngine));

                updateActions.Add(new CreateDatabaseObjectAction<StoredProcedures>(
                    StoredProcedures.Maintenance_CreateLinksOptimizeIndexes,
                    "Programmability.StoredProcedures", databaseEngine));
            }

            if (configuration.Context.DatabaseVersion < 15007 && (msSql || postgreSql))
            {
                updateActions.Add(new HiddenQueryAction("Setup.DropFunction",
                    args: [TableFunctions.f_xGetLinkAccessRights.EnumToString(),
                        postgreSql ? "integer,integer,integer,integer[]" : ""]));

                // ItemName uses nameof, which yields the enum member's own text,
                // f_xGetLinkAccessRights. The name therefore stays equal to the function passed
                // above even if the member is renamed. SkipActionIfItemExists and ItemType are set
                // alongside it.
                updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(
                    TableFunctions.f_xGetLinkAccessRights,
                    "Programmability.Functions.Table", databaseEngine)
                {
                    SkipActionIfItemExists = true,
                    ItemName = nameof(TableFunctions.f_xGetLinkAccessRights),
                    ItemType = RDBMSItemType.IsTableFunction
                });
            }

            if (configuration.Context.DatabaseVersion < 15010)
            {
                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.DialogPages, "HiddenPageProperties"));
            }

            // One column goes to RaisedServerEvents (IsForced) and one to
            // ServerEventHandlerConditions (SkipIfRun).
            if (configuration.Context.DatabaseVersion < 15011)
            {
                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.RaisedServerEvents, "IsForced"));
                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.ServerEventHandlerConditions, "SkipIfRun"));
            }

            if (configuration.Context.DatabaseVersion < 15019)
            {
                updateActions.Add(new CreateSystemTableAction("ObjectDesignContextSettings"));
            }

            // This call has no version check. On Oracle, every upgrade appends the package actions
            // from SystemLogicActionsFactory, whatever DatabaseVersion is. The version 17 appender
            // calls the same factory method again for databases below 170400001, without a
            // platform check.
            if (oracle)
            {
                SystemLogicActionsFactory.CreateOraclePackagesActions(configuration, updateActions);
            }

            // PostgreSQL only. The scalar f_GetXMLAttributeValue is updated below 15023, and the
            // table function f_GetXMLNodeValues below 15024.
            if (configuration.Context.DatabaseVersion < 15023 & postgreSql)
            {
                updateActions.Add(new UpdateFunctionAction<ScalarFunctions>(
                    ScalarFunctions.f_GetXMLAttributeValue, "Programmability.Functions.Scalar", databaseEngine));
            }

            if (configuration.Context.DatabaseVersion < 15024 & postgreSql)
            {
                updateActions.Add(new UpdateFunctionAction<TableFunctions>(
                    TableFunctions.f_GetXMLNodeValues, "Programmability.Functions.Table", databaseEngine));
            }

            // The UnitGuid column is added first, then ConvertUnitIdToUnitGuidAction is queued,
            // and UnitID is deleted last. The conversion step sits between the addition of the new
            // column and the removal of the old one.
            if (configuration.Context.DatabaseVersion < 15026)
            {
                updateActions.Add(new AddSystemTableFieldAction(SystemTables.Parameters, Fields.Parameters.UnitGuid));
                updateActions.Add(new ConvertUnitIdToUnitGuidAction());
                updateActions.Add(new DeleteSystemTableFieldAction(SystemTables.Parameters, "UnitID"));
            }

            // PostgreSQL and Oracle both get f_GetAttachmentUsers updated below 15027. The < 15060
            // block updates it again for PostgreSQL only, so a PostgreSQL database at 15020
            // receives two updates.
            if (configuration.Context.DatabaseVersion < 15027 && (postgreSql || oracle))
            {
                updateActions.Add(new UpdateFunctionAction<TableFunctions>(
                    TableFunctions.f_GetAttachmentUsers, "Programmability.Functions.Table", databaseEngine));
            }

            // This check uses <=, so a SQL Server database stored at exactly 15028 still receives
            // scripts 17 and 18. The next SQL Server blocks queue script 19 below 15030 and script
            // 20 below 15035 under strict < checks.
            if (configuration.Context.DatabaseVersion <= 15028 & msSql)
            {
                updateActions.Add(new MaintenanceScriptsAction(
                    "Maintenance.Optimization", 17, 18));
            }

            if (configuration.Context.DatabaseVersion < 15029 & postgreSql)
            {
                updateActions.Add(new UpdateFunctionAction<TableFunctions>(
                    TableFunctions.f_GetClassStages, "Programmability.Functions.Table", databaseEngine));
            }

            if (configuration.Context.DatabaseVersion < 15030 & msSql)
            {
                updateActions.Add(new MaintenanceScriptsAction(
                    "Maintenance.Optimization", 19));
            }

            if (configuration.Context.DatabaseVersion < 15035 & msSql)
            {
                updateActions.Add(new MaintenanceScriptsAction(
                    "Maintenance.Optimization", 20));
            }

            // ObjectHasLink is a stored procedure, so Setup.DropProcedure is used. Its PostgreSQL
            // signature is four integers and an integer array.
            if (configuration.Context.DatabaseVersion < 15037 && (msSql || postgreSql))
            {
                updateActions.Add(new HiddenQueryAction("Setup.DropProcedure",
                    args: [StoredProcedures.ObjectHasLink.EnumToString(), postgreSql ? "integer,integer,integer,integer,integer[]" : ""]));

                updateActions.Add(new CreateDatabaseObjectAction<StoredProcedures>(
                    StoredProcedures.ObjectHasLink, "Programmability.StoredProcedures", databaseEngine));
            }

            // Oracle only. The two user-login type scripts are queued in the same way as the
            // access types in the earliest appender.
            if (configuration.Context.DatabaseVersion < 15038 & oracle)
            {
                updateActions.Add(new QueryAction("Setup.Types.T_USERLOGIN", SqlValidatorMode.None, string.Empty));
                updateActions.Add(new QueryAction("Setup.Types.T_USERLOGINS", SqlValidatorMode.None, string.Empty));
            }

            if (configuration.Context.DatabaseVersion < 15040)
            {
                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.ClientConfigurations, "SaveSearchTextHistory"));
            }

            // There is no platform gate here: f_GetTableRowsCount is dropped and created on every
            // platform, with a varchar signature on PostgreSQL. The < 15051 block repeats the drop
            // and follows it with UpdateFunctionAction instead of a create.
            if (configuration.Context.DatabaseVersion < 15041)
            {
                updateActions.Add(new HiddenQueryAction("Setup.DropFunction",
                    args: [ScalarFunctions.f_GetTableRowsCount.EnumToString(),
                        postgreSql ? "varchar" : ""]));

                updateActions.Add(new CreateDatabaseObjectAction<ScalarFunctions>(
                    ScalarFunctions.f_GetTableRowsCount, "Programmability.Functions.Scalar", databaseEngine));
            }

            // UpdateFunctionAction follows the drop here, not CreateDatabaseObjectAction. On
            // PostgreSQL, f_GetClassUniqueIndexes is identified by a single integer parameter.
            if (configuration.Context.DatabaseVersion < 15042 && (postgreSql || msSql))
            {
                updateActions.Add(new HiddenQueryAction("Setup.DropFunction",
                    args: [TableFunctions.f_GetClassUniqueIndexes.EnumToString(),
                        postgreSql ? "integer" : ""]));

                updateActions.Add(new UpdateFunctionAction<TableFunctions>(
                    TableFunctions.f_GetClassUniqueIndexes, "Programmability.Functions.Table", databaseEngine));
            }

            // Like f_GetTableRowsCount, f_GetTableDescription is dropped and recreated on every
            // platform. Only PostgreSQL gets a varchar signature.
            if (configuration.Context.DatabaseVersion < 15046)
            {
                updateActions.Add(new HiddenQueryAction("Setup.DropFunction",
                    args: [ScalarFunctions.f_GetTableDescription.EnumToString(),
                        postgreSql ? "varchar" : ""]));

                updateActions.Add(new CreateDatabaseObjectAction<ScalarFunctions>(
                    ScalarFunctions.f_GetTableDescription, "Programmability.Functions.Scalar", databaseEngine));
            }

            if (configuration.Context.DatabaseVersion < 15047)
            {
                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.EventHandlers, "StagesGraph"));
            }

            // SessionsLog is created below 15048 and its data deleted below 15050. A database at
            // 15049 gets only the DeleteTableDataAction. A database at 15040 gets the creation
            // followed by the data deletion.
            if (configuration.Context.DatabaseVersion < 15048)
            {
                updateActions.Add(new CreateSystemTableAction(SystemTables.SessionsLog));
            }

            if (configuration.Context.DatabaseVersion < 15049)
            {
                updateActions.Add(new ImportFolderContextSettings());
            }

            if (configuration.Context.DatabaseVersion < 15050)
            {
                updateActions.Add(new DeleteTableDataAction(SystemTables.SessionsLog));
            }

            if (configuration.Context.DatabaseVersion < 15051)
            {
                updateActions.Add(new HiddenQueryAction("Setup.DropFunction",
                    args: [ScalarFunctions.f_GetTableRowsCount.EnumToString(),
                        postgreSql ? "varchar" : ""]));

                updateActions.Add(new UpdateFunctionAction<ScalarFunctions>(
                    ScalarFunctions.f_GetTableRowsCount, "Programmability.Functions.Scalar", databaseEngine));
            }

            if (configuration.Context.DatabaseVersion < 15053)
            {
                updateActions.Add(new UpdateProjectEditorSettingsViewsAction());
            }

            // The nested if is equivalent to version < 15060 combined with postgreSql. Other
            // platforms get nothing from this block.
            if (configuration.Context.DatabaseVersion < 15060)
            {
                if (postgreSql)
                {
                    updateActions.Add(new UpdateFunctionAction<TableFunctions>(
                        TableFunctions.f_GetAttachmentUsers, "Programmability.Functions.Table", databaseEngine));
                }
            }

            // CreateHierarchyIdFieldAction and the ProjectModel table are queued again by the
            // version 16 appender below 16000. A database at 15050 gets each of them twice, and
            // the second ProjectModel creation carries SkipCreationIfExists.
            if (configuration.Context.DatabaseVersion < 15061)
            {
                updateActions.Add(new CreateHierarchyIdFieldAction());
            }

            if (configuration.Context.DatabaseVersion < 15062)
            {
                updateActions.Add(new CreateSystemTableAction("ProjectModel"));
            }
        }

        /// <summary>
        /// Handles the 16xxx band and uses no platform flags. Its last three thresholds are
        /// nine-digit (170400053, 170500012, 170500013), so every database stored with a five-digit
        /// version passes them as well.
        /// </summary>
        private static void AppendUpdateSystemObjectsActionsVersion16(
            SetupConfiguration configuration, SetupActionGroup updateActions)
        {
            if (configuration.Context.DatabaseVersion < 16000)
            {
                updateActions.Add(new CreateHierarchyIdFieldAction());
                updateActions.Add(new CreateSystemTableAction("ProjectModel")
                { SkipCreationIfExists = true });

            }

            // Logging-table indexes and process XML indexes are both removed under the same
            // threshold. The indexes are removed in that order.
            if (configuration.Context.DatabaseVersion < 16002)
            {
                updateActions.Add(new DropLoggingTablesIndexesAction());
                updateActions.Add(new DeleteProcessesXmlIndexesAction());
            }

            // Sequence actions are appended before the extended-parameter table actions. Both come
            // from SystemLogicActionsFactory and go into the same group.
            if (configuration.Context.DatabaseVersion < 16003)
            {
                SystemLogicActionsFactory.CreateSystemSequencesActions(updateActions);

                SystemLogicActionsFactory.CreateExtParamsTablesActions(updateActions);
            }
            
            if (configuration.Context.DatabaseVersion < 16006)
            {
                updateActions.Add(new ConvertLogActionNames());
            }

            // ProjectModel is deleted and recreated below 16007. For a database at 15000, the two
            // earlier creations in this run come first, so the last ProjectModel step queued for
            // it is this creation.
            if (configuration.Context.DatabaseVersion < 16007)
            {
                updateActions.Add(new DeleteTablesAction(new[] { "ProjectModel" }, ""));
                updateActions.Add(new CreateSystemTableAction("ProjectModel"));
            }

            // CommandLines is named by string and created with SkipCreationIfExists.
            if (configuration.Context.DatabaseVersion < 16010)
            {
                updateActions.Add(new CreateSystemTableAction("CommandLines")
                { SkipCreationIfExists = true });
            }

            // The nine-digit thresholds in this appender reach well into the version 17 numbering.
            // A database at 170400053 or above skips ProcessLog, while MasterServerLog and
            // SyncDataLog still depend on their own later thresholds.
            if (configuration.Context.DatabaseVersion < 170400053)
            {
                updateActions.Add(new CreateSystemTableAction(SystemTables.ProcessLog)
                { SkipCreationIfExists = true });
            }

            if (configuration.Context.DatabaseVersion < 170500012)
            {
                updateActions.Add(new CreateSystemTableAction(SystemTables.MasterServerLog)
                { SkipCreationIfExists = true });
            }

            if (configuration.Context.DatabaseVersion < 170500013)
            {
                updateActions.Add(new CreateSystemTableAction(SystemTables.SyncDataLog)
                { SkipCreationIfExists = true });
            }
        }

        /// <summary>
        /// Handles the 17xxx band in both the five-digit (17001 to 17041) and nine-digit forms. The
        /// template-table actions are appended first and with no condition, so they are part of
        /// every upgrade. The 180000083 block in the version 18 appender queues them a second time
        /// for databases below that number.
        /// </summary>
        private static void AppendUpdateSystemObjectsActionsVersion17(
            SetupConfiguration configuration, SetupActionGroup updateActions)
        {
            var msSql = configuration.Database.Platform == DatabaseServerType.SqlServer;
            var postgreSql = configuration.Database.Platform == DatabaseServerType.PostgreSql;
            var oracle = configuration.Database.Platform == DatabaseServerType.Oracle;

            var databaseEngine = SelroLia.DOCs.Database.Extensions.DatabaseServerTypeExtension.GetDatabaseEngine(configuration.Database.Platform);

            // The nomenclature steps in this appender combine this flag with a version check. When
            // IsNomenclatureIncluded returns false, they are skipped whatever the version.
            var nomenclature = configuration.IsNomenclatureIncluded();

            // Создаем таблицы шаблонов документов
            MaintenanceActionsFactory.CreateTemplateActions(updateActions);

            // Oracle only. The DataLog description column type is converted below 17001.
            if (configuration.Context.DatabaseVersion < 17001 & oracle)
            {
                updateActions.Add(new ConvertDataLogDescriptionColumnTypeAction());
            }

            if (configuration.Context.DatabaseVersion < 17002)
            {
                updateActions.Add(new CreateDataLogEventGuidFieldAction());
            }

            // UsersPasswordHistory is created with SkipCreationIfExists. The
            // PreviousHashedPassword column is added to it later, below 170300016.
            if (configuration.Context.DatabaseVersion < 17005)
            {
                updateActions.Add(new CreateSystemTableAction(SystemTables.UsersPasswordHistory)
                { SkipCreationIfExists = true });
            }

            if (configuration.Context.DatabaseVersion < 17009)
            {
                updateActions.Add(new TurnOnSwappedLinksAction());
            }

            // Two certificate-related columns go to Signatures here. The < 170500036 block adds
            // s_OnBehalfOf and s_CredentialId with their own ActionGuid values.
            if (configuration.Context.DatabaseVersion < 17010)
            {
                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.Signatures, "CertificateThumbprint"));

                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.Signatures, "ChainValidationFailureReasons"));
            }

            // Value-set tables are created below 17011 with the extra true argument, and value
            // tables below 17012. Both come before the drop-and-recreate sequences at 17015 and
            // 17020.
            if (configuration.Context.DatabaseVersion < 17011)
            {
                SystemLogicActionsFactory.CreateExtParamsValueSetsTablesActions(updateActions, true);
            }

            if (configuration.Context.DatabaseVersion < 17012)
            {
                SystemLogicActionsFactory.CreateExtParamsValueTablesActions(updateActions);
            }

            if (configuration.Context.DatabaseVersion < 17013)
            {
                updateActions.Add(new FixAnyReferencesLinksTableNamesAction());
            }

            if (configuration.Context.DatabaseVersion < 17014 & postgreSql)
            {
                updateActions.Add(new UpdateFunctionAction<TableFunctions>(
                    TableFunctions.f_GetClassUniqueIndexes, "Programmability.Functions.Table", databaseEngine));
            }

            // A database below 17015 also passes the < 17019 and < 17020 blocks.
            // ClassLinksParameterValues is therefore recreated twice, and the value tables are
            // dropped and created twice, interleaved in that order.
            if (configuration.Context.DatabaseVersion < 17015) // Связь таблиц расширенных параметров и значений
            {
                SystemLogicActionsFactory.RecreateSystemTableAction(updateActions, "ClassLinksParameterValues");
                SystemLogicActionsFactory.DropExtParamsValueTablesActions(updateActions);
                SystemLogicActionsFactory.CreateExtParamsValueTablesActions(updateActions);
            }

            if (configuration.Context.DatabaseVersion < 17017 & nomenclature)
            {
                updateActions.Add(new ClearNotActualNomenclatureHierarchyRecordsAction());
            }

            // The three old index names on ParameterGroups are deleted, each with IgnoreErrors
            // set, before TableName and SuggestionsTableName are altered.
            // UK_ParameterGroups_TableName is added back in the < 17040 block, and again with an
            // ActionGuid below 170002050.
            if (configuration.Context.DatabaseVersion < 17018)
            {
                updateActions.Add(new DeleteIndexAction(SystemTables.ParameterGroups.EnumToString(), "IX_ParameterGroups_TableName", false)
                {
                    IgnoreErrors = true
                });

                updateActions.Add(new DeleteIndexAction(SystemTables.ParameterGroups.EnumToString(), "IX_ParGrps_TableName", false)
                {
                    IgnoreErrors = true
                });

                updateActions.Add(new DeleteIndexAction(SystemTables.ParameterGroups.EnumToString(), "UK_ParameterGroups_TableName", true)
                {
                    IgnoreErrors = true
                });

                updateActions.Add(new AlterSystemTableFieldAction(SystemTables.ParameterGroups, Fields.ParameterGroups.TableName));
                updateActions.Add(new AlterSystemTableFieldAction(SystemTables.ParameterGroups, "SuggestionsTableName"));
            }

            if (configuration.Context.DatabaseVersion < 17019) // Новый тип структуры имени параметров расширенных значений
            {
                SystemLogicActionsFactory.RecreateSystemTableAction(updateActions, "ClassLinksParameterValues");
            }

            // This repeats the drop-and-create pair from the 17015 block. A database at 17019 gets
            // only this pair, without the ClassLinksParameterValues recreation.
            if (configuration.Context.DatabaseVersion < 17020)
            {
                SystemLogicActionsFactory.DropExtParamsValueTablesActions(updateActions);
                SystemLogicActionsFactory.CreateExtParamsValueTablesActions(updateActions);
            }

            if (configuration.Context.DatabaseVersion < 17026)
            {
                updateActions.Add(new DeleteSystemTableAction("ClientFileLocations"));
            }

            if (configuration.Context.DatabaseVersion < 17027)
            {
                updateActions.Add(new CreateSystemTableAction("SyncBindings"));
            }

            // PostgreSQL only. The f_GetDateTimeOffset scalar is updated below 17033.
            if (postgreSql && configuration.Context.DatabaseVersion < 17033)
            {
                updateActions.Add(new UpdateFunctionAction<ScalarFunctions>(
                    ScalarFunctions.f_GetDateTimeOffset, "Programmability.Functions.Scalar", databaseEngine));
            }

            if (configuration.Context.DatabaseVersion < 17040)
            {
                updateActions.Add(new AddIndexAction(SystemTables.ParameterGroups, "UK_ParameterGroups_TableName"));
            }

            if (configuration.Context.DatabaseVersion < 17041)
            {
                updateActions.Add(new RenameOwnerIdToPrivateFolderOwnerIdFieldAction());
            }
            
            // From here the thresholds are nine-digit, so any database with a five-digit 17xxx
            // version passes all of them. Many actions from here on carry a fixed ActionGuid and
            // ActionName. The < 170002052 block adds a unique index on UpdateActionGuid in the
            // UpdateActionsApplied table.
            if (configuration.Context.DatabaseVersion < 170002049)
            {
                updateActions.Add(new DeleteSystemTableAction("xRefs")
                {
                    ActionGuid = Guid.Parse("F77814B1-FC75-4B10-989F-4DE236D82D7F"),
                    ActionName = "DeleteSystemTableAction xRefs"
                });
            }

            // This is the same index as the < 17040 block, now with an ActionGuid. A database at
            // 17030 passes both checks, so the index addition appears twice in the group.
            if (configuration.Context.DatabaseVersion < 170002050)
            {
                updateActions.Add(new AddIndexAction(SystemTables.ParameterGroups, "UK_ParameterGroups_TableName")
                {
                    ActionGuid = Guid.Parse("B82BA4B3-85F8-4C41-A483-1DEA099701E7"),
                    ActionName = "AddIndexAction UK_ParameterGroups_TableName"
                });
            }

            // This is the same action as the < 17041 block, now with an ActionGuid and without an
            // ActionName. A database at 17030 gets two
            // RenameOwnerIdToPrivateFolderOwnerIdFieldAction entries, the first without a GUID.
            if (configuration.Context.DatabaseVersion < 170002051)
            {
                updateActions.Add(new RenameOwnerIdToPrivateFolderOwnerIdFieldAction()
                {
                    ActionGuid = Guid.Parse("D98ECEF2-62A5-4082-8A45-6D3BB8A4D122")
                });
            }

            // The index is placed on UpdateActionsApplied.UpdateActionGuid. This is the column
            // name that matches the ActionGuid values set on actions around it.
            if (configuration.Context.DatabaseVersion < 170002052)
            {
                updateActions.Add(new AddIndexAction(SystemTables.UpdateActionsApplied, "UK_UpdateActionsApplied_UpdateActionGuid")
                {
                    ActionGuid = Guid.Parse("106BF88B-DD13-42B6-BA4A-9FA573DBB8A7"),
                    ActionName = "AddIndexAction UK_UpdateActionsApplied_UpdateActionGuid"
                });
            }
            
            // Oracle only. The trigger is dropped by name, and the step carries its own
            // ActionGuid.
            if (configuration.Context.DatabaseVersion < 170002054 & oracle)
            {
                updateActions.Add(new DropTriggerAction("BU_FK_xRefs_LinkTypeID")
                {
                    ActionGuid = Guid.Parse("A8BD1E79-5AC6-401D-8879-72EF1422479C"),
                    ActionName = "DropTriggerAction BU_FK_xRefs_LinkTypeID"
                });
            }

            if (configuration.Context.DatabaseVersion < 170002067)
            {
                updateActions.Add(new ConvertCodeToNVarcharInCNDirectives());
            }

            if (configuration.Context.DatabaseVersion < 170003008 & oracle)
            {
                updateActions.Add(new HiddenQueryAction(
                    "Setup.DropFunction",
                    args: [ScalarFunctions.f_GetTableRowsCount.EnumToString(),postgreSql ? "varchar" : ""]));

                updateActions.Add(new CreateDatabaseObjectAction<ScalarFunctions>(
                    ScalarFunctions.f_GetTableRowsCount, "Programmability.Functions.Scalar", databaseEngine));
            }

            // The tables are dropped before they are created. RefreshUsersAccessLevelsAction is
            // placed after both steps, so it follows the creation of the new tables in the group.
            if (configuration.Context.DatabaseVersion < 170003012)
            {
                // Перезаливаются все данные о правах!
                SystemLogicActionsFactory.DropMandatoryAccessTablesActions(updateActions);
                SystemLogicActionsFactory.CreateMandatoryAccessTablesActions(updateActions);
                updateActions.Add(new RefreshUsersAccessLevelsAction());
            }

            // Removal of mandatory support in references is queued ahead of setting it again.
            if (configuration.Context.DatabaseVersion < 170003013)
            {
                updateActions.Add(new RemoveMandatorySupportInReferencesAction());
                updateActions.Add(new SetMandatorySupportInReferencesAction());
            }

            // The 170003016, 170003023, 170110012 and 170400035 blocks all add SessionsLog.Name,
            // and the first two also queue ConvertSessionLogEventTypeAction. A database below
            // 170003016 gets the field addition four times and the conversion twice.
            if (configuration.Context.DatabaseVersion < 170003016) // Ревизия 8785
            {
                updateActions.Add(new AddSystemTableFieldAction(SystemTables.SessionsLog, "Name"));
                updateActions.Add(new ConvertSessionLogEventTypeAction());
            }

            if (configuration.Context.DatabaseVersion < 170003017) // Ревизия 8775
            {
                updateActions.Add(new AddSystemTableFieldAction(SystemTables.UpdatesHistory, "IsLongProcess"));
            }
            
            // PostgreSQL only. The object-key action for extended-parameter value tables is queued
            // with the arguments 0 and true.
            if (postgreSql && configuration.Context.DatabaseVersion < 170003019)
            {
                updateActions.Add(new AddExtParametersValueTablesObjectKeyAction(0, true));
            }

            if (configuration.Context.DatabaseVersion < 170003021) // Ревизия 8795
            {
                updateActions.Add(new CreateActualRevisionFieldAction());
            }

            if (configuration.Context.DatabaseVersion < 170003023)  // Ревизия 8675
            {
                updateActions.Add(new AddSystemTableFieldAction(SystemTables.SessionsLog, "Name"));
                updateActions.Add(new ConvertSessionLogEventTypeAction());
            }
            
            if (configuration.Context.DatabaseVersion < 170003024)  // Ревизия 8693
            {
                updateActions.Add(new DeleteSystemTableFieldAction(SystemTables.Classes, "RevisionNamingTemplate"));
            }

            // ClassLinksParameterValues is created with SkipCreationIfExists, then gains the
            // Comment column, and then ConvertExtendedParametersRefsAction is queued. The
            // conversion therefore follows the column addition.
            if (configuration.Context.DatabaseVersion < 170003032)
            {
                updateActions.Add(new CreateSystemTableAction("ClassLinksParameterValues")
                {
                    SkipCreationIfExists = true
                });

                updateActions.Add(new AddSystemTableFieldAction("ClassLinksParameterValues", "Comment"));
                updateActions.Add(new ConvertExtendedParametersRefsAction());
            }
            
            // Oracle only. Eight triggers are dropped by name, four in mixed-case form and four in
            // upper-case form.
            if (configuration.Context.DatabaseVersion < 170003035 & oracle) // Ревизия 8720
            {
                updateActions.Add(new DropTriggerAction("BU_FK_ExtParAls_ExtGrp"));
                updateActions.Add(new DropTriggerAction("BU_FK_ExtParAlss_ExtPars"));
                updateActions.Add(new DropTriggerAction("BU_FK_ExtParRefs_ExtGrp"));
                updateActions.Add(new DropTriggerAction("BU_FK_ExtParRefs_ExtPars"));
                updateActions.Add(new DropTriggerAction("BU_EXTPARALSEXTGRP"));
                updateActions.Add(new DropTriggerAction("BU_EXTPARALSSEXTPARS"));
                updateActions.Add(new DropTriggerAction("BU_EXTPARREFSEXTGRP"));
                updateActions.Add(new DropTriggerAction("BU_EXTPARREFSEXTPARS"));
            }
            
            // The unique key is removed from ClassLinksParameterValues, which is named by string
            // here rather than through SystemTables.
            if (configuration.Context.DatabaseVersion < 170003036) // Ревизия 8725
            {
                updateActions.Add(new DeleteIndexAction("ClassLinksParameterValues", "UK_ExtParRefLinks_Link", true));
            }

            // Structure-log event types are converted before data-log event types.
            if (configuration.Context.DatabaseVersion < 170004004)
            {
                updateActions.Add(new ConvertStructureLogEventTypeAction());
                updateActions.Add(new ConvertDataLogEventTypeAction());
            }
            
            // Both columns are removed from ReferenceObject, which is named by string rather than
            // through SystemTables.
            if (configuration.Context.DatabaseVersion < 170004005) // Ревизия 8770
            {
                updateActions.Add(new DeleteSystemTableFieldAction("ReferenceObject", "RequireModificationNotice"));
                updateActions.Add(new DeleteSystemTableFieldAction("ReferenceObject", "SetModificationNoticeReady"));
            }
            
            // StagesHistory is created with SkipCreationIfExists before
            // CreateInitialStagesHistoryAction. The initial-history step therefore follows its
            // table in the group, and the NeverShow column is added to it later, below 170300010.
            if (configuration.Context.DatabaseVersion < 170004007)
            {
                updateActions.Add(new CreateSystemTableAction(SystemTables.StagesHistory) { SkipCreationIfExists = true });
                updateActions.Add(new CreateInitialStagesHistoryAction());
            }

            if (configuration.Context.DatabaseVersion < 170004009)
            {
                updateActions.Add(new CreateLastRevisionNameFieldAction());
            }
            
            if (configuration.Context.DatabaseVersion < 170100005)
            {
                updateActions.Add(new UpdateNavigationPanelSettingsAction());
            }
            
            // Both extended-parameter value tables are named by string and created with
            // SkipCreationIfExists.
            if (configuration.Context.DatabaseVersion < 170100006)
            {
                updateActions.Add(new CreateSystemTableAction("ExtendedParameterIntegerValues")
                {
                    SkipCreationIfExists = true
                });

                updateActions.Add(new CreateSystemTableAction("ExtendedParameterStringValues")
                {
                    SkipCreationIfExists = true
                });
            }

            if (configuration.Context.DatabaseVersion < 170110012) // Ревизия 8818
            {
                updateActions.Add(new AddSystemTableFieldAction(SystemTables.SessionsLog, "Name"));
            }

            if (configuration.Context.DatabaseVersion < 170110025) // Ревизия 8953
            {
                updateActions.Add(new CreateSystemTableAction("ExtensionLibraries"));
            }

            if (configuration.Context.DatabaseVersion < 170200003) // Ревизия 8931
            {
                // Each tuple pairs an int with a string identifier. The whole array goes to one
                // UpdateNavigationPanelShortcutsAction.
                updateActions.Add(new UpdateNavigationPanelShortcutsAction(new[]
                {
                    (32, "SelroLiaDOCsClientViewModelsServerEventSubscriptionsMdiServerEventSubscriptionsDescription"),
                    (34, "MdiProcessMonitorDescription")
                }));
            }
            
            if (configuration.Context.DatabaseVersion < 170200005) // Ревизия 8905
            {
                updateActions.Add(new UpdateProcessMonitorActionIconAction());
            }
            
            if (configuration.Context.DatabaseVersion < 170200009)
            {
                updateActions.Add(new CreateHierarchySystemFieldsAction());
            }

            // Twenty index names are deleted on xAccessRights, including IX_xAccessRights_NA05,
            // and five on AccessRightsCache, each with IgnoreErrors set. Four new indexes,
            // IX_xAccessRights_NA01 to NA04, are then added to xAccessRights, all after the
            // deletions.
            if (configuration.Context.DatabaseVersion < 170200013) // Ревизия 8936
            {
                updateActions.Add(new DeleteIndexAction(SystemTables.xAccessRights.EnumToString(), "IX_xAccessRights_Optimize2", false)
                {
                    IgnoreErrors = true
                });

                updateActions.Add(new DeleteIndexAction(SystemTables.xAccessRights.EnumToString(), "IX_xAccessRights_Optimize4", false)
                {
                    IgnoreErrors = true
                });

                updateActions.Add(new DeleteIndexAction(SystemTables.xAccessRights.EnumToString(), "IX_xAccessRights_Optimize7", false)
                {
                    IgnoreErrors = true
                });
                
                updateActions.Add(new DeleteIndexAction(SystemTables.xAccessRights.EnumToString(), "IX_xAccessRights_Optimize8", false)
                {
                    IgnoreErrors = true
                });

                updateActions.Add(new DeleteIndexAction(SystemTables.xAccessRights.EnumToString(), "IX_xAccessRights_Optimize9", false)
                {
                    IgnoreErrors = true
                });
                
                updateActions.Add(new DeleteIndexAction(SystemTables.xAccessRights.EnumToString(), "IX_xAcc_AccDir", false)
                {
                    IgnoreErrors = true
                });
                
                updateActions.Add(new DeleteIndexAction(SystemTables.xAccessRights.EnumToString(), "IX_xAcc_AccTypeID", false)
                {
                    IgnoreErrors = true
                });
                
                updateActions.Add(new DeleteIndexAction(SystemTables.xAccessRights.EnumToString(), "IX_xAcc_LinkObjID", false)
                {
                    IgnoreErrors = true
                });
                
                updateActions.Add(new DeleteIndexAction(SystemTables.xAccessRights.EnumToString(), "IX_xAcc_ObjectID", false)
                {
                    IgnoreErrors = true
                });
                
                updateActions.Add(new DeleteIndexAction(SystemTables.xAccessRights.EnumToString(), "IX_xAcc_RefID", false)
                {
                    IgnoreErrors = true
                });

                updateActions.Add(new DeleteIndexAction(SystemTables.xAccessRights.EnumToString(), "IX_xAcc_RefObjID", false)
                {
                    IgnoreErrors = true
                });

                updateActions.Add(new DeleteIndexAction(SystemTables.xAccessRights.EnumToString(), "IX_xAcc_StageID", false)
                {
                    IgnoreErrors = true
                });

                updateActions.Add(new DeleteIndexAction(SystemTables.xAccessRights.EnumToString(), "IX_xAcc_UsID", false)
                {
                    IgnoreErrors = true
                });

                updateActions.Add(new DeleteIndexAction(SystemTables.xAccessRights.EnumToString(), "IX_xAcc_xAccObjID", false)
                {
                    IgnoreErrors = true
                });

                updateActions.Add(new DeleteIndexAction(SystemTables.xAccessRights.EnumToString(), "IX_xAcc_xAuthorID", false)
                {
                    IgnoreErrors = true
                });

                updateActions.Add(new DeleteIndexAction(SystemTables.xAccessRights.EnumToString(), "IX_xAcc_xObjID", false)
                {
                    IgnoreErrors = true
                });

                updateActions.Add(new DeleteIndexAction(SystemTables.xAccessRights.EnumToString(), "IX_xAcc_xRefAGID", false)
                {
                    IgnoreErrors = true
                });

                updateActions.Add(new DeleteIndexAction(SystemTables.xAccessRights.EnumToString(), "IX_xAcc_xRefID", false)
                {
                    IgnoreErrors = true
                });

                updateActions.Add(new DeleteIndexAction(SystemTables.xAccessRights.EnumToString(), "IX_xAcc_xRefObjID", false)
                {
                    IgnoreErrors = true
                });

                updateActions.Add(new DeleteIndexAction(SystemTables.xAccessRights.EnumToString(), "IX_xAccessRights_NA05", false)
                {
                    IgnoreErrors = true
                });

                updateActions.Add(new DeleteIndexAction(SystemTables.AccessRightsCache.EnumToString(), "IX_ARC_Stg", false)
                {
                    IgnoreErrors = true
                });

                updateActions.Add(new DeleteIndexAction(SystemTables.AccessRightsCache.EnumToString(), "IX_ARC_RefAcc", false)
                {
                    IgnoreErrors = true
                });

                updateActions.Add(new DeleteIndexAction(SystemTables.AccessRightsCache.EnumToString(), "IX_ARC_CmdUsrRef", false)
                {
                    IgnoreErrors = true
                });

                updateActions.Add(new DeleteIndexAction(SystemTables.AccessRightsCache.EnumToString(), "IX_ARC_CmdRefStg", false)
                {
                    IgnoreErrors = true
                });

                updateActions.Add(new DeleteIndexAction(SystemTables.AccessRightsCache.EnumToString(), "IX_ARC_UsrCmdRefAcc", false)
                {
                    IgnoreErrors = true
                });

                updateActions.Add(new AddIndexAction(SystemTables.xAccessRights, "IX_xAccessRights_NA01"));
                updateActions.Add(new AddIndexAction(SystemTables.xAccessRights, "IX_xAccessRights_NA02"));
                updateActions.Add(new AddIndexAction(SystemTables.xAccessRights, "IX_xAccessRights_NA03"));
                updateActions.Add(new AddIndexAction(SystemTables.xAccessRights, "IX_xAccessRights_NA04"));
                
                // On Oracle, a DatabaseDelegateAction comes last in this block. Its lambda calls
                // RemoveTablesWithPreservedSettings on the database it receives, naming
                // AccessRightsCache and xAccessRights. That call happens only when the lambda is
                // invoked, not while the list is built.
                if (oracle)
                {
                    updateActions.Add(new DatabaseDelegateAction(database =>
                    {
                        database.RemoveTablesWithPreservedSettings(SystemTables.AccessRightsCache,
                            SystemTables.xAccessRights);
                    }));
                }
            }

            if (configuration.Context.DatabaseVersion < 170200018) // Ревизия 8808
            {
                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.ParameterGroups, "DocumentSetType"));
            }

            // A database below 170200020 gets StagesLog created here and then passes the <
            // 170200023 block too. The rename and column steps follow the creation.
            if (configuration.Context.DatabaseVersion < 170200020)
            {
                updateActions.Add(new CreateSystemTableAction(SystemTables.StagesLog)
                { SkipCreationIfExists = true });
            }

            // The rename comes first, so SchemeStageId becomes SchemeId before the two GUID
            // columns are altered. StageId and SchemeStageGuid are then added as new columns. The
            // rename names the table by string, while the following steps use
            // SystemTables.StagesLog.
            if (configuration.Context.DatabaseVersion < 170200023) // Служебная Ревизия 8819
            {
                updateActions.Add(new RenameFieldAction("StagesLog", "SchemeStageId",
                    "SchemeId", true));
                updateActions.Add(new AlterSystemTableFieldAction(SystemTables.StagesLog, "StageGuid"));
                updateActions.Add(new AlterSystemTableFieldAction(SystemTables.StagesLog, "SchemeGuid"));
                updateActions.Add(new AddSystemTableFieldAction(SystemTables.StagesLog, Fields.StagesLog.StageId));
                updateActions.Add(new AddSystemTableFieldAction(SystemTables.StagesLog, "SchemeStageGuid"));
            }
            
            // SQL Server and PostgreSQL only. f_GetAllUsers is dropped, with an integer signature
            // on PostgreSQL, and then created with SkipActionIfItemExists set.
            if (configuration.Context.DatabaseVersion < 170200029 && (msSql || postgreSql))
            {
                updateActions.Add(new HiddenQueryAction(
                    "Setup.DropFunction",
                    args: [TableFunctions.f_GetAllUsers.EnumToString(), postgreSql ? "integer" : ""]));

                updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(
                    TableFunctions.f_GetAllUsers, "Programmability.Functions.Table", databaseEngine)
                {
                    SkipActionIfItemExists = true,
                    ItemName = nameof(TableFunctions.f_GetAllUsers),
                    ItemType = RDBMSItemType.IsTableFunction
                });
            }

            // && binds tighter than ||, so either case alone triggers the reset. Without
            // ResetSequences, a database at 17040 fails (17040 is not < 17031). With
            // ResetSequences, 170002000 passes because it is < 170003003. Oracle gets
            // ResetOracleSequencesAction followed by CompileOracleSchema, and every other platform
            // gets ResetSequencesAction.
            var resetSequences = configuration.Context.ResetSequences;
            var databaseVersion = configuration.Context.DatabaseVersion;
            if (!resetSequences && databaseVersion < 17031
                || resetSequences && databaseVersion < 170003003)
            {
                if (oracle)
                {
                    updateActions.Add(new ResetOracleSequencesAction());
                    updateActions.Add(new CompileOracleSchema());
                }
                else
                {
                    updateActions.Add(new ResetSequencesAction());
                }
            }

            // The current stored version is passed into the action itself, so the action is given
            // the starting version as well as being gated on it.
            if (configuration.Context.DatabaseVersion < 170200037) // Ревизия 9017
            {
                updateActions.Add(new DeleteHierarchyLinksOfNonExistentContextsAction(
                    configuration.Context.DatabaseVersion));
            }

            // This is gated on the nomenclature flag as well as the version, through `&`.
            if (configuration.Context.DatabaseVersion < 170300002 & nomenclature) // Ревизия 9125
            {
                updateActions.Add(new DeleteEmptyLinksToNomenclatureHierarchy());
            }
            
            // SQL Server only. Script 28 of Maintenance.Optimization is queued.
            if (configuration.Context.DatabaseVersion < 170300003 & msSql) // Ревизия 9182
            {
                updateActions.Add(new MaintenanceScriptsAction(
                    "Maintenance.Optimization", 28));
            }

            // The UK_xAcc_Main unique key is deleted first, then RestoreTableIndexesAction is
            // queued for the same table.
            if (configuration.Context.DatabaseVersion < 170300004) // Ревизия 9184
            {
                updateActions.Add(new DeleteIndexAction(SystemTables.xAccessRights.EnumToString(), "UK_xAcc_Main", true));
                updateActions.Add(new RestoreTableIndexesAction(SystemTables.xAccessRights.EnumToString(), string.Empty));
            }

            if (configuration.Context.DatabaseVersion < 170300007) // Ревизия 9235
            {
                updateActions.Add(new UpdateProjectElementStylesUtilization());
            }
            
            if (configuration.Context.DatabaseVersion < 170300010)
            {
                updateActions.Add(new AddSystemTableFieldAction(SystemTables.StagesHistory, "NeverShow"));
            }

            // IsRemoved is added with the extra true argument and the string 0. The same overload
            // appears later for MasterServerLog and SyncDataLog columns.
            if (configuration.Context.DatabaseVersion < 170300014)
            {
                updateActions.Add(new AddSystemTableFieldAction(SystemTables.FilesHistory, "IsRemoved", true, "0"));
            }

            if (configuration.Context.DatabaseVersion < 170300016)
            {
                updateActions.Add(new AddSystemTableFieldAction(SystemTables.UsersPasswordHistory, "PreviousHashedPassword"));
            }

            // There is no platform check here, and the configuration is passed to the factory. On
            // Oracle, a database below 170400001 gets package actions from this call and from the
            // unconditional Oracle call in the version 15 appender.
            if (configuration.Context.DatabaseVersion < 170400001)
            {
                SystemLogicActionsFactory.CreateOraclePackagesActions(configuration, updateActions);
            }
            
            if (configuration.Context.DatabaseVersion < 170400004)
            {
                updateActions.Add(new CreateSystemTableAction("BackgroundTasks")
                { SkipCreationIfExists = true });
            }

            // Nomenclature structure types are converted only when nomenclature is included. The <
            // 170400054 block further down depends on this same 170400025 boundary.
            if (configuration.Context.DatabaseVersion < 170400025 & nomenclature) // Ревизия 9264
            {
                updateActions.Add(new ConvertNomenclatureStructureTypesAction());
            }

            if (configuration.Context.DatabaseVersion < 170400026) // Ревизия 9270
            {
                updateActions.Add(new DeleteParentsAccessRights());
            }

            // This block and the next share the 170400035 threshold. This one rebuilds
            // f_ObjectMainAccessGroups on every platform with SkipActionIfItemExists set to false.
            // On PostgreSQL, the function is identified by seven integers and three integer
            // arrays.
            if (configuration.Context.DatabaseVersion < 170400035)
            {
                updateActions.Add(new HiddenQueryAction(   
                   "Setup.DropFunction",
                   args: new[] { TableFunctions.f_ObjectMainAccessGroups.EnumToString(), postgreSql ? "integer,integer,integer,integer,integer,integer,integer,integer[],integer[],integer[]" : "" }));

                updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(
                   TableFunctions.f_ObjectMainAccessGroups,
                   "Programmability.Functions.Table", databaseEngine)
                { SkipActionIfItemExists = false, ItemName = nameof(TableFunctions.f_ObjectMainAccessGroups), ItemType = RDBMSItemType.IsTableFunction });
            }

            // SessionsLog gains ObjectDisplay, UserDisplay and Name, then an index on EventTime.
            // The index is added after the columns.
            if (configuration.Context.DatabaseVersion < 170400035) // Служебная Ревизия 9293
            {
                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.SessionsLog, "ObjectDisplay"));

                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.SessionsLog, "UserDisplay"));

                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.SessionsLog, "Name"));

                updateActions.Add(new AddIndexAction(
                    SystemTables.SessionsLog, "IX_SessionsLog_EventTime"));
            }

            // With no braces, only the single AddIndexAction on CrossLinks depends on this check.
            if (configuration.Context.DatabaseVersion < 170400036) // Служебная Ревизия 9302
                updateActions.Add(new AddIndexAction(
                    SystemTables.CrossLinks, "IX_CrossLinksMasterID"));

            if (configuration.Context.DatabaseVersion < 170400039) // служебная ревизия 9328
            {
                updateActions.Add(new SetStageEditDateFromHistoryForAllReferencesAction());
            }

            // ShowChangeCommandButton is also added in the < 170400047 block. A database below
            // 170400044 therefore gets the addition twice.
            if (configuration.Context.DatabaseVersion < 170400044)
            {
                updateActions.Add(new AddSystemTableFieldAction(SystemTables.Classes, "ShowChangeCommandButton"));
            }

            if (configuration.Context.DatabaseVersion < 170400045)
            {
                updateActions.Add(new CreateSystemTableAction("WebApiClientTokens")
                { SkipCreationIfExists = true });
            }

            // The two older Classes columns are deleted before ShowChangeCommandButton is added.
            if (configuration.Context.DatabaseVersion < 170400047) // Служебная Ревизия 9345
            {
                updateActions.Add(new DeleteSystemTableFieldAction(SystemTables.Classes, "ShowChangeCommandInObjectProperties"));
                updateActions.Add(new DeleteSystemTableFieldAction(SystemTables.Classes, "ChangeCommandVisible"));
                updateActions.Add(new AddSystemTableFieldAction(SystemTables.Classes, "ShowChangeCommandButton"));
            }

            if (configuration.Context.DatabaseVersion < 170400048)
            {
                // The factory call is wrapped in a lambda rather than made here, so it is not
                // invoked while this list is built. The closure captures the same updateActions
                // group being filled, and the factory method receives that group whenever the
                // DelegateAction invokes the lambda.
                updateActions.Add(new DelegateAction(() =>
                {
                    SystemObjectsActionsFactory.Tables.MailTaskUsers.RebuildUkMailTaskUsers(updateActions);
                }));

                updateActions.Add(new DelegateAction(() =>
                {
                    SystemObjectsActionsFactory.Tables.Users.CreateOptA5Index(updateActions);
                }));
            }

            if (configuration.Context.DatabaseVersion < 170400049)
            {
                // The same deferral as the block above applies to both reminder index helpers.
                // Each gets its own DelegateAction.
                updateActions.Add(new DelegateAction(() =>
                {
                    SystemObjectsActionsFactory.Tables.RemindersMailItems.CreateRemindersObjectsCx(updateActions);
                }));

                updateActions.Add(new DelegateAction(() =>
                {
                    SystemObjectsActionsFactory.Tables.RemindersMailItems.CreateRemindersMailItemsCx(updateActions);
                }));
            }

            if (configuration.Context.DatabaseVersion < 170400050) // Служебная Ревизия 9359
            {
                // Unlike the DelegateAction wrappers around it, this factory call is made
                // directly. Whatever it appends is placed at this point in the group, during list
                // building.
                SystemLogicActionsFactory.CreateSpecialLogicActions(configuration, updateActions);
            }

            if (configuration.Context.DatabaseVersion < 170400051)
            {
                // Both TechnologicalProcesses index helpers are deferred inside lambdas, like the
                // reminder helpers above.
                updateActions.Add(new DelegateAction(() =>
                {
                    SystemObjectsActionsFactory.Tables.TechnologicalProcesses.CreateLogicalObjectGuidIndex(updateActions);
                }));

                updateActions.Add(new DelegateAction(() =>
                {
                    SystemObjectsActionsFactory.Tables.TechnologicalProcesses.CreateOptA10Index(updateActions);
                }));
            }

            // & binds tighter than &&, so this reads as version ≥ 170400025 && (version <
            // 170400054 & nomenclature). For example, 170400030 with nomenclature passes.
            // 170400020 fails the lower bound, because older databases get
            // ConvertNomenclatureStructureTypesAction instead.
            if (configuration.Context.DatabaseVersion >= 170400025
                && configuration.Context.DatabaseVersion < 170400054 & nomenclature) // Служебная Ревизия 9417
            {
                updateActions.Add(new DeleteStructuresForNonExistingNomenclatureLinksAction());
            }

            // | binds tighter than &&, so this reads as version < 170400056 && (postgreSql |
            // oracle). SQL Server never gets f_GetTableRowsExists from this block.
            if (configuration.Context.DatabaseVersion < 170400056 && postgreSql | oracle)
            {
                updateActions.Add(new CreateDatabaseObjectAction<ScalarFunctions>(
                    ScalarFunctions.f_GetTableRowsExists, "Programmability.Functions.Scalar", databaseEngine));
            }

            // GenitiveObjectName is added, ConvertLinkRequiredAction is queued next, and
            // IsRequiredLink is deleted last. The conversion therefore precedes removal of the old
            // column.
            if (configuration.Context.DatabaseVersion < 170400057) // Ревизия 9424
            {
                updateActions.Add(new AddSystemTableFieldAction(SystemTables.ParameterGroups, "GenitiveObjectName"));
                updateActions.Add(new ConvertLinkRequiredAction());
                updateActions.Add(new DeleteSystemTableFieldAction(SystemTables.ParameterGroups, "IsRequiredLink"));
            }

            if (configuration.Context.DatabaseVersion < 170400059) // Ревизия 9430
            {
                updateActions.Add(new AlterSystemTableFieldAction(SystemTables.ProcessLog, Fields.ProcessLog.EndDate)
                {
                    ActionGuid = Guid.Parse("B50308FA-9461-466A-AB9D-6B86FCA3DD88"),
                    ActionName = "AlterSystemTableFieldAction ProcessLog.EndDate"
                });
            }

            // CleanLogHistory is created below 170400063, and ReferenceId is added below
            // 170400064. A database at exactly 170400063 skips the creation but still gets the
            // column addition.
            if (configuration.Context.DatabaseVersion < 170400063)
            {
                updateActions.Add(new CreateSystemTableAction(SystemTables.CleanLogHistory)
                {
                    ActionGuid = Guid.Parse("BCCE9B7F-FDA8-4FB7-8E78-FDA286482F2D"),
                    ActionName = "CreateSystemTableAction SystemTables.CleanLogHistory"
                });
            }

            if (configuration.Context.DatabaseVersion < 170400064)
            {
                updateActions.Add(new AddSystemTableFieldAction(SystemTables.CleanLogHistory, Fields.CleanLogHistory.ReferenceId)
                {
                    ActionGuid = Guid.Parse("3FDD66F5-1913-41B1-8FE6-A6DDC5BD890A"),
                    ActionName = "AddSystemTableFieldAction CleanLogHistory.ReferenceId"
                });
            }
            // Inside this PostgreSQL-only branch, the ternary always yields the ten-type parameter
            // list. SkipActionIfItemExists is false, as in the < 170400035 block.
            if (configuration.Context.DatabaseVersion < 170400067 & postgreSql)
            {
                updateActions.Add(new HiddenQueryAction(
                    "Setup.DropFunction",
                    args: new[] { TableFunctions.f_ObjectMainAccessGroups.EnumToString(), postgreSql ? "integer,integer,integer,integer,integer,integer,integer,integer[],integer[],integer[]" : "" }));

                updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(
                    TableFunctions.f_ObjectMainAccessGroups,
                    "Programmability.Functions.Table", databaseEngine)
                { SkipActionIfItemExists = false, ItemName = nameof(TableFunctions.f_ObjectMainAccessGroups), ItemType = RDBMSItemType.IsTableFunction });
            }

            if (configuration.Context.DatabaseVersion < 170400076)
            {
                updateActions.Add(new CreateSystemTableAction("ApplicationMessageQueue")
                { SkipCreationIfExists = true });
            }

            if (configuration.Context.DatabaseVersion < 170500003) // Служебная Ревизия 9552
            {
                updateActions.Add(new AppendServerIdSystemFieldAction());
            }

            // The SupportsDesignContexts column is added before
            // UpdateSupportsDesignContextsFieldsAction. The < 170500029 block later queues a
            // separate update for hierarchy groups.
            if (configuration.Context.DatabaseVersion < 170500016) // Служебная Ревизия 9607
            {
                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.ParameterGroups, Fields.ParameterGroups.SupportsDesignContexts));
                updateActions.Add(new UpdateSupportsDesignContextsFieldsAction());
            }

            // Gated on SQL Server alone. f_GetUserGroups is dropped and then created with
            // SkipActionIfItemExists set.
            if (configuration.Context.DatabaseVersion < 170500017 & msSql)
            {
                updateActions.Add(new HiddenQueryAction(
                    "Setup.DropFunction",
                    args: [TableFunctions.f_GetUserGroups.EnumToString(),
                        postgreSql ? "integer" : ""]));

                updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(
                    TableFunctions.f_GetUserGroups, "Programmability.Functions.Table", databaseEngine)
                { SkipActionIfItemExists = true, ItemName = nameof(TableFunctions.f_GetUserGroups), ItemType = RDBMSItemType.IsTableFunction });
            }
            
            if (configuration.Context.DatabaseVersion < 170500025)
            {
                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.DialogPages, "AllowShowMenu"));
            }

            // Each of the three MasterServerLog columns is added with the extra true argument and
            // a default-value string. Each carries its own ActionGuid and ActionName.
            if (configuration.Context.DatabaseVersion < 170500026)
            {
                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.MasterServerLog, Fields.MasterServerLog.MasterDataBinding, true,
                    "(CONVERT([uniqueidentifier],'00000000-0000-0000-0000-000000000000'))")
                {
                    ActionGuid = Guid.Parse("2A68E956-63D2-4B04-B362-3845A80E242B"),
                    ActionName = "AddSystemTableFieldAction MasterServerLog.MasterDataBinding"
                });

                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.MasterServerLog, Fields.MasterServerLog.ExecutionPlace, true, "0")
                {
                    ActionGuid = Guid.Parse("337DE1B1-6C93-4C41-A8E1-90324AAE9E5E"),
                    ActionName = "AddSystemTableFieldAction MasterServerLog.ExecutionPlace"
                });

                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.MasterServerLog, Fields.MasterServerLog.User, true,
                    "(CONVERT([uniqueidentifier],'00000000-0000-0000-0000-000000000000'))")
                {
                    ActionGuid = Guid.Parse("DE5CC1EB-9CC0-421A-9E74-C6DCB3B6DDEE"),
                    ActionName = "AddSystemTableFieldAction MasterServerLog.User"
                });
            }

            if (configuration.Context.DatabaseVersion < 170500028)
            {
                updateActions.Add(new AddSystemTableFieldAction(SystemTables.EventHandlers, Fields.EventHandlers.Data)
                {
                    ActionGuid = Guid.Parse("92F5C850-D637-4E58-A45F-FF09CFE65037"),
                    ActionName = "AddSystemTableFieldAction EventHandlers.Data"
                });
            }
            
            if (configuration.Context.DatabaseVersion < 170500029)
            {
                updateActions.Add(new UpdateSupportsDesignContextsForHierarchyGroupsAction());
            }
            
            if (configuration.Context.DatabaseVersion < 170500030)
            {
                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.WorkingPages, "PageIcon"));
            }
            
            if (configuration.Context.DatabaseVersion < 170500033)
            {
                updateActions.Add(new AddSystemTableFieldAction(SystemTables.ChangelistObjects,
                    Fields.ChangelistObjects.VersionDeleted)
                {
                    ActionGuid = Guid.Parse("00FA32E1-0B7B-4EDB-91E4-596108B0ED63"),
                    ActionName = "AddSystemTableFieldAction ChangelistObjects.VersionDeleted"
                });
            }

            if (configuration.Context.DatabaseVersion < 170500036)
            {
                updateActions.Add(new AddSystemTableFieldAction(SystemTables.Signatures, Fields.Signatures.s_OnBehalfOf)
                {
                    ActionGuid = Guid.Parse("C1C1B227-2EDF-4BA5-B6D8-323BC062F546"),
                    ActionName = "AddSystemTableFieldAction Signatures.s_OnBehalfOf"
                });

                updateActions.Add(new AddSystemTableFieldAction(SystemTables.Signatures, Fields.Signatures.s_CredentialId)
                {
                    ActionGuid = Guid.Parse("15142366-9E72-465B-9D77-D237726275C3"),
                    ActionName = "AddSystemTableFieldAction Signatures.s_CredentialId"
                });
            }
        }

        /// <summary>
        /// Handles the 18xxx band, with nine-digit thresholds from 180000001. Only the Oracle flag
        /// is computed, because no other platform is tested here. It is used directly below
        /// 180000031 and negated below 180000101.
        /// </summary>
        private static void AppendUpdateSystemObjectsActionsVersion18(
            SetupConfiguration configuration, SetupActionGroup updateActions)
        {
            var oracle = configuration.Database.Platform == DatabaseServerType.Oracle;

            if (configuration.Context.DatabaseVersion < 180000001)
            {
                updateActions.Add(new AddSystemTableFieldAction(SystemTables.ParameterGroups,
                    Fields.ParameterGroups.SearchQueryLinkFilter)
                {
                    ActionGuid = Guid.Parse("6184801C-4000-4071-AE7C-F10480217F4E"),
                    ActionName = "AddSystemTableFieldAction ParameterGroups.SearchQueryLinkFilter"
                });
            }

            if (configuration.Context.DatabaseVersion < 180000002)
            {
                updateActions.Add(new AddSystemTableFieldAction(SystemTables.ServerTasks,
                    Fields.ServerTasks.LastSuccessExecuteTime)
                {
                    ActionGuid = Guid.Parse("02CB090C-9DA5-4762-BB6F-DD27015AD63B"),
                    ActionName = "AddSystemTableFieldAction ServerTasks.LastSuccessExecuteTime"
                });
            }

            // Both SyncDataLog columns use the true flag with the string 0. Each has its own
            // ActionGuid.
            if (configuration.Context.DatabaseVersion < 180000016)
            {
                updateActions.Add(new AddSystemTableFieldAction(SystemTables.SyncDataLog, Fields.SyncDataLog.UserId, true, "0")
                {
                    ActionGuid = Guid.Parse("D492CFE4-0D48-4BCE-BF8E-C55A56A90B40"),
                    ActionName = "AddSystemTableFieldAction SyncDataLog.UserId"
                });

                updateActions.Add(new AddSystemTableFieldAction(SystemTables.SyncDataLog, Fields.SyncDataLog.HostId, true, "0")
                {
                    ActionGuid = Guid.Parse("016AAC75-B588-471E-91DE-2E206C880F24"),
                    ActionName = "AddSystemTableFieldAction SyncDataLog.HostId"
                });
            }

            if (configuration.Context.DatabaseVersion < 180000028) // Служебная Ревизия 9698
            {
                updateActions.Add(new UpdateResourcesSettingsAction());
            }

            if (configuration.Context.DatabaseVersion < 180000029)
            {
                updateActions.Add(new AddLinkGuidColumnAction());
            }

            // Oracle only. Column default values are updated below 180000031.
            if (configuration.Context.DatabaseVersion < 180000031 & oracle)
            {
                updateActions.Add(new UpdateColumnsDefaultValuesAction());
            }

            if (configuration.Context.DatabaseVersion < 180000036) // Служебная Ревизия 9720
            {
                updateActions.Add(new CleanUpEventHandlersInheritance());
            }

            if (configuration.Context.DatabaseVersion < 180000049)
            {
                updateActions.Add(new AddIndexAction(SystemTables.CrossLinks, "IX_OptA01"));
            }

            if (configuration.Context.DatabaseVersion < 180000058) // Ревизия 9760
            {
                updateActions.Add(new AddSystemTableFieldAction(SystemTables.ParameterGroups,
                    Fields.ParameterGroups.SearchQueryLinkPathToFilter)
                {
                    ActionGuid = Guid.Parse("7FC8AED7-037E-4AEF-935D-7EB0FE45E737"),
                    ActionName = "AddSystemTableFieldAction SearchQueryLinkPathToFilter"
                });
            }

            if (configuration.Context.DatabaseVersion < 180000062) // Служебная Ревизия 9764
            {
                updateActions.Add(new AddSystemTableFieldAction(SystemTables.Settings, "IsDisabled"));
            }

            if (configuration.Context.DatabaseVersion < 180000065) // Ревизия 9771
            {
                updateActions.Add(new IncreaseSizeFieldWorkingFolderAction());
            }

            // The dictionary maps an old access-group GUID to a new one, here ReferenceObject.Edit
            // to EditWithTrashClean. It is applied to the ProjectsDependencies parameter group
            // only.
            if (configuration.Context.DatabaseVersion < 180000075)
            {
                var accessGroupsReplaces = new Dictionary<Guid, Guid>
                {
                    { SystemAccessGroups.ReferenceObject.Edit, SystemAccessGroups.ReferenceObject.EditWithTrashClean}
                };
                updateActions.Add(new ReplaceReferenceAccessGroupsAction(
                    SystemParameterGroups.ProjectsDependencies, accessGroupsReplaces));
            }

            // The ReservedReferences table is named by string and created with
            // SkipCreationIfExists. OverwriteSystemParameters is added to Settings in the same
            // block.
            if (configuration.Context.DatabaseVersion < 180000077)
            {
                updateActions.Add(new CreateSystemTableAction("ReservedReferences")
                { SkipCreationIfExists = true });

                updateActions.Add(new AddSystemTableFieldAction(SystemTables.Settings,
                    "OverwriteSystemParameters"));
            }

            // The template actions queued in the middle of this block come from the same call made
            // at the start of the version 17 appender. For any database below this threshold, they
            // appear twice in the group.
            if (configuration.Context.DatabaseVersion < 180000083)
            {
                // Удаляем старые версии функций доступа для каждого типа объекта
                AccessRightsActionsFactory.DeleteARFunctionActions(
                    configuration, updateActions);

                // Создаем таблицы шаблонов документов
                MaintenanceActionsFactory.CreateTemplateActions(updateActions);

                // Создаем новые версии функций доступа для каждого типа объекта
                AccessRightsActionsFactory.CreateARFunctionActions(
                    configuration, updateActions);

                // Удаление старых специальных версий функций доступа для каждого типа объекта
                AccessRightsActionsFactory.DeleteSpecialARFunctionActions(
                    configuration, updateActions);

                // Создание новых новых специальных версий функций доступа для каждого типа объекта
                AccessRightsActionsFactory.CreateSpecialARFunctionActions(
                    configuration, updateActions);

                // Удаляем процедуры управления кэшем прав
                AccessRightsActionsFactory.DeleteARCProcedureActions(
                    configuration, updateActions);

                // Создаем процедуры управления кэшем прав
                AccessRightsActionsFactory.CreateARCProcedureActions(
                    configuration, updateActions);
            }

            // The ParameterRanges table is queued before RangeID is added to Parameters.
            if (configuration.Context.DatabaseVersion < 180000086)
            {
                updateActions.Add(new CreateSystemTableAction(SystemTables.ParameterRanges)
                {
                    SkipCreationIfExists = true,
                    ActionGuid = Guid.Parse("3DCE77BD-244E-4BAE-9690-FD10395488B3"),
                    ActionName = "CreateSystemTableAction ParameterRanges"
                });

                updateActions.Add(new AddSystemTableFieldAction(SystemTables.Parameters, Fields.Parameters.RangeID)
                {
                    ActionGuid = Guid.Parse("791D1D7B-A587-4A78-8C7F-71C774A3FABE"),
                    ActionName = "AddSystemTableFieldAction RangeID"
                });
            }

            // The old AccessRightsCache index is deleted before IX_AccessRightsCache_Clustered is
            // added.
            if (configuration.Context.DatabaseVersion < 180000087)
            {
                updateActions.Add(new DeleteIndexAction(SystemTables.AccessRightsCache.EnumToString(),
                    "IX_AccessRightsCache_RefId_AccessObjectId_AuthorId_FromRefId", false));
                updateActions.Add(new AddIndexAction(SystemTables.AccessRightsCache, "IX_AccessRightsCache_Clustered"));
            }

            if (configuration.Context.DatabaseVersion < 180000090)
            {
                updateActions.Add(new AddInstanceGroupFieldAction());
            }

            if (configuration.Context.DatabaseVersion < 180000093)
            {
                updateActions.Add(new AddSystemTableFieldAction(
                    SystemTables.Dialogs, "ShowToolbarWhenCustomize")
                {
                    ActionGuid = Guid.Parse("784195A9-F0BE-4878-80FF-B43E65829A07"),
                    ActionName = "AddSystemTableFieldAction HideToolbarInSeparateWindow"
                });
            }

            if (configuration.Context.DatabaseVersion < 180000094) // Служебная Ревизия 9834
            {
                updateActions.Add(new AddSystemTableFieldAction(SystemTables.Settings, Fields.Settings.Comment)
                {
                    ActionGuid = Guid.Parse("3DC51B6D-3D81-4EED-BB65-F70E29FF3FB7"),
                    ActionName = "AddSystemTableFieldAction Comment"
                });
            }

            // The FilesHistory primary key is added before the Description column.
            if (configuration.Context.DatabaseVersion < 180000095) // Служебная Ревизия 9842
            {
                updateActions.Add(new AddFileHistoryPrimaryKeyAction()
                {
                    ActionGuid = Guid.Parse("37931E01-13A9-4B96-A199-D7287BDDBCE9"),
                    ActionName = "AddFileHistoryPrimaryKeyAction"
                });

                updateActions.Add(new AddSystemTableFieldAction(SystemTables.FilesHistory, Fields.FilesHistory.Description)
                {
                    ActionGuid = Guid.Parse("2111A442-0798-4CBC-BF52-DAF101B0C13E"),
                    ActionName = "AddSystemTableFieldAction Description"
                });
            }

            // NativeData and NativeType are added below 180000098, and NativeData is cleared below
            // 180000100. A database at 180000099 gets only the clearing step.
            if (configuration.Context.DatabaseVersion < 180000098)
            {
                updateActions.Add(new AddSystemTableFieldAction(SystemTables.DialogPages, Fields.DialogPages.NativeData));
                updateActions.Add(new AddSystemTableFieldAction(SystemTables.DialogPages, "NativeType"));
            }

            if (configuration.Context.DatabaseVersion < 180000099)
            {
                updateActions.Add(new UpdateInstancesInfoAction());
            }
            
            if (configuration.Context.DatabaseVersion < 180000100) // Служебная Ревизия 9921
            {
                updateActions.Add(new ClearDialogPageNativeDataAction());
            }

            // !oracle covers SQL Server, PostgreSQL and any other platform value. The earliest
            // appender creates proc_ConvertInheritNomenclatureClasses for databases matching
            // CheckDbVersion13(version, 155, 13002), and this block drops it.
            if (configuration.Context.DatabaseVersion < 180000101 && (!oracle))
            {
                updateActions.Add(new HiddenQueryAction("Setup.DropProcedure",
                    args: new[] { StoredProcedures.proc_ConvertInheritNomenclatureClasses.EnumToString(), "" }));
            }

            if (configuration.Context.DatabaseVersion < 180000105)
            {
                updateActions.Add(new UpdateResourceChartEntitiesAction()
                {
                    ActionGuid = Guid.Parse("31E8E45C-69AA-46BA-BF17-348E1AF38889"),
                    ActionName = "UpdateResourceChartEntitiesAction"
                });
            }
            
            // FileKey, and below 180001019 ClientAddress, LocalPath and FileName, all go to
            // FilesHistory. Each has its own ActionGuid and ActionName.
            if (configuration.Context.DatabaseVersion < 180001007) // Ревизия 9973
            {
                updateActions.Add(new AddSystemTableFieldAction(SystemTables.FilesHistory, Fields.FilesHistory.FileKey)
                {
                    ActionGuid = Guid.Parse("E566E1EC-E294-4294-954B-FAD84F9DF88F"),
                    ActionName = "AddSystemTableFieldAction FileKey"
                });
            }
            
            // MacroRunLog is created with SkipCreationIfExists before FillMacroRunLogAction. The
            // fill step therefore follows its table.
            if (configuration.Context.DatabaseVersion < 180001012)
            {
                updateActions.Add(new CreateSystemTableAction(SystemTables.MacroRunLog)
                {
                    SkipCreationIfExists = true,
                    ActionGuid = Guid.Parse("722525EF-19FF-474B-8850-75CDF74BF9A3"),
                });
                updateActions.Add(new FillMacroRunLogAction());
            }

            if (configuration.Context.DatabaseVersion < 180001013)
            {
                updateActions.Add(new CreateSystemTableAction(SystemTables.SigningParameters)
                {
                    ActionGuid = Guid.Parse("4AC0650B-8D2F-4B98-AADB-558C296D89EF"),
                    ActionName = "CreateSystemTableAction SigningParameters"
                });
            }

            if (configuration.Context.DatabaseVersion < 180001015)
            {
                updateActions.Add(new CreateSystemTableAction(SystemTables.CharacteristicsUsage)
                {
                    SkipCreationIfExists = true,
                    ActionGuid = Guid.Parse("F9195BD6-72F4-490E-BBCF-047A17504F9F"),
                    ActionName = "CreateSystemTableAction CharacteristicsUsage"
                });
            }

            if (configuration.Context.DatabaseVersion < 180001016)
            {
                updateActions.Add(new AddInstanceSequenceNumbersFieldAction()
                {
                    ActionGuid = Guid.Parse("0E02D8DE-C6FD-4C47-9A07-7326DB3155A5"),
                });
            }

            if (configuration.Context.DatabaseVersion < 180001019) // Ревизия 9970
            {
                updateActions.Add(new AddSystemTableFieldAction(SystemTables.FilesHistory, Fields.FilesHistory.ClientAddress)
                {
                    ActionGuid = Guid.Parse("1B1947A9-68F0-4981-B3A1-122918A433CB"),
                    ActionName = "AddSystemTableFieldAction ClientAddress"
                });

                updateActions.Add(new AddSystemTableFieldAction(SystemTables.FilesHistory, Fields.FilesHistory.LocalPath)
                {
                    ActionGuid = Guid.Parse("97330815-949B-4CF7-B0F2-2BB7775489BE"),
                    ActionName = "AddSystemTableFieldAction LocalPath"
                });

                updateActions.Add(new AddSystemTableFieldAction(SystemTables.FilesHistory, Fields.FilesHistory.FileName)
                {
                    ActionGuid = Guid.Parse("C63A61B8-A3B5-48C3-82D2-5ED06F3F9BB0"),
                    ActionName = "AddSystemTableFieldAction FileName"
                });
            }

            // NomenclatureSettings and CommandGroups are named by string, created with
            // SkipCreationIfExists, and given an ActionGuid without an ActionName.
            if (configuration.Context.DatabaseVersion < 180001035)
            {
                updateActions.Add(new CreateSystemTableAction("NomenclatureSettings")
                {
                    SkipCreationIfExists = true,
                    ActionGuid = Guid.Parse("6BA67AFD-AF19-4185-8286-53BCE6ABCBA9"),
                });
            }

            if (configuration.Context.DatabaseVersion < 180001036)
            {
                updateActions.Add(new CreateSystemTableAction("CommandGroups")
                {
                    SkipCreationIfExists = true,
                    ActionGuid = Guid.Parse("3A030B9E-D60C-422A-AD5B-2708E5B195DD"),
                });
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the check passes for any version below version12,
        /// or for versions in [13000, version13). For example, CheckDbVersion13(13001, 155, 13002)
        /// is true through the second part, while CheckDbVersion13(160, 155, 13002) is false
        /// because 160 is neither below 155 nor at least 13000.
        /// </summary>
        private static bool CheckDbVersion13(int databaseVersion, int version12, int version13) =>
            databaseVersion < version12 || databaseVersion >= 13000 && databaseVersion < version13;
    }
}
