/*
 * Builds the ordered list of schema and data update steps for an existing database by appending
 * setup action objects to a SetupActionGroup, without running any of them. AppendActions reads the
 * server platform and the stored database version from the configuration, then checks version
 * thresholds and platform flags one after another, adding each matching action at the end of the
 * group. Some steps are appended on every run whatever the version. Private helpers append fixed
 * batches of related actions. IsTableExists is the one place here that reaches the database while
 * the list is built.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Objects;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Server.Common.Validators;
using SelroLia.DOCs.ServerSetup.Actions.Extensions;
using ExtendedParameterTables = SelroLia.DOCs.Data.ExtendedParameters.Tables;

namespace SelroLia.DOCs.ServerSetup.Actions;

/// <summary>
/// Stateless holder: every member is static and works only on the configuration and action group
/// passed in.
/// </summary>
internal static class ActionsUpdateDatabaseFactoryAnyVersion
{
    /// <summary>
    /// Appends in source order, so the order of the if blocks below is the order of the actions in
    /// the group; moving a block changes where its actions fall relative to the others. Most checks
    /// use a strict less-than, so a database already at a threshold skips that step, e.g. version
    /// 15054 skips the UpdateLog table creation but still gets the column deletion below 15055.
    /// </summary>
    internal static void AppendActions(SetupConfiguration configuration, SetupActionGroup updateActions)
    {
        bool isMsSql = configuration.Database.Platform == DatabaseServerType.SqlServer;
        bool isPgSql = configuration.Database.Platform == DatabaseServerType.PostgreSql;
        bool isOraSql = configuration.Database.Platform == DatabaseServerType.Oracle;

        // The engine value is passed to every CreateDatabaseObjectAction below, so the created
        // objects follow the configured platform.
        var databaseEngine = SelroLia.DOCs.Database.Extensions.DatabaseServerTypeExtension.GetDatabaseEngine(configuration.Database.Platform);
        var resetSequences = configuration.Context.ResetSequences;

        // SQL Server and PostgreSQL always get the sequence reset. The else branch covers any
        // other platform, and there the reset is added only when the context flag asks for it.
        if (isMsSql || isPgSql)
        {
            updateActions.Add(new ResetSequencesAction());
        }
        else if (resetSequences)
        {
            updateActions.Add(new ResetOracleSequencesAction());
        }

        if (configuration.Switches.RestoreSettings)
        {
            updateActions.Add(new RestoreSettingsAction());
        }

        // Both UpdateLog steps apply below 15054, so the table is created and then the
        // UpdateSuccessful column is deleted; a database at exactly 15054 gets only the deletion.
        if (configuration.Context.DatabaseVersion < 15054)
        {
            updateActions.Add(new CreateSystemTableAction("UpdateLog"));
        }

        if (configuration.Context.DatabaseVersion < 15055)
        {
            updateActions.Add(new DeleteColumnAction("UpdateLog", "UpdateSuccessful"));
        }

        if (configuration.Context.DatabaseVersion < 170002047)
        {
            updateActions.Add(new CreateSystemTableAction("ExtParamsSignatures")
            {
                SkipCreationIfExists = true
            });
        }

        if (configuration.Context.DatabaseVersion < 17043)
        {
            updateActions.Add(new AddSystemTableFieldAction(SystemTables.ParameterGroups, "GroupK"));
        }

        if (configuration.Context.DatabaseVersion < 14051)
        {
            updateActions.Add(new CreateSystemTableAction(SystemTables.AccessRights)
            {
                SkipCreationIfExists = true
            });
        }

        // These two actions have no version or platform guard and are appended on every update
        // run.
        updateActions.Add(new AddSystemTableFieldAction(SystemTables.AccessRights, "ActualAccessRights"));
        updateActions.Add(new CleanUpOracleTempTables());

        // Runs only on SQL Server or PostgreSQL below 14080; for example, PostgreSQL at 14079
        // qualifies, while Oracle at any version does not.
        if (configuration.Context.DatabaseVersion < 14080 && (isMsSql || isPgSql))
        {
            updateActions.Add(new CreateSystemTableAction(SystemTables.AccessRightsCache)
            {
                SkipCreationIfExists = true
            });

            // The last argument of the drop query differs by platform: "Integer" on PostgreSQL and
            // an empty string on SQL Server.
            string bool_type = isPgSql ? "Integer" : string.Empty;

            // Both functions are dropped before the template actions and before their recreation
            // below, so the create actions come after the drops in list order.
            updateActions.Add(new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, TableFunctions.f_GetUserGroups.EnumToString(), bool_type));
            updateActions.Add(new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, TableFunctions.f_GetUserGroupsOnly.EnumToString(), bool_type));

            // The same template batch is appended again unconditionally further down, so databases
            // that enter this branch get it twice in the group.
            MaintenanceActionsFactory.CreateTemplateActions(updateActions);

            // SkipActionIfItemExists, together with the item name and type, lets the create step
            // pass over a table function that is already present.
            updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetUserGroups, "Programmability.Functions.Table", databaseEngine)
            {
                SkipActionIfItemExists = true,
                ItemName = "f_GetUserGroups",
                ItemType = RDBMSItemType.IsTableFunction
            });

            updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetUserGroupsOnly, "Programmability.Functions.Table", databaseEngine)
            {
                SkipActionIfItemExists = true,
                ItemName = "f_GetUserGroupsOnly",
                ItemType = RDBMSItemType.IsTableFunction
            });
        }

        // The two columns are appended before the four indexes on ClientWorkplaces, so in list
        // order the fields come first.
        if (configuration.Context.DatabaseVersion < 14082)
        {
            updateActions.Add(new AddSystemTableFieldAction("ClientWorkplaces", "UserAccesses"));
            updateActions.Add(new AddSystemTableFieldAction("ClientWorkplaces", "ViewAccesses"));

            updateActions.Add(new AddIndexAction("ClientWorkplaces", "IX_ClientViews_UserVisits"));
            updateActions.Add(new AddIndexAction("ClientWorkplaces", "IX_ClientViews_ViewVisits"));
            updateActions.Add(new AddIndexAction("ClientWorkplaces", "IX_ClientViews_UserLastVisit"));
            updateActions.Add(new AddIndexAction("ClientWorkplaces", "IX_ClientViews_ViewLastVisit"));
        }

        // Index creation is turned off for this column. Below 17003 the access rights cache index
        // batch is also appended later with a true flag, after the other cache changes.
        if (configuration.Context.DatabaseVersion < 17003)
        {
            updateActions.Add(new AddSystemTableFieldAction(SystemTables.AccessRightsCache, "PermittedStageId")
            {
                CreateIndexes = false
            });
        }

        // Uses the overload that takes a single index name, with a different threshold from the
        // batch call further down.
        if (configuration.Context.DatabaseVersion < 180002001)
        {
            AddActualizeAccessRightsCacheIndexesActions.Add(updateActions, "IX_ARC_RefAuth");
        }

        // Both integer date columns get a default of "0" and no indexes. On Oracle the two cache
        // types are then run again from their setup scripts.
        if (configuration.Context.DatabaseVersion < 170500053)
        {
            updateActions.Add(new AddSystemTableFieldAction(SystemTables.AccessRightsCache, "DateBeginInt", defaultValue: "0")
            {
                CreateIndexes = false
            });
            updateActions.Add(new AddSystemTableFieldAction(SystemTables.AccessRightsCache, "DateEndInt", defaultValue: "0")
            {
                CreateIndexes = false
            });
            if (isOraSql)
            {
                updateActions.Add(new QueryAction("Setup.Types.T_ACCESSFORCACHE", SqlValidatorMode.None, string.Empty));
                updateActions.Add(new QueryAction("Setup.Types.T_TABLEACCESSFORCACHE", SqlValidatorMode.None, string.Empty));
            }
        }

        // A database below 170500053 also passes this check, so on Oracle it gets the two type
        // scripts twice: once above, and once here after the ARC package and the
        // T_TABLEACCESSFORCACHE type have been deleted, in that order.
        if (configuration.Context.DatabaseVersion < 180000083)
        {
            updateActions.Add(new AddSystemTableFieldAction(SystemTables.AccessRightsCache, "DateBegin", defaultValue: "1753-01-01"));
            updateActions.Add(new AddSystemTableFieldAction(SystemTables.AccessRightsCache, "DateEnd", defaultValue: "3000-12-31"));
            if (isOraSql)
            {
                updateActions.Add(new DeleteOraclePackage("ARC"));
                updateActions.Add(new DeleteOracleType("T_TABLEACCESSFORCACHE"));
                updateActions.Add(new QueryAction("Setup.Types.T_ACCESSFORCACHE", SqlValidatorMode.None, string.Empty));
                updateActions.Add(new QueryAction("Setup.Types.T_TABLEACCESSFORCACHE", SqlValidatorMode.None, string.Empty));
            }
        }

        // PostgreSQL only; the literal GUID is fixed, so the same value is assigned to this action
        // on every run.
        if (configuration.Context.DatabaseVersion < 180001005 && isPgSql)
        {
            updateActions.Add(new CreateCaseInsensitiveCollationForPostgreSqlAction
            {
                ActionGuid = new Guid("6433A7A5-95BD-45BA-A4CF-4EA98DE863FC")
            });
        }

        // Appends the six AccessRights column additions from FixAccessRightsTables.
        if (configuration.Context.DatabaseVersion < 180001006)
        {
            FixAccessRightsTables(updateActions);
        }

        // Uses the same threshold as the PermittedStageId column above, so a database that got
        // that column without indexes also gets this index batch later in the list.
        if (configuration.Context.DatabaseVersion < 17003)
        {
            AddActualizeAccessRightsCacheIndexesActions.Add(updateActions, true);
        }

        // Appended for every platform and version.
        MaintenanceActionsFactory.CreateTemplateActions(updateActions);
        // Oracle block: sequence triggers are fixed and several functions are dropped by name
        // before invalid triggers are rebuilt and the packages are appended. The drops pass an
        // empty last argument.
        if (isOraSql)
        {
            updateActions.Add(new FixOracleSequenceTriggers());

            updateActions.Add(new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, StoredProcedures.proc_DropColumnObjects.EnumToString(), ""));
            updateActions.Add(new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, "F_NODEFAULT", ""));
            updateActions.Add(new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, "F_NOIND", ""));
            updateActions.Add(new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, "NEWID", ""));
            updateActions.Add(new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, "F_NOCONS", ""));
            updateActions.Add(new OracleRebuildInvalidTriggersAction());

            SystemLogicActionsFactory.CreateOraclePackagesActions(configuration, updateActions);
        }

        // Everything from here through the ParameterGroups fields has no version guard and is
        // appended on every run.
        updateActions.Add(new AddSystemTableFieldAction(SystemTables.Parameters, "Attributes"));
        updateActions.Add(new FixNotExistingTablesAction());
        updateActions.Add(new FixAccessRightsTypeIdAction());

        updateActions.Add(new AddSystemTableFieldAction(SystemTables.ParameterGroups, "Context"));
        updateActions.Add(new AddSystemTableFieldAction(SystemTables.ParameterGroups, "CollectionID"));
        updateActions.Add(new AddSystemTableFieldAction(SystemTables.ParameterGroups, "TechnicalGroup"));
        updateActions.Add(new AddSystemTableFieldAction(SystemTables.ParameterGroups, "GroupUsage"));
        updateActions.Add(new AddSystemTableFieldAction(SystemTables.ParameterGroups, "GroupFlag"));
        updateActions.Add(new AddSystemTableFieldAction(SystemTables.ParameterGroups, "FormatterInfo"));

        if (configuration.Context.DatabaseVersion < 180001009)
        {
            updateActions.Add(new AddSystemTableFieldAction(SystemTables.ClassGroups, "ParentGroups"));
        }

        if (configuration.Context.DatabaseVersion < 14063)
        {
            updateActions.Add(new AddSystemTableFieldAction(SystemTables.Classes, "DefaultValueSourceID"));
        }

        if (configuration.Context.DatabaseVersion < 14089)
        {
            updateActions.Add(new AddSystemTableFieldAction(SystemTables.Classes, "SupportMultiAttachment"));
        }

        // Like the earlier ones, this condition adds the column only to databases
        // below 15054.
        if (configuration.Context.DatabaseVersion < 15054)
        {
            updateActions.Add(new AddSystemTableFieldAction(SystemTables.SettingsConfigurations, "ConfigurationName"));
        }

        // Appended on every update; see RenameDesktopfieldIdToObjectPK for the order of its four
        // steps.
        RenameDesktopfieldIdToObjectPK(updateActions);

        // SQL Server drops and recreates two procedures, with each drop appended before its
        // create.
        if (isMsSql)
        {
            updateActions.Add(new HiddenQueryAction("Setup.DropProcedure", SqlValidatorMode.None, StoredProcedures.proc_DropColumnObjects.EnumToString(), ""));
            updateActions.Add(new HiddenQueryAction("Setup.DropProcedure", SqlValidatorMode.None, StoredProcedures.proc_SetDefaultFileServer.EnumToString(), ""));

            updateActions.Add(new CreateDatabaseObjectAction<StoredProcedures>(StoredProcedures.proc_DropColumnObjects, "Programmability.StoredProcedures", databaseEngine));
            updateActions.Add(new CreateDatabaseObjectAction<StoredProcedures>(StoredProcedures.proc_SetDefaultFileServer, "Programmability.StoredProcedures", databaseEngine));
        }

        // PostgreSQL drops and recreates only proc_DropColumnObjects, and passes the name as a
        // literal string.
        if (isPgSql)
        {
            var dropProcedureAction = new HiddenQueryAction("Setup.DropProcedure", SqlValidatorMode.None, "proc_DropColumnObjects", "");
            updateActions.Add(dropProcedureAction);
            var createDropColumnObjectsProcedureAction = new CreateDatabaseObjectAction<StoredProcedures>(StoredProcedures.proc_DropColumnObjects, "Programmability.StoredProcedures", databaseEngine);
            updateActions.Add(createDropColumnObjectsProcedureAction);
        }

        SystemLogicActionsFactory.CreateExtParamsTablesActions(updateActions);
        SystemLogicActionsFactory.CreateExtParamsValueSetsTablesActions(updateActions, false);
        SystemLogicActionsFactory.CreateExtParamsValueTablesActions(updateActions);

        // Appended unconditionally, after the extended parameter table batches.
        AddSequencesToSystemTables(updateActions);

        if (configuration.Context.DatabaseVersion < 170003018)
        {
            updateActions.Add(new AddSystemTableFieldAction(SystemTables.Parameters, "ObjectKey"));
        }

        if (configuration.Context.DatabaseVersion < 170003029)
        {
            updateActions.Add(new AddSystemTableFieldAction(SystemTables.ParameterGroups, "CustomTemplate"));
        }

        updateActions.Add(new FixExtendedParametersTypeAction());
        updateActions.Add(new FixExtendedParametersRefsAction());

        // Uses less-than-or-equal, so version 170100006 itself still gets the ParameterTypes table
        // and its Comment column.
        if (configuration.Context.DatabaseVersion <= 170100006)
        {
            updateActions.Add(new CreateSystemTableAction("ParameterTypes")
            {
                SkipCreationIfExists = true
            });
            updateActions.Add(new AddSystemTableFieldAction("ParameterTypes", "Comment"));
        }

        // The foreign key deletion is appended on every platform; Oracle also gets the deletion
        // under its upper-case constraint name.
        updateActions.Add(new DeleteForeignKeyAction(SystemTables.ClassGroupSettings, "FK_ClassGroupSettings_Classes"));

        if (isOraSql)
        {
            updateActions.Add(new DeleteForeignKeyAction(SystemTables.ClassGroupSettings, "FK_CLASSGROUPSETTINGS_CLA"));
        }

        // On Oracle the schema compile is appended here and again after the parameter rebuild
        // actions further down.
        if (isOraSql)
        {
            updateActions.Add(new CompileOracleSchema());
        }

        if (isMsSql || isPgSql)
        {
            // PostgreSQL passes "timestamp" as the extra drop argument and SQL Server an empty
            // string. The procedure is then recreated right after.
            updateActions.Add(new HiddenQueryAction("Setup.DropProcedure", SqlValidatorMode.None, StoredProcedures.MailRemoveUnusedAttachments.ToString(), isPgSql ? "timestamp" : ""));
            updateActions.Add(new CreateDatabaseObjectAction<StoredProcedures>(StoredProcedures.MailRemoveUnusedAttachments, "Programmability.StoredProcedures", databaseEngine));
        }

        // Controlled by the application server settings rather than the database version; the
        // cutoff date comes from the same config object.
        if (configuration.AppServerConfig.ClearOldMailAttachments)
        {
            updateActions.Add(new ClearOldMailAttachmentsAction(configuration.AppServerConfig.OldMailAttachmentsDate));
        }

        // Both bounds are inclusive, so versions 170004007 through 170300008 qualify. Oracle gets
        // only the first StagesHistory index.
        if (configuration.Context.DatabaseVersion >= 170004007 &&
            configuration.Context.DatabaseVersion <= 170300008)
        {
            updateActions.Add(new AddIndexAction(SystemTables.StagesHistory, "IX_StagesHistory_OptA01"));
            if (!isOraSql)
            {
                updateActions.Add(new AddIndexAction(SystemTables.StagesHistory, "IX_StagesHistory_OptA02"));
            }
        }

        if (configuration.Context.DatabaseVersion < 170100026)
        {
            updateActions.Add(new AddIndexAction(SystemTables.AccessRightsCache, "IX_ARC_NA01"));
            updateActions.Add(new AddIndexAction(SystemTables.AccessRightsCache, "IX_ARC_NA02"));
        }

        if (configuration.Context.DatabaseVersion < 170200013)
        {
            updateActions.Add(new AddIndexAction(SystemTables.AccessRightsCache, "IX_ARC_NA03"));
        }

        // The && short-circuits, so IsTableExists opens a database connection only when
        // nomenclature is included.
        if (configuration.IsNomenclatureIncluded() &&
            !IsTableExists(configuration, "Nomenclature"))
        {
            updateActions.Add(new CreateSystemTableAction("Nomenclature"));
        }

        if (configuration.Context.DatabaseVersion < 170400037)
        {
            updateActions.Add(new ReactivateReferencesWithStages(""));
        }

        if (configuration.Context.DatabaseVersion < 170400038)
        {
            updateActions.Add(new SetAccessRightIfNeedAction(AccessCommandType.Object, AccessCommandId.ObjectChangeStage, false));
            updateActions.Add(new InvertAccessRightAction(AccessCommandId.ObjectChangeStage, AccessCommandType.Object));
        }

        // Unlike the call inside the Oracle block above, this call has no platform check in this
        // method. It uses an inclusive bound.
        if (configuration.Context.DatabaseVersion <= 170400069)
        {
            SystemLogicActionsFactory.CreateOraclePackagesActions(configuration, updateActions);
        }

        if (configuration.Context.DatabaseVersion < 170500037)
        {
            updateActions.Add(new AddIndexAction("MailMsgUsrs", "IX_MailMsgUsrs_FkMailItems"));
        }

        if (configuration.Context.DatabaseVersion < 180000007)
        {
            updateActions.Add(new AddSystemTableFieldAction(SystemTables.ParameterGroups, "NewVersion"));
        }

        if (configuration.Context.DatabaseVersion < 180000033)
        {
            updateActions.Add(new AddSystemTableFieldAction(SystemTables.ParameterGroups, "LowImage"));
            updateActions.Add(new AddSystemTableFieldAction(SystemTables.ParameterGroups, "NominationFlags"));
            updateActions.Add(new CreateSystemTableAction(SystemTables.ObjectsInstances)
            {
                SkipCreationIfExists = true
            });
        }

        // Strictly greater than, so 180000032 is excluded. Together with the check for below
        // 180000033 above, a database at or below 180000032 gets the ObjectsInstances table
        // created, while one at 180000035 gets the column check instead.
        bool isAfterVersion180000032 = configuration.Context.DatabaseVersion > 180000032;

        if (isAfterVersion180000032 && configuration.Context.DatabaseVersion < 180000039)
        {
            updateActions.Add(new CheckParameterGroupsInstancesColumnAction());
        }

        if (configuration.Context.DatabaseVersion < 180000043)
        {
            updateActions.Add(new AddSystemTableFieldAction(SystemTables.ParameterGroups, "ParametrizableEntity"));
        }

        if (configuration.Context.DatabaseVersion < 180000045)
        {
            updateActions.Add(new AddSystemTableFieldAction(SystemTables.ParameterGroups, "MainEntity"));
        }

        if (isAfterVersion180000032 && configuration.Context.DatabaseVersion < 180000046)
        {
            updateActions.Add(new UpdateInstancesTableFieldNamesAction());
        }

        if (configuration.Context.DatabaseVersion < 180000064)
        {
            updateActions.Add(new AddSystemTableFieldAction(SystemTables.ParameterGroups, "Source"));
        }

        // TryAdd receives the version and makes its own decision about whether to append.
        FixParametersAction.TryAdd(updateActions, configuration.Context.DatabaseVersion);

        if (configuration.Context.DatabaseVersion < 180000088)
        {
            updateActions.Add(new RemoveInstancesLinksAction());
        }

        if (configuration.Context.DatabaseVersion < 180000089 && isOraSql)
        {
            updateActions.Add(new IncreaseSizeFieldWorkingFolderForOracleAction());
        }

        // A fixed GUID and action name are assigned to this field addition, and likewise to the
        // two ObjectsInstances field additions further down.
        if (configuration.Context.DatabaseVersion < 180000099)
        {
            updateActions.Add(new AddSystemTableFieldAction(SystemTables.ObjectsInstances, Fields.ObjectsInstances.InstanceMainClassID)
            {
                ActionGuid = new Guid("75707F1E-C8F1-4D31-B3EB-3EF8F035B0DA"),
                ActionName = "AddSystemTableFieldAction InstanceMainClassID",
            });
        }

        if (configuration.Context.DatabaseVersion < 180000106)
        {
            updateActions.Add(new DropAutoFunctionsAction
            {
                ActionGuid = new Guid("CBFB151C-0A92-4BAC-B9F0-DC335AF48F0C"),
            });
        }

        if (configuration.Context.DatabaseVersion < 180001028)
        {
            updateActions.Add(new AddIndexOptA94ForConfigurationSettingsAction
            {
                ActionGuid = new Guid("C0BF4008-0017-4D13-BE5B-6FA8C3445874"),
            });
        }

        if (configuration.Context.DatabaseVersion < 180001032)
        {
            updateActions.Add(new AddSystemTableFieldAction(SystemTables.ObjectsInstances, Fields.ObjectsInstances.LinkToInstancesMappingID)
            {
                ActionGuid = new Guid("43C5F901-1C6D-46FF-B548-FD65538A4FEB"),
                ActionName = "AddSystemTableFieldAction LinkToInstancesMappingID",
            });
        }

        if (configuration.Context.DatabaseVersion < 180001033)
        {
            updateActions.Add(new AddSystemTableFieldAction(SystemTables.ObjectsInstances, Fields.ObjectsInstances.LinkToAltRepID)
            {
                ActionGuid = new Guid("CFE25386-4540-48FD-9E24-77CD67A39223"),
                ActionName = "AddSystemTableFieldAction LinkToAltRepID",
            });
        }

        if (configuration.Context.DatabaseVersion < 180002003)
        {
            updateActions.Add(new AddSystemTableFieldAction("AutorunLinks", "RequiredCondition"));
        }

        if (configuration.Context.DatabaseVersion < 180002005)
        {
            updateActions.Add(new ConvertAutorunLinkCheckAction
            {
                ActionGuid = new Guid("F1C7A9BB-6C4C-4849-96C4-206ABD1DAEE7"),
            });
        }

        if (configuration.Context.DatabaseVersion < 180002007)
        {
            updateActions.Add(new AlterSystemTablePrimaryKeyAction(SystemTables.ClassGroups));
        }

        // These two checks have lower bounds only, so the rebuilds are appended on every update
        // once the database is at or past the threshold.
        if (configuration.Context.DatabaseVersion >= 170004007)
        {
            updateActions.Add(new RebuildExtParametersViewsAction());
        }

        if (configuration.Context.DatabaseVersion >= 170200017)
        {
            updateActions.Add(new RebuildNormalizedParametersAction());
        }

        // Both bounds are strict, so for an integer version only 170200011 qualifies. Mandatory
        // support is removed first and then set again, in that order.
        if (configuration.Context.DatabaseVersion > 170200010 && configuration.Context.DatabaseVersion < 170200012)
        {
            updateActions.Add(new RemoveMandatorySupportInReferencesAction());
            updateActions.Add(new SetMandatorySupportInReferencesAction());
        }

        if (isOraSql)
        {
            updateActions.Add(new CompileOracleSchema());
        }

        // Matches only versions 170300006 and 170300007.
        if (configuration.Context.DatabaseVersion > 170300005 && configuration.Context.DatabaseVersion <= 170300007)
        {
            DatabaseDelegateActions.AddRebuildCredentialViewsAction(updateActions);
        }

        // PostgreSQL from 170003019 onward, on every update run.
        if (isPgSql && configuration.Context.DatabaseVersion >= 170003019)
        {
            updateActions.Add(new AddExtParametersValueTablesObjectKeyAction(0, true));
        }

        // Appended last, after every conditional and platform-specific step.
        updateActions.Add(new DeleteNotUsedSignaturesAction());
    }

    /// <summary>
    /// Appended on every update run. In list order the column is renamed to ObjectPK first, then
    /// the old ID index is deleted, then the new ObjectPK index is added, and finally the default
    /// constraint is renamed with a value of "0".
    /// </summary>
    private static void RenameDesktopfieldIdToObjectPK(SetupActionGroup updateActions)
    {
        updateActions.Add(new RenameFieldAction("Desktop", "ID", "ObjectPK", true));
        updateActions.Add(new DeleteIndexAction("Desktop", "IX_Desktop_ID"));
        updateActions.Add(new AddIndexAction(SystemTables.Desktop, "IX_Desktop_ObjectPK"));
        updateActions.Add(new RenameDefaultConstraintAction("Desktop", "ObjectPK", "DF_Desktop_ObjectPK", "0"));
    }

    /// <summary>
    /// The sequence has to exist before it can be attached to Classes.PK.
    /// </summary>
    private static void AddSequencesToSystemTables(SetupActionGroup updateActions)
    {
        // Called unconditionally from AppendActions, so each update run appends both actions,
        // using the "SQ_" prefix and an integer type for the sequence.
        updateActions.Add(new CreateSequenceAction("Classes", ParameterTypeId.Int, "SQ_"));
        updateActions.Add(new AttachSequenceToTableAction("Classes", Fields.Classes.PK.EnumToString(), true));
    }

    /// <summary>
    /// Appends six column additions, all on AccessRights; AppendActions calls this only below
    /// 180001006.
    /// </summary>
    private static void FixAccessRightsTables(SetupActionGroup updateActions)
    {
        updateActions.Add(new AddSystemTableFieldAction(SystemTables.AccessRights, "AccessType"));
        updateActions.Add(new AddSystemTableFieldAction(SystemTables.AccessRights, "RefClassID"));
        updateActions.Add(new AddSystemTableFieldAction(SystemTables.AccessRights, "RefObjectID"));
        updateActions.Add(new AddSystemTableFieldAction(SystemTables.AccessRights, "TableAccessType"));

        updateActions.Add(new AddSystemTableFieldAction(SystemTables.AccessRights, "IsRepObject"));
        updateActions.Add(new AddSystemTableFieldAction(SystemTables.AccessRights, "IsRepUserObject"));
    }

    /// <summary>
    /// Opens database info and a gateway through using declarations, so both are disposed when the
    /// method returns, after the TableExistCache singleton has answered for the given table name.
    /// </summary>
    private static bool IsTableExists(SetupConfiguration setupConfiguration, string tableItem)
    {
        using var databaseInfo = setupConfiguration.Database.CreateDatabaseInfo();

        using var gateway = databaseInfo.CreateDatabaseGateway();

        return TableExistCache.Instance.CheckTableExists(gateway, tableItem);
    }
}
