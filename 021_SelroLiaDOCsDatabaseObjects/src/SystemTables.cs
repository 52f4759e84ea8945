/*
 * Lists system tables as an enum with implicit values, so each member's number is its position
 * counted from ExtendedParametersStorages at 0. TableCategory groups three members under
 * MandatoryAccess and one under ExtendedParameters, and Count closes the list marked
 * AutoCreation(false). Because numbering follows declaration order, inserting a member anywhere
 * before Count shifts the number of every member after it.
 */
using System;
using SelroLia.DOCs.Data.Structure;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects
{
    public enum SystemTables
    {
        /// <summary>
        /// Declared first, ExtendedParametersStorages is value 0, the enum's default.
        /// </summary>
        [TableCategory("ExtendedParameters")] ExtendedParametersStorages,

        ParameterGroups,

        Parameters,
        ParameterListValues,

        InstalledConfigurations,
        Indexes,
        IndexParameters,
        EventHandlers,
        Events,
        Classes,
        ClassGroups,
        ClassChildren,
        ClassMasters,
        ClassGroupSettings,
        EventHandlersInheritance,

        ClientViews,
        Hosts,

        ReferenceCatalog,

        ReferenceCatalogItems,

        Dialogs,
        DialogLinks,
        DialogPages,

        DialogPageUsers,
        DialogGroups,
        DialogGroupPages,
        Desktop,
        Changelists,
        ChangelistObjects,

        AccessGroups,
        AccessGroupCommands,
        /// <summary>
        /// AccessRights is obsolete yet still holds its position; deleting it would lower
        /// xAccessRights and every later member by one.
        /// </summary>
        [Obsolete("Используется только для конвертации старых БД")]
        AccessRights,
        xAccessRights,
        AccessRightsCache,

        AccessFilters,
        /// <summary>
        /// These two share the MandatoryAccess category with MandatoryAccessCategories, which is
        /// declared near the end of the list.
        /// </summary>
        [TableCategory("MandatoryAccess")] MandatoryAccessLevels,
        [TableCategory("MandatoryAccess")] MandatoryAccessUserLevels,

        Settings,

        SettingParameterNames,

        CrossLinks,

        SignatureTypes,
        Signatures,
        SignatureTypeAccessUsers,

        ParameterGroupsSignatureTypes,
        ParameterCalculations,

        Schemes,
        Stages,
        StagesHistory,
        SchemeStages,
        SchemeStagesGraph,

        Catalogs,
        CatalogFolders,
        CatalogFolderItems,
        CatalogUsers,

        FilterFolders,
        Filters,

        WorkingPages,
        StartPageUsers,
        WorkingPageAccessUsers,

        ProductsStructuresExclusions,

        MailAccess,
        MailAccounts,
        MailRules,
        MailFolders,
        MailItems,
        MailAttachments,
        MailAttachedObjects,
        MailAttachedFiles,
        MailMessageParameters,
        MailMessageUsers,
        MailMessageUserParams,
        MailTaskUsers,
        MailTaskParameters,

        MailCategories,
        MailItemCategories,

        ServerTasks,
        ServerEventHandlers,
        ServerEventHandlerConditions,
        RaisedServerEvents,
        ClientConfigurations,
        ClientConfigurationGroups,
        ClientConfigurationUsers,
        ClientConfigurationLicenses,
        DialogPageConfigurations,
        WorkingPageConfigurations,
        SettingsConfigurations,
        SettingsDefaultViews,
        SettingsViewUsers,
        Applications,
        AppConfigurations,

        Reminders,
        RemindersObjects,
        RemindersMailItems,

        SelectionObjectsRanking,
        FilesHistory,
        WindowsInCompatibilityMode,
        SessionsLog,
        ParameterGroupsLog,

        UpdatesHistory,
        UpdateActionsApplied,
        WebServicesLog,

        UsersPasswordHistory,

        StagesLog,
        AccessesLog,
        SystemLog,
        RefreshSessions,
        UsingInStructures,

        ProcessLog,
        MasterServerLog,
        SyncDataLog,

        CleanLogHistory,

        LicensesQuota,

        ObjectsInstances,
        ParameterRanges,
        MacroRunLog,

        SigningParameters,

        CharacteristicsUsage,

        ImportLog,
        ExportLog,

        /// <summary>
        /// Categories of mandatory access (created before the levels that use them).
        /// </summary>
        [TableCategory("MandatoryAccess")] MandatoryAccessCategories,

        /// <summary>
        /// Count is the last implicit member, so its value equals the number of members declared
        /// before it; a member added after Count would break that equality.
        /// </summary>
        [AutoCreation(false)]
        Count,
    }
}
