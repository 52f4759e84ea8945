/*
 * Builds one action group that sets up the system objects of a new database, queuing actions in
 * the exact order they are added below. Sequence, table, extended-parameter, stored-logic and
 * access-table actions come first. Then come the credential-view rebuild, imports read from the
 * configuration file's directory, template and special access-rights actions, and scheduler
 * defaults. The database platform decides which optimization maintenance scripts are appended at
 * the end.
 */
using System;
using System.IO;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.ServerSetup.Configuration;

namespace SelroLia.DOCs.ServerSetup.Actions;

/// <summary>
/// Фабрика для получения набора действий настройщика, создающих БД
/// </summary>
internal static class ActionsCreateDatabaseFactory
{
    /// <summary>
    /// Reads only the database platform and the configuration file path from the configuration
    /// itself; the configuration object is also passed on to some of the factories and actions.
    /// </summary>
    public static SetupActionGroup GenerateCreateDatabaseActions(SetupConfiguration configuration)
    {
        var databasePlatform = configuration.Database.Platform;
        // Directory containing the configuration file, handed to both import actions as their
        // files directory.
        var filesDirectory = Path.GetDirectoryName(configuration.Context.ConfigurationFilePath);
        var createSystemObjectsActionGroup = new SetupActionGroup(ServerResources.Strings.Texts.CreatingSystemObjects, true);
        
        SystemLogicActionsFactory.CreateSystemSequencesActions(createSystemObjectsActionGroup);
        MaintenanceActionsFactory.CreateTemplateActions(createSystemObjectsActionGroup);
        SystemLogicActionsFactory.CreateSystemTableActions(createSystemObjectsActionGroup);
        SystemLogicActionsFactory.CreateExtParamsTablesActions(createSystemObjectsActionGroup);
        SystemLogicActionsFactory.CreateExtParamsValueSetsTablesActions(createSystemObjectsActionGroup, false);
        SystemLogicActionsFactory.CreateExtParamsValueTablesActions(createSystemObjectsActionGroup);
        SystemLogicActionsFactory.CreateStoredLogicActions(configuration, createSystemObjectsActionGroup, false);
        SystemLogicActionsFactory.CreateMandatoryAccessTablesActions(createSystemObjectsActionGroup);
        // The access-rights cache that the imports and default access below refresh reads the credential views.
        DatabaseDelegateActions.AddRebuildCredentialViewsAction(createSystemObjectsActionGroup);
        createSystemObjectsActionGroup.Add(new ImportAccessGroupsAction(filesDirectory, true, Array.Empty<Guid>()));
        createSystemObjectsActionGroup.Add(new ImportWindowsInCompatibilityModeAction(filesDirectory, configuration));
        MaintenanceActionsFactory.CreateTemplateActions(createSystemObjectsActionGroup);
        AccessRightsActionsFactory.CreateSpecialARFunctionActions(configuration, createSystemObjectsActionGroup);
        createSystemObjectsActionGroup.Add(new AddSchedulerDefaultSettingsAction());

        // Platform filter for the trailing scripts. For example, PostgreSql gets one maintenance
        // action (13), SqlServer gets four (13, 14, 17–18, 19–20), and any other platform gets
        // none.
        if (databasePlatform == DatabaseServerType.SqlServer || databasePlatform == DatabaseServerType.PostgreSql)
            createSystemObjectsActionGroup.Add(new MaintenanceScriptsAction("Maintenance.Optimization", 13));

        if (databasePlatform == DatabaseServerType.SqlServer)
            createSystemObjectsActionGroup.Add(new MaintenanceScriptsAction("Maintenance.Optimization", 14));

        // Script numbers 17 and 18 are queued together as a single action, as are 19 and 20 below.
        if (databasePlatform == DatabaseServerType.SqlServer)
            createSystemObjectsActionGroup.Add(new MaintenanceScriptsAction("Maintenance.Optimization", 17, 18));

        if (databasePlatform == DatabaseServerType.SqlServer)
            createSystemObjectsActionGroup.Add(new MaintenanceScriptsAction("Maintenance.Optimization", 19, 20));

        return createSystemObjectsActionGroup;
    }
}
