using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.CustomAttributes;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseObjects.XmlDeclarations;
using SelroLia.DOCs.DatabaseToolkit.Actions;
using SelroLia.DOCs.DatabaseToolkit.Extensions;
using SelroLia.DOCs.DatabaseToolkit.Properties;

namespace SelroLia.DOCs.DatabaseToolkit.Setup
{
	/// <summary>
	/// Holds no fields. All state travels through the SetupConfiguration argument and the groups
	/// being filled, so two calls with separate configurations share nothing held by this class.
	/// </summary>
	public static class ActionsFactory
	{
		/// <summary>
		/// Returns a root group titled by the ServerComponentsSetup resource. Children are added in
		/// this order: culture, service stop and uninstall, server config saves, optional
		/// mail-storage move, registry marker, database work, admin account and settings restore,
		/// and service setup. In editor-only mode it returns right after queuing a save of the
		/// setup configuration, so no service or database action is created. The configuration
		/// passed in is modified in place: its context is filled and Backup may be defaulted.
		/// </summary>
		public static SetupActionGroup CreateActions(SetupConfiguration configuration, DatabaseInfo databaseInfo)
		{
			SetupActionGroup actions = new SetupActionGroup(Properties.Resources.ServerComponentsSetup);
			// This is only queued. The lambda runs when the group executes, so the culture change
			// does not apply to the resource strings read while this method builds the rest of the
			// tree.
			actions.Add(new DelegateAction(() => ProductConfiguration.SetCurrentThreadCulture()));

			// Runs immediately rather than being queued. The Context values read below
			// (EditorModeOnly, SelectedDatabaseExists, UpdateRegistryKey, AdminPassword, the
			// folder paths) come from this call, so it must stay ahead of every branch that reads
			// configuration.Context.
			SetupConfigurationFactory.FillContext(configuration, databaseInfo);

			// Writes the filled configuration to the trace log before any decision is made. The
			// log then shows the exact input the branches below acted on.
			configuration.TraceConfiguration("Создание действий по установке/обновлению (CreateActions)");

			// Editor-only mode stores the edited setup configuration and nothing else. Everything
			// after this branch, including the Backup default, is skipped.
			if (configuration.Context.EditorModeOnly)
			{
				// The caption is formatted now from SetupConfigurationFileName, while the lambda
				// reads the same property again when it runs. The false argument is passed to Save
				// unchanged.
				actions.Add(new DelegateAction(() => SetupConfigurationFactory.Save(configuration, configuration.Context.SetupConfigurationFileName, false), String.Format(Properties.Resources.SavingSetupConfiguration, configuration.Context.SetupConfigurationFileName)));

				return actions;
			}
			// GenerateActions reads Backup.BackupDatabase and Backup.GatherStatistics without a
			// null check. A default BackupParameters is therefore assigned here, before any
			// database action is built.
			if (configuration.Backup == null)
				configuration.Backup = new BackupParameters();

			// Services are stopped and then uninstalled before any configuration file or database
			// step. Each helper returns a group that is added as one child at this point.
			actions.Add(ServicesActionsFactory.CreateStopServicesActions(configuration));
			actions.Add(ServicesActionsFactory.CreateUninstallServicesActions(configuration));

			// Server configuration files are saved only for a non-custom setup. The event service
			// configuration sits inside the application server branch, so with
			// SetupApplicationServer off it is not saved even when SetupEventService is on.
			if (configuration.Switches.SetupApplicationServer && !configuration.Switches.IsCustomSetup)
			{
				actions.Add(new DelegateAction(() => configuration.AppServerConfig.Save(), Properties.Resources.SavingApplicationServer));

				if (configuration.Switches.SetupEventService)
					actions.Add(new DelegateAction(() => configuration.EventServerConfig.Save(), Properties.Resources.SavingNotificationServer));
			}

			// The file server configuration is saved under the same non-custom rule, independently
			// of the application server switches.
			if (configuration.Switches.SetupFileServer && !configuration.Switches.IsCustomSetup)
			{
				actions.Add(new DelegateAction(() => configuration.FileServerConfig.Save(), Properties.Resources.SavingFileServer));
			}

			// Moving the mail attachment storage needs all six conditions. For example, with
			// DropDatabase set or no existing database the step is skipped. It is queued before
			// the database group, so it sits ahead of this setup's schema changes in the tree.
			if (!configuration.Switches.IsCustomSetup && configuration.Switches.SetupApplicationServer && configuration.Switches.SetupDatabase && !configuration.Switches.DropDatabase && configuration.Context.SelectedDatabaseExists 
				&& configuration.Context.NeedToChangeMailAttachmentsStorage)
			{
				// The connection is opened through the root group captured by the lambda, not
				// through a child. On Oracle the database name doubles as the login and
				// DatabasePassword replaces Password. Credentials and port are read when the
				// action runs, not now.
				actions.Add(new DelegateAction(() => actions.OpenConnection(
						configuration.Database.Platform,
						configuration.Database.Server,
						configuration.Database.DatabaseName,
						configuration.Database.Platform != DatabaseServerType.Oracle ? configuration.Database.User : configuration.Database.DatabaseName,
						configuration.Database.Platform != DatabaseServerType.Oracle ? configuration.Database.Password : configuration.Database.DatabasePassword,
						configuration.Database.Port), Properties.Resources.OpeningConnection));
				// The new on-disk flag and folder come from the application server config, and the
				// old folder path comes from the filled context. Both the old and new locations
				// are fixed into the action when it is built.
				actions.Add(new ChangeMailAttachmentsStorageAction(configuration.AppServerConfig.SaveMailFileAttachmentsOnDisk, configuration.AppServerConfig.MailFileAttachmentsFolder, configuration.Context.OldMailAttachmentsFolderPath));
			}

			// Null means no marker is written. Otherwise a ServerSetup subkey under
			// HKEY_LOCAL_MACHINE is created, or opened if present, when the action runs. Writing
			// there needs rights to that hive, so a run without them fails at this step. The key
			// path also serves as the action caption.
			if (configuration.Context.UpdateRegistryKey != null)
			{
				actions.Add(new DelegateAction(() =>
				{
					// The using block disposes the registry handle even when SetValue throws.
					using (RegistryKey versionKey = Registry.LocalMachine.CreateSubKey(configuration.Context.UpdateRegistryKey + @"\ServerSetup"))
					{
						// Stored as a DWORD. SetValue replaces any earlier value under the same
						// name, so repeated runs leave one value.
						versionKey.SetValue(@"UpdateVersion", 2012, RegistryValueKind.DWord);
					}
				}, configuration.Context.UpdateRegistryKey));
			}

			// All schema, reference and access-rights work is one child built by GenerateActions.
			// Without SetupDatabase none of it is queued, and the version bookkeeping in
			// Context.DatabaseVersion is not set by this path.
			if (configuration.Switches.SetupDatabase)
				actions.Add(GenerateActions(configuration, databaseInfo));

			if (!configuration.Switches.IsCustomSetup )
			{
				// A connection is opened here when either of the following steps is requested. It
				// uses the same Oracle credential rule as the mail-storage branch and is read at
				// execution time.
				if (configuration.Switches.SetupAdminAccount || configuration.Switches.RestoreSettings)
				{
					actions.Add(new DelegateAction(() => actions.OpenConnection(
						configuration.Database.Platform,
						configuration.Database.Server,
						configuration.Database.DatabaseName,
						configuration.Database.Platform != DatabaseServerType.Oracle ? configuration.Database.User : configuration.Database.DatabaseName,
						configuration.Database.Platform != DatabaseServerType.Oracle ? configuration.Database.Password : configuration.Database.DatabasePassword,
						configuration.Database.Port), Properties.Resources.OpeningConnection));
				}

				// LinkAdmin and the password gathered into the context are fixed into the action
				// when it is built.
				if (configuration.Switches.SetupAdminAccount)
					actions.Add(new SetupAdminAccountAction(configuration.Switches.LinkAdmin, configuration.Switches.SetupAdminAccount ? configuration.Context.AdminPassword : null));
			}

			// Added whether or not the setup is custom. It comes after the admin-account step and
			// before the service actions.
			if (configuration.Switches.RestoreSettings)
			{
				actions.Add(new RestoreSettingsAction());
			}

			// Service actions are the last child, after all database work. They receive
			// databaseInfo as well as the configuration.
			actions.Add(ServicesActionsFactory.CreateServiceActions(configuration, databaseInfo));

			return actions;
		}


		/// <summary>
		/// Builds the database child group in this order: log server facts, backup, statistics,
		/// create database or user, system objects (create or update), XML optimization for new
		/// databases, client configurations, references, client-access finish, working pages,
		/// server events, file storages, Oracle logic and program version, post-reference
		/// conversions or default access, cleanup, access-rights functions, and a final access
		/// refresh. Context.DatabaseVersion is set here and drives every later version test, so the
		/// helper builders must be called after it.
		/// </summary>
		private static SetupActionGroup GenerateActions(SetupConfiguration configuration, DatabaseInfo databaseInfo)
		{
			DatabaseEngine databaseEngine = configuration.Database.Platform.GetDatabaseEngine();
			// At most one of these three flags is true, since each compares the platform with a
			// different value. Any other platform leaves all three false and skips every
			// platform-specific branch below.
			bool sqlServer = configuration.Database.Platform == DatabaseServerType.SqlServer;
			bool postgeSql = configuration.Database.Platform == DatabaseServerType.PostgreSql;
			bool oracle = configuration.Database.Platform == DatabaseServerType.Oracle;

			// Trims trailing backslashes in place, for example D:\Data\\ becomes D:\Data. The
			// trimmed path is what the create actions below receive, and it stays trimmed on the
			// shared configuration afterwards.
			configuration.Database.DatabaseFolder = configuration.Database.DatabaseFolder.TrimEnd('\\');

			// Created with an empty caption. The titled subgroups added to it carry the captions.
			SetupActionGroup actions = new SetupActionGroup("");

			// Logs the server and database facts before any action exists. The log records the
			// state seen at build time, not after the setup ran.
			ToolkitLogger.NLog.Info("");
			ToolkitLogger.NLog.Info("Сервер и база данных:");
			ToolkitLogger.NLog.Info(string.Format("Имя компьютера:                   '{0}'", databaseInfo.MachineName));
			ToolkitLogger.NLog.Info(string.Format("Имя сервера:                      '{0}'", databaseInfo.Server));
			ToolkitLogger.NLog.Info(string.Format("Локальный сервер:                 '{0}'", BoolHelper.AsReadable(databaseInfo.IsServerLocal)));
			ToolkitLogger.NLog.Info(string.Format("Платформа:                        '{0}'", databaseInfo.Platform));
			ToolkitLogger.NLog.Info(databaseInfo.ServerDetails);

			// On Oracle the logged database is the user name, matching the login rule used for
			// Oracle connections in CreateActions.
			string databaseName = oracle ? databaseInfo.User : databaseInfo.DatabaseName;
			ToolkitLogger.NLog.Info(string.Format("База данных:                      '{0}'", databaseName));
			ToolkitLogger.NLog.Info(string.Format("Версия базы DOCs:                 '{0}'", databaseInfo.DatabaseVersion));
			ToolkitLogger.NLog.Info(string.Format("Версия программы:                 '{0}'", databaseInfo.ProgramVersion));
			ToolkitLogger.NLog.Info(string.Format("\r\nБолее детальная информация:\r\n{0}", databaseInfo.DatabaseDetails));

			ToolkitLogger.NLog.Info("");

			// Backup needs three things: it was requested, the database already exists, and the
			// platform reports backup support. The group is built with true as its second
			// argument. File backup is added only for a drop on a server that is local to this
			// machine.
			if (configuration.Backup.BackupDatabase && databaseInfo.Exists && databaseInfo.IsBackupRestoreSupported)
			{
				SetupActionGroup backupGroup = new SetupActionGroup(Properties.Resources.BackupDatabase, true);
				backupGroup.Add(new BackupDatabaseAction(configuration.Backup, databaseInfo));
				if (configuration.Switches.DropDatabase && databaseInfo.IsServerLocal)
					backupGroup.Add(new BackupFilesAction(configuration.Backup));
				actions.Add(backupGroup);
			}

			// Statistics are gathered only on existing SQL Server or PostgreSQL databases, so
			// Oracle is skipped even with GatherStatistics set. The step is queued before the
			// create or drop action.
			if (databaseInfo.Exists && configuration.Backup.GatherStatistics && (sqlServer || postgeSql))
				actions.Add(new GatherStatisticsAction(configuration.Backup, databaseInfo));

			// Each platform has its own creation action, and Oracle creates a user instead of a
			// database. All three receive the trimmed folder and the DropDatabase flag.
			if (sqlServer)
				actions.Add(new CreateSqlDatabaseAction(databaseInfo, configuration.Database.DatabaseFolder, configuration.Switches.DropDatabase));
			if (postgeSql)
			{
				actions.Add(new CreatePostgreSqlDatabaseAction(databaseInfo, configuration.Database.DatabaseFolder, configuration.Switches.DropDatabase));
				// Pooling is switched on for the PostgreSQL gateway through a static property when
				// this action runs. It is queued right after the create-database action and has an
				// empty caption.
				actions.Add(new DelegateAction(() => PostgreSqlDatabaseGateway.EnablePooling = true, string.Empty));
			}
			if (oracle)
				actions.Add(new CreateOracleUserAction(databaseInfo, configuration.Database.DatabaseFolder, configuration.Switches.DropDatabase));

			// Client configuration, reference, working-page and server-event files are all
			// resolved relative to the folder that holds this configuration file.
			string configurationFile = configuration.Context.ConfigurationFilePath;
			string configurationFolder = Path.GetDirectoryName(configurationFile);

			// This is the central version switch. DropDatabase forces 0, which leads to full
			// creation even for an existing database. Example: an existing version 14050 with
			// DropDatabase gives 0 and GenerateCreateActions; without it 14050 is kept and
			// GenerateUpdateActions queues only steps gated above 14050.
			configuration.Context.DatabaseVersion = configuration.Switches.DropDatabase ? 0 : databaseInfo.DatabaseVersion;

			SetupActionGroup systemObjectActions;
			if (configuration.Context.DatabaseVersion == 0)
				systemObjectActions = GenerateCreateActions(configuration);
			else
				systemObjectActions = GenerateUpdateActions(configuration);

			// GenerateUpdateActions returns null when the database is already at the highest
			// version it handles. In that case no system-object group is added, but the import and
			// access steps below are still built.
			if (systemObjectActions != null)
				actions.Add(systemObjectActions);

			// New databases get XML optimization here. On the update path the same factory is
			// called inside AppendPostSystemObjectsUpdateActions instead.
			if (configuration.Context.DatabaseVersion == 0)
				MaintenanceActionsFactory.CreateXmlOptimizationActions(configuration, actions);

			// Loaded now, while the tree is built. Its lists decide which import actions are
			// queued below.
			ConfigurationFile clientConfigurations = ConfigurationFile.Load(configurationFile);

			// The two groups share the same import action objects. createClients is added before
			// the references and createClientAccesses after them, so each selected client
			// configuration action object appears at both points in the tree.
			SetupActionGroup createClients = new SetupActionGroup(configuration.Context.DatabaseVersion == 0 ? Properties.Resources.CreatingClientConfigurations : Properties.Resources.UpdatingClientConfigurations, true);
			SetupActionGroup createClientAccesses = new SetupActionGroup(configuration.Context.DatabaseVersion == 0 ? Properties.Resources.FinishCreateClientConfigurations : Properties.Resources.FinishUpdateClientConfigurations, true);
			// This selection rule is repeated for every list below. An entry's caption must match
			// an included setup configuration, and the item must be new to this install (not
			// Installed), marked _NextVersion_, or have a version above the database's program
			// version. Example: Installed, item 13.0.5 against program 13.0.2 qualifies; against
			// 13.0.5 it does not. The _NextVersion_ test comes first, so that marker is never
			// parsed by new Version.
			foreach (ClientConfigurationConfig item in clientConfigurations.ClientConfigurations)
			{
				foreach (Configuration config in item)
				{
					// FirstOrDefault takes the first setup configuration with the same caption.
					// Later duplicates are ignored, and no match means the entry is skipped.
					Configuration setupConfiguration = configuration.Configurations.FirstOrDefault(c => c.Caption == config.Caption);
					if (setupConfiguration != null && setupConfiguration.Included &&
						(!setupConfiguration.Installed || item.Version == "_NextVersion_" || new Version(item.Version) > databaseInfo.ProgramVersion))
					{
						// The entry's file name is combined with the configuration folder.
						// Path.Combine returns the entry's name unchanged if it is a rooted path.
						ImportClientConfigurationsAction createClientAction = new ImportClientConfigurationsAction(Path.Combine(configurationFolder, item.FileName));
						createClients.Add(createClientAction);
						createClientAccesses.Add(createClientAction);
					}
				}
			}

			// Empty groups are not added, so the tree has no captions for stages with nothing to
			// do. This check is repeated for each list.
			if (!createClients.IsEmpty)
				actions.Add(createClients);

			// Holds the second-phase import actions for references that contain loops. They are
			// appended only after every reference has had its first phase, at the end of the
			// references group.
			List<ImportReferencesAction> createReferenceLoopFirstStagesActions = new List<ImportReferencesAction>();
			SetupActionGroup createReferences = new SetupActionGroup(Properties.Resources.ImportingReferences);

			// Both containers are passed to every ImportReferencesAction, so all imports fill the
			// same folder list and external-data store. UpdateExternalDataAction later consumes
			// the same externalData instance.
			List<ReferenceFolder> referenceFolders = new List<ReferenceFolder>();
			ExternalDataContainer externalData = new ExternalDataContainer();

			// Example: versions 0 (new or dropped), 100 and 124 set it; 119, 123 and 125 do not.
			// When set, one SetDefaultParameterGroupAccessAction for Users is added after the
			// first reference entry whose caption matches.
			bool needToSetDefaultFilter = configuration.Context.DatabaseVersion < 119 || configuration.Context.DatabaseVersion == 124;
			// Custom setups skip the default storages entirely. Otherwise the defaults are created
			// after the server events, unless the FileServers import below already queued the
			// storage update.
			bool createDefaultFileReferenceStorages = !configuration.Switches.IsCustomSetup;

			// For a drop the lookup is skipped and the list stays null. Otherwise the helper is
			// called now with databaseInfo, and its result is fixed into the action.
			List<UndoCheckOutInfo> undoCheckOutReferences = configuration.Switches.DropDatabase ? null :
				new UndoCheckOutReferencesHelper().GetUndoCheckOutReferences(databaseInfo);

			// When there is anything to undo, the action goes first in the references group, ahead
			// of every import.
			if (undoCheckOutReferences != null && undoCheckOutReferences.Count > 0)
				createReferences.Add(new UndoCheckOutAction(undoCheckOutReferences));

			foreach (ReferenceConfig item in clientConfigurations.References)
			{
				foreach (Configuration config in item)
				{
					Configuration setupConfiguration = configuration.Configurations.FirstOrDefault(c => c.Caption == config.Caption);
					// Any matching caption ends the scan of this entry's configurations through
					// the breaks below, whether it is included or not. Each reference entry is
					// therefore handled at most once.
					if (setupConfiguration != null)
					{
						if (setupConfiguration.Included &&
							(!setupConfiguration.Installed || item.Version == "_NextVersion_" || new Version(item.Version) > databaseInfo.ProgramVersion))
						{
							// Nomenclature gets a hidden setup query for existing databases below
							// version 137. It also gets a table creation with an existence check,
							// which runs for new databases too. Both come before the import.
							if (item.Special == SpecialReference.Nomenclature)
							{
								if (configuration.Context.DatabaseVersion > 0 && configuration.Context.DatabaseVersion < 137)
									createReferences.Add(new HiddenQueryAction("Setup.Nomenclature"));

								createReferences.Add(new CreateSystemTableAction("NomenclatureRules") { CheckTableExistance = true });
							}

							// Starts from Default and gathers AppendOverride flags from qualifying
							// force-update entries with a bitwise OR, so several entries combine.
							// A new database keeps Default and queues no forced deletes.
							AppendModeOverride appendMode = AppendModeOverride.Default;
							if (configuration.Context.DatabaseVersion > 0)
							{
								foreach (ForceDeleteInfo deleteInfo in item.ForceDelete)
								{
									// Uses the same version rule as the selection: _NextVersion_,
									// or a version above the program version. Each qualifying
									// forced delete is queued before the import of this reference.
									if (deleteInfo.Version == "_NextVersion_" || new Version(deleteInfo.Version) > databaseInfo.ProgramVersion)
										createReferences.Add(new DeleteSystemObjectAction(deleteInfo));
								}

								foreach (ForceUpdateInfo updateInfo in item.ForceUpdate)
								{
									if (updateInfo.Version == "_NextVersion_" || new Version(updateInfo.Version) > databaseInfo.ProgramVersion)
										appendMode |= updateInfo.AppendOverride;
								}
							}

							string fileName = Path.Combine(configurationFolder, item.FileName);
							// References with loops are imported in two passes. This first action
							// uses FirstPhase when the entry has loops and None otherwise, with
							// the shared folder list, external data, version and
							// nomenclature-error switch.
							ImportReferencesAction createAction =
								new ImportReferencesAction(fileName, item.Special, item.HasLoops ? SetupLoopMode.FirstPhase : SetupLoopMode.None,
								appendMode, referenceFolders, externalData, configuration.Context.DatabaseVersion, configuration.Context.IgnoreNomenclatureErrors);
							createReferences.Add(createAction);

							// On a new database the storage update follows the FileServers import
							// directly. The later default-storage step is then switched off, so
							// the update is not queued twice.
							if (item.Special == SpecialReference.FileServers && configuration.Context.DatabaseVersion == 0)
							{
								createReferences.Add(new UpdateFileReferenceStoragesAction(configuration.FileReferenceStorages));
								createDefaultFileReferenceStorages = false;
							}

							// Navigation panel access is set right after its import, and only on a
							// new database.
							if (item.Special == SpecialReference.NavigationPanel && configuration.Context.DatabaseVersion == 0)
							{
								createReferences.Add(new SetNavigationPanelObjectsAccessAction());
							}

							// Follows the same pattern as nomenclature: a hidden query for
							// existing versions from 1 to 136, then a table creation with an
							// existence check.
							if (item.Special == SpecialReference.ProductsStructuresExclusions)
							{
								if (configuration.Context.DatabaseVersion > 0 && configuration.Context.DatabaseVersion < 137)
									createReferences.Add(new HiddenQueryAction("Setup.ProductsStructuresExclusions"));

								createReferences.Add(new CreateSystemTableAction("ProductsStructuresExclusions") { CheckTableExistance = true });
							}

							// Workflow conversion follows the import for existing databases below
							// version 139, for example 138 but not 0 or 139.
							if (item.Special == SpecialReference.Workflow && configuration.Context.DatabaseVersion > 0 && configuration.Context.DatabaseVersion < 139)
							{
								createReferences.Add(new ConvertWorkflowAction());
							}

							// The second-phase action keeps a reference to the first-phase one
							// through UpdateLoopFirstStageAction. It goes into the deferred list
							// instead of the group.
							if (item.HasLoops)
							{
								ImportReferencesAction createReferenceLoopFirstStageAction =
									new ImportReferencesAction(fileName, item.Special, SetupLoopMode.SecondPhase, appendMode, referenceFolders, externalData, configuration.Context.DatabaseVersion, configuration.Context.IgnoreNomenclatureErrors);
								createReferenceLoopFirstStageAction.UpdateLoopFirstStageAction = createAction;
								createReferenceLoopFirstStagesActions.Add(createReferenceLoopFirstStageAction);
							}
						}

						// Without a pending default filter the entry is done. Otherwise the Users
						// access action is queued once, right after this entry, and the flag is
						// cleared so no later entry repeats it. This happens even when the matched
						// configuration was not imported.
						if (!needToSetDefaultFilter)
							break;

						createReferences.Add(new SetDefaultParameterGroupAccessAction(SystemParameterGroups.Users));
						needToSetDefaultFilter = false;
						break;
					}
				}
			}

			// Second phases are added in the order their references were met, after every first
			// phase.
			createReferenceLoopFirstStagesActions.ForEach(action => createReferences.Add(action));

			if (!createReferences.IsEmpty)
			{
				// Both final steps are added only when the group already holds work. The Where and
				// Select query is lazy, so the Included flags are read when the action enumerates
				// it, not here.
				createReferences.Add(new UpdateExternalDataAction(externalData));
				createReferences.Add(new SaveConfigurationsAction(configuration.Configurations.Where(c => c.Included).Select(c => c.Caption)));

				actions.Add(createReferences);
			}

			// The second pass over the client configuration actions comes after the references and
			// their external data are in place in the tree.
			if (!createClientAccesses.IsEmpty)
				actions.Add(createClientAccesses);

			// Working pages follow the same caption and version rule, and each selected entry
			// becomes one ImportWorkingPageAction.
			SetupActionGroup createWorkingPages = new SetupActionGroup(configuration.Context.DatabaseVersion == 0 ? Properties.Resources.CreatingWorkingPages : Properties.Resources.UpdatingWorkingPages, true);
			foreach (WorkingPageConfig item in clientConfigurations.WorkingPages)
			{
				foreach (Configuration config in item)
				{
					Configuration setupConfiguration = configuration.Configurations.FirstOrDefault(c => c.Caption == config.Caption);
					if (setupConfiguration != null && setupConfiguration.Included &&
						(!setupConfiguration.Installed || item.Version == "_NextVersion_" || new Version(item.Version) > databaseInfo.ProgramVersion))
					{
						string fileName = Path.Combine(configurationFolder, item.FileName);
						createWorkingPages.Add(new ImportWorkingPageAction(fileName));
					}
				}
			}

			if (!createWorkingPages.IsEmpty)
				actions.Add(createWorkingPages);

			// Server events use the same rule and are queued after the working pages.
			SetupActionGroup createServerEvents = new SetupActionGroup(configuration.Context.DatabaseVersion == 0 ? Properties.Resources.CreatingServerEvents : Properties.Resources.UpdatingServerEvents, true);
			foreach (ServerEventConfig item in clientConfigurations.ServerEvents)
			{
				foreach (Configuration config in item)
				{
					Configuration setupConfiguration = configuration.Configurations.FirstOrDefault(c => c.Caption == config.Caption);
					if (setupConfiguration != null && setupConfiguration.Included &&
						(!setupConfiguration.Installed || item.Version == "_NextVersion_" || new Version(item.Version) > databaseInfo.ProgramVersion))
					{
						string fileName = Path.Combine(configurationFolder, item.FileName);
						createServerEvents.Add(new ImportServerEventAction(fileName));
					}
				}
			}

			if (!createServerEvents.IsEmpty)
				actions.Add(createServerEvents);

			// Reached only in a non-custom setup where the new-database FileServers branch above
			// did not already queue the storage update.
			if (createDefaultFileReferenceStorages)
				actions.Add(new UpdateFileReferenceStoragesAction(configuration.FileReferenceStorages));

			// Oracle logic and the program version update come after every import. The false
			// argument is passed through to the version helper unchanged.
			SystemLogicActionsFactory.CreateOracleLogicActions(configuration, actions);
			SystemLogicActionsFactory.CreateUpdateProgramVersionActions(configuration, actions, false);

			// A new database gets default system access. An existing one gets the version-gated
			// conversions of AppendPostReferencesUpdateActions, queued after the reference
			// imports.
			if (configuration.Context.DatabaseVersion == 0)
				actions.Add(new SetDefaultSystemAccessAction());
			else
				AppendPostReferencesUpdateActions(configuration, actions);

			// Cleanup of missed class groups is queued on every run, new or updated.
			actions.Add(new CleanupMissedClassGroupsAction());

			// Example: a new database has version 0, which is below 152, so on SQL Server the job
			// deletion is queued too. From 152 on it is not. It uses the server, user and password
			// from databaseInfo.
			if (configuration.Context.DatabaseVersion < 152 && sqlServer)
				actions.Add(new DeleteSqlServerJobAction(databaseInfo.Server, databaseInfo.User, databaseInfo.Password));

			// The PostgreSQL helper is called for every platform. For SQL Server and PostgreSQL,
			// access-rights functions and procedures are deleted and then created again, each
			// delete ahead of its create.
			AccessRightsActionsFactory.AddPostgreARFunctionActions(configuration, actions);
			if (sqlServer || postgeSql)
			{
				AccessRightsActionsFactory.DeleteARFunctionActions(configuration, actions);
				AccessRightsActionsFactory.CreateARFunctionActions(configuration, actions);
				AccessRightsActionsFactory.DeleteARCProcedureActions(configuration, actions);
				AccessRightsActionsFactory.CreateARCProcedureActions(configuration, actions);
			}
			// Maintenance steps that run every time come just before the final access refresh.
			MaintenanceActionsFactory.AddMaintenanceEveryTimeActions(configuration, actions);
			// The RefreshAccesses switch chooses a full access-rights cache refresh. Otherwise
			// only the stage accesses are refreshed.
			if (configuration.Switches.RefreshAccesses)
				actions.Add(new RefreshAccessRightsCache());
			else
				actions.Add(new RefreshStagesAccesses(Properties.Resources.RefreshingStagesAccesses));

			return actions;
		}

		/// <summary>
		/// Builds the group that creates every system object for version 0. It adds tables and
		/// stored logic through SystemLogicActionsFactory, imports access groups and
		/// compatibility-mode windows from the configuration folder, adds special access-rights
		/// functions, and then adds platform maintenance scripts. Script 13 goes to SQL Server and
		/// PostgreSQL; 14 and the pairs 17–18 and 19–20 go to SQL Server only. The group is built
		/// with true as its second argument.
		/// </summary>
		private static SetupActionGroup GenerateCreateActions(SetupConfiguration configuration)
		{
			DatabaseServerType databaseServerType = configuration.Database.Platform;
			DatabaseEngine databaseEngine = databaseServerType.GetDatabaseEngine();

			string configurationFolder = Path.GetDirectoryName(configuration.Context.ConfigurationFilePath);

			SetupActionGroup actions = new SetupActionGroup(Properties.Resources.CreatingSystemObjects, true);

			SystemLogicActionsFactory.CreateSystemTableActions(configuration, actions);
			SystemLogicActionsFactory.CreateStoredLogicActions(configuration, actions);

			actions.Add(new ImportAccessGroupsAction(configurationFolder));
			actions.Add(new ImportWindowsInCompatibilityModeAction(configurationFolder));
			AccessRightsActionsFactory.CreateSpecialARFunctionActions(configuration, actions);

			if (databaseServerType == DatabaseServerType.SqlServer || databaseServerType == DatabaseServerType.PostgreSql)
				actions.Add(new MaintenanceScriptsAction("Maintenance.Optimization", 13));

			if (databaseServerType == DatabaseServerType.SqlServer)
				actions.Add(new MaintenanceScriptsAction("Maintenance.Optimization", 14));

			if (databaseServerType == DatabaseServerType.SqlServer)
				actions.Add(new MaintenanceScriptsAction("Maintenance.Optimization", 17, 18));

			if (databaseServerType == DatabaseServerType.SqlServer)
				actions.Add(new MaintenanceScriptsAction("Maintenance.Optimization", 19, 20));

			return actions;
		}

		/// <summary>
		/// Shortcut overload for creation. It uses the CreatingSystemObjects caption, false for
		/// visibility and version 0, so no version filtering happens and every eligible member gets
		/// a create action.
		/// </summary>
		internal static SetupActionGroup CreateDatabaseObjectActionGroup<TActionEnum>(int count, string resource, DatabaseEngine engine)
		{
			return CreateDatabaseObjectActionGroup<TActionEnum>(Properties.Resources.CreatingSystemObjects, false, count, resource, engine, 0);
		}

		/// <summary>
		/// Walks the enum members 0 to count−1 and builds one action per eligible member. With
		/// databaseVersion 0 they are create actions using the resource; otherwise they are update
		/// actions, filtered by the version number at the end of each member name. count must not
		/// exceed the number of defined values, or the casts below produce undefined members.
		/// </summary>
		internal static SetupActionGroup CreateDatabaseObjectActionGroup<TActionEnum>(String name, Boolean visible, int count, string resource, DatabaseEngine engine, int databaseVersion)
		{
			SetupActionGroup actions = new SetupActionGroup(name, visible);
			for (int i = 0; i < count; i++)
			{
				// Unboxing a boxed int as TActionEnum works when TActionEnum is an enum whose
				// underlying type is int. Any other type argument throws InvalidCastException
				// here.
				TActionEnum action = (TActionEnum)((object)i);
				// Members that AutoCreationHelper does not mark as auto-created, or that it
				// reports unsupported for this engine, are skipped in both modes.
				if (AutoCreationHelper.CanAutoCreate(action) && AutoCreationHelper.Supports(action, engine))
				{
					if (databaseVersion != 0)
					{
						// Takes the text after the last underscore of the member name as its
						// version. For a member named X_14050 and databaseVersion 14040, the value
						// 14050 is newer, so it is queued. With databaseVersion 14050 it is
						// skipped. A name without a numeric suffix makes Int32.Parse throw
						// FormatException.
						int version = Int32.Parse(action.ToString().Split('_').Last());

						if (version <= databaseVersion)
							continue;

						// Members numbered above 15045, the highest version the update path
						// accepts, stop the whole build with an error naming the member.
						if (version > 15045)
							throw new InvalidOperationException(String.Format(Properties.Resources.UpdatingGreaterVersionError, action, 15045));
					}

					// Update actions do not take the resource argument; only create actions use
					// it.
					actions.Add(
						databaseVersion == 0 ? new CreateDatabaseObjectAction<TActionEnum>(action, resource, engine) :
						new UpdateDatabaseObjectAction<TActionEnum>(action, engine));
				}
			}

			return actions;
		}

		/// <summary>
		/// Builds the update group for an existing database. It throws when the stored version is
		/// above 15045, returns null when it equals 15045, and otherwise chains the update scripts,
		/// system-object changes, post-schema data fixes and the database version stamp.
		/// </summary>
		private static SetupActionGroup GenerateUpdateActions(SetupConfiguration configuration)
		{
			// A database newer than this code's ceiling stops the build before any update action
			// exists.
			if (configuration.Context.DatabaseVersion > 15045)
				throw new InvalidOperationException(Properties.Resources.NewerVersionInstalled);

			// The caller checks for null and adds nothing in this case.
			if (configuration.Context.DatabaseVersion == 15045)
				return null;

			DatabaseEngine databaseEngine = configuration.Database.Platform.GetDatabaseEngine();

			// The update-script group is the container, and the following helpers append to it, so
			// their steps come after the scripts.
			SetupActionGroup updateActions = SystemLogicActionsFactory.CreateUpdateScriptActions(configuration);
			AppendUpdateSystemObjectsActions(configuration, updateActions);
			AppendPostSystemObjectsUpdateActions(configuration, updateActions);
			// The database version stamp is appended last, after every schema and data step queued
			// above.
			SystemLogicActionsFactory.CreateUpdateDatabaseVersionActions(configuration, updateActions, false);

			return updateActions;
		}

		/// <summary>
		/// True below version12, or from 13000 up to but not including version13. Example with (v,
		/// 158, 13006): 157 and 13005 give true; 158, 12999 and 13006 give false. The values
		/// between version12 and 13000 therefore fall outside both ranges.
		/// </summary>
		private static bool CheckDbVersion13(int databaseVersion, int version12, int version13)
		{
			return databaseVersion < version12 || (databaseVersion >= 13000 && databaseVersion < version13);
		}

		/// <summary>
		/// Appends schema changes for an existing database as a chain of independent threshold
		/// tests on Context.DatabaseVersion, mostly in ascending order of threshold. An old
		/// database therefore receives every later applicable block in sequence. Several functions
		/// and the xAccessRights key are dropped and recreated by more than one block, and each
		/// applicable block queues its own drop and create.
		/// </summary>
		private static void AppendUpdateSystemObjectsActions(SetupConfiguration configuration, SetupActionGroup updateActions)
		{
			DatabaseEngine databaseEngine = configuration.Database.Platform.GetDatabaseEngine();

			bool sqlServer = configuration.Database.Platform == DatabaseServerType.SqlServer;
			bool postgeSql = configuration.Database.Platform == DatabaseServerType.PostgreSql;
			bool oracle = configuration.Database.Platform == DatabaseServerType.Oracle;

			// These six steps are queued on every update regardless of version. The block for
			// versions under 14082 queues the same fields and indexes again; this one passes true
			// as the third field argument, and that one omits it.
			updateActions.Add(new AddSystemTableFieldAction(SystemTable.ClientViews, ClientViews.VisitCount.EnumToString(), true));
			updateActions.Add(new AddSystemTableFieldAction(SystemTable.ClientViews, ClientViews.LastVisitDate.EnumToString(), true));
			updateActions.Add(new AddIndexAction(SystemTable.ClientViews, "IX_ClientViews_UserVisits"));
			updateActions.Add(new AddIndexAction(SystemTable.ClientViews, "IX_ClientViews_ViewVisits"));
			updateActions.Add(new AddIndexAction(SystemTable.ClientViews, "IX_ClientViews_UserLastVisit"));
			updateActions.Add(new AddIndexAction(SystemTable.ClientViews, "IX_ClientViews_ViewLastVisit"));

			// Each field addition below is gated by its own threshold. For example, a database at
			// 139 skips this one but still gets the next block.
			if (configuration.Context.DatabaseVersion < 138)
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.Settings, Settings.GuidsOfReferences.EnumToString(), false));

			if (configuration.Context.DatabaseVersion < 140)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.ParameterGroups, ParameterGroups.IsModificationsNoticesGroup.EnumToString(), false));
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.Classes, Classes.FilterObjectsDirectlyFromSelectionCommands.EnumToString(), false));
			}

			if (configuration.Context.DatabaseVersion < 146)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.ParameterGroups, ParameterGroups.UniqueAttributes.EnumToString(), false));
			}

			// Example: this is true for 154 or 13001, and false for 155 through 12999 and from
			// 13002 up.
			if (CheckDbVersion13(configuration.Context.DatabaseVersion, 155, 13002))
			{
				updateActions.Add(new CreateDatabaseObjectAction<StoredProcedures>(StoredProcedures.proc_ConvertInheritNomenclatureClasses, @"Programmability.StoredProcedures", databaseEngine));
			}

			if (CheckDbVersion13(configuration.Context.DatabaseVersion, 159, 13007))
			{
				updateActions.Add(new DeleteSystemTableFieldAction(SystemTable.ParameterGroups, "SupportsHierarchyDuplication"));
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.ParameterGroups, ParameterGroups.MaxReferenceHierarchyLevel.EnumToString()));
			}

			if (CheckDbVersion13(configuration.Context.DatabaseVersion, 161, 13010))
			{
				updateActions.Add(new DeleteIndexAction(SystemTable.SignatureTypes.EnumToString(), "UK_SignatureTypes", true));
			}

			// Only one of the two branches can run. Example: 162 takes the first branch; 163 and
			// 13016 take the else branch (below 164, or in 13000–13016); 13017 takes neither.
			if (CheckDbVersion13(configuration.Context.DatabaseVersion, 163, 13016))
			{
				if (oracle)
				{
					// On Oracle the access types are set up by visible queries with a null
					// caption, ahead of the table and functions below.
					updateActions.Add(new QueryAction("Setup.Types.T_ACCESSOBJECT", null));
					updateActions.Add(new QueryAction("Setup.Types.T_ACCESSOBJECTS", null));
					updateActions.Add(new QueryAction("Setup.Types.T_ACCESSSTAGE", null));
					updateActions.Add(new QueryAction("Setup.Types.T_ACCESSSTAGES", null));
				}

				// xAccessRights is created with an existence check, and its ParentRightsGuid field
				// is added with true as the third argument. The table functions follow only on SQL
				// Server and PostgreSQL.
				updateActions.Add(new CreateSystemTableAction(SystemTable.xAccessRights) { CheckTableExistance = true });
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.xAccessRights, xAccessRights.ParentRightsGuid.EnumToString(), true));
				if (sqlServer || postgeSql)
				{
					updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetAccessObjects, @"Programmability.Functions.Table", databaseEngine));
					updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetAccessStages, @"Programmability.Functions.Table", databaseEngine));
				}
			}
			else if (CheckDbVersion13(configuration.Context.DatabaseVersion, 164, 13017))
			{
				if (sqlServer || postgeSql)
				{
					// PostgreSQL identifies a function by its name plus its argument types, so the
					// drop query gets the argument type list there. The other platforms get an
					// empty list. The same pattern recurs in every drop below.
					updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.f_GetAccessStages.EnumToString(), postgeSql ? "integer,integer" : ""));
					updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetAccessStages, @"Programmability.Functions.Table", databaseEngine));
				}
			}

			// Exactly version 13000 deletes ServerTasks. The block for versions under 13019 below
			// then recreates it with an existence check in the same run.
			if (configuration.Context.DatabaseVersion == 13000)
			{
				updateActions.Add(new DeleteTablesAction(SystemTable.ServerTasks));
			}

			// Below 13004 ClientConfigurations is created fresh. This is why the GroupGuid and
			// UserGuid fields further down are added only for 13004 and above.
			if (configuration.Context.DatabaseVersion < 13004)
			{
				updateActions.Add(new CreateSystemTableAction(SystemTable.ClientConfigurations));
			}

			// The mail tables are handled in their own helper, placed at this point in the
			// sequence.
			AppendUpdateMailTables(configuration.Context.DatabaseVersion, configuration.Database.Platform, updateActions);

			if (configuration.Context.DatabaseVersion < 13018)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.DialogPages, DialogPages.Priority.EnumToString()));
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.WorkingPages, WorkingPages.Priority.EnumToString()));
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.WorkingPages, WorkingPages.IsDefault.EnumToString()));
				updateActions.Add(new CreateSystemTableAction(SystemTable.DialogPageConfigurations));
				updateActions.Add(new CreateSystemTableAction(SystemTable.WorkingPageConfigurations));
			}

			if (configuration.Context.DatabaseVersion < 13019)
			{
				// Example: 13000 gets the delete above followed by this creation. A database at
				// 13010 only gets this creation, guarded by CheckTableExistance.
				updateActions.Add(new CreateSystemTableAction(SystemTable.ServerTasks) {CheckTableExistance = true});
			}

			if (configuration.Context.DatabaseVersion < 13020)
			{
				updateActions.Add(new CreateSystemTableAction(SystemTable.SettingsConfigurations));
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.Settings, Settings.SectionName.EnumToString()));
			}

			if (configuration.Context.DatabaseVersion < 13021)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.Settings, Settings.Section.EnumToString()));
			}

			if (configuration.Context.DatabaseVersion < 13022)
			{
				updateActions.Add(new CreateSystemTableAction(SystemTable.ClientConfigurationGroups));
				updateActions.Add(new CreateSystemTableAction(SystemTable.SettingsDefaultViews));
				updateActions.Add(new AddSettingsDefaultViewsAction());
				updateActions.Add(new DeleteSystemTableFieldAction(SystemTable.Settings, "IsDefault"));
			}

			if (configuration.Context.DatabaseVersion < 13024)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.Classes, Classes.IsReference.EnumToString(), false));
				updateActions.Add(new CreateSystemTableAction(SystemTable.ClassMasters));
			}

			if (configuration.Context.DatabaseVersion < 13026)
			{
				updateActions.Add(new CreateSystemTableAction(SystemTable.AccessFilters));
			}

			if (configuration.Context.DatabaseVersion < 13030)
			{
				updateActions.Add(new UpdateFunctionAction<ScalarFunctions>(ScalarFunctions.f_GetTaskUsers, @"Programmability.Functions.Scalar", databaseEngine));
			}

			if (configuration.Context.DatabaseVersion < 13033)
			{
				updateActions.Add(new CreateSystemTableAction(SystemTable.ClientConfigurationUsers));

				// Example: at 13003 the table was created earlier in this run by the block for
				// versions under 13004, so these two fields are not added; at 13020 they are.
				if (configuration.Context.DatabaseVersion >= 13004)
				{
					updateActions.Add(new AddSystemTableFieldAction(SystemTable.ClientConfigurations, ClientConfigurations.GroupGuid.EnumToString()));
					updateActions.Add(new AddSystemTableFieldAction(SystemTable.ClientConfigurations, ClientConfigurations.UserGuid.EnumToString()));
				}

				updateActions.Add(new AddSystemTableFieldAction(SystemTable.Classes, Classes.ChangeObjectState.EnumToString()));
			}

			if (configuration.Context.DatabaseVersion < 13035)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.WorkingPages, WorkingPages.Location.EnumToString()));
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.WorkingPages, WorkingPages.Anchor.EnumToString()));
			}

			if (configuration.Context.DatabaseVersion < 13037)
			{
				updateActions.Add(new DeleteTempSignatureTypesAction()); // Удаляем временные типы подписи
			}

			if (configuration.Context.DatabaseVersion < 13038)
			{
				// Copies settings in the Nomenclature parameter group from the first key to the
				// second key, as given.
				updateActions.Add(new CopySettingsAction(SystemParameterGroups.Nomenclature, @"SelroLia.DOCs.UI.Objects.References.Nomenclature.NomenclatureExplorerVisualRepresentation",
					@"SelroLia.DOCs.UI.Objects.References.Nomenclature.NomenclatureExplorerVisualRepresentation.WithRootObject"));
			}

			if (configuration.Context.DatabaseVersion < 13039)
			{
				updateActions.Add(new CreateSystemTableAction(SystemTable.DialogLinks));
			}

			if (configuration.Context.DatabaseVersion < 13042)
			{
				// Both tables are deleted in one action and then created again, Applications
				// first.
				updateActions.Add(new DeleteTablesAction(SystemTable.AppConfigurations, SystemTable.Applications));
				updateActions.Add(new CreateSystemTableAction(SystemTable.Applications));
				updateActions.Add(new CreateSystemTableAction(SystemTable.AppConfigurations));
			}

			if (configuration.Context.DatabaseVersion < 13043)
			{
				updateActions.Add(new DeleteSystemTableFieldAction(SystemTable.Applications, "Autostart"));
			}

			if (configuration.Context.DatabaseVersion < 13044)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.ParameterGroups, ParameterGroups.SupportsSimpleReferenceHierarchy.EnumToString()));
			}

			if (configuration.Context.DatabaseVersion < 13046)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.WorkingPages, WorkingPages.Place.EnumToString()));
				updateActions.Add(new CreateSystemTableAction(SystemTable.WorkingPageAccessUsers));
			}

			if (configuration.Context.DatabaseVersion < 13047)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.DialogPages, DialogPages.IsToolWindow.EnumToString()));
			}

			if (configuration.Context.DatabaseVersion < 13048)
			{
				updateActions.Add(new DeleteIndexAction(SystemTable.Dialogs.EnumToString(), "UK_Dialogs", true));
			}

			if (configuration.Context.DatabaseVersion < 13054)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.Dialogs, Dialogs.Guid.EnumToString(), true));
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.SchemeStagesGraph, SchemeStagesGraph.ObjectGuid.EnumToString(), true));

				if (sqlServer || postgeSql)
				{
					updateActions.Add(new CreateSystemTableAction(SystemTable.xAccessRights) { CheckTableExistance = true });
					updateActions.Add(new AddSystemTableFieldAction(SystemTable.xAccessRights, xAccessRights.ParentRightsGuid.EnumToString(), true));

					updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.f_GetAccessObjects.EnumToString(), postgeSql ? "integer,integer,integer,integer" : ""));
					updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.f_GetAccessStages.EnumToString(), postgeSql ? "integer,integer" : ""));

					updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetAccessObjects, @"Programmability.Functions.Table", databaseEngine));
					updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetAccessStages, @"Programmability.Functions.Table", databaseEngine));
				}
			}

			// Only one branch runs. Below 14000 the three reminder tables are deleted and
			// recreated; from 14000 to 14041 only the SessionGuid field is added, with true as the
			// third argument.
			if (configuration.Context.DatabaseVersion < 14000)
			{
				updateActions.Add(new DeleteTablesAction(SystemTable.Reminders, SystemTable.RemindersObjects, SystemTable.RemindersMailItems));
				updateActions.Add(new CreateSystemTableAction(SystemTable.Reminders));
				updateActions.Add(new CreateSystemTableAction(SystemTable.RemindersObjects));
				updateActions.Add(new CreateSystemTableAction(SystemTable.RemindersMailItems));
			}
			else if (configuration.Context.DatabaseVersion < 14042)
			{
				AddSystemTableFieldAction addSessionGuidAction = new AddSystemTableFieldAction(SystemTable.RemindersMailItems, RemindersMailItems.SessionGuid.EnumToString(), true);
				updateActions.Add(addSessionGuidAction);
			}

			if (configuration.Context.DatabaseVersion < 14001)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.CatalogFolders, CatalogFolders.ParentFolderGuid.EnumToString(), false));
			}

			if (configuration.Context.DatabaseVersion < 14002)
			{
				updateActions.Add(new CreateSystemTableAction(SystemTable.SelectionObjectsRanking));
			}

			if (configuration.Context.DatabaseVersion < 14017)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.EventHandlers, EventHandlers.IsVisibleButton.EnumToString(), true));
			}

			if (configuration.Context.DatabaseVersion < 14018)
			{
				updateActions.Add(new CreateSystemTableAction(SystemTable.ServerEventHandlers));
				updateActions.Add(new CreateSystemTableAction(SystemTable.ServerEventHandlerConditions));
				updateActions.Add(new CreateSystemTableAction(SystemTable.RaisedServerEvents));
			}

			if (configuration.Context.DatabaseVersion < 14020)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.ServerEventHandlers, ServerEventHandlers.IsEnabled.EnumToString(), true));
			}

			if (configuration.Context.DatabaseVersion < 14021)
			{
				updateActions.Add(new DeleteSystemTableFieldAction(SystemTable.Applications, "Autostart"));
			}

			// Only one branch runs. Below 14022 the function is updated. From 14022 to 14040 it is
			// also updated, and on SQL Server a scalar function is deleted first.
			if (configuration.Context.DatabaseVersion < 14022)
			{
				updateActions.Add(new UpdateFunctionAction<TableFunctions>(TableFunctions.f_GetAttachmentUsers, @"Programmability.Functions.Table", databaseEngine));
			}
			else if (configuration.Context.DatabaseVersion < 14041)
			{
				if (sqlServer)
					updateActions.Add(new DeleteFunctionAction("f_IsUserAttachment", @"Programmability.Functions.Scalar"));
				updateActions.Add(new UpdateFunctionAction<TableFunctions>(TableFunctions.f_GetAttachmentUsers, @"Programmability.Functions.Table", databaseEngine));
			}

			if (configuration.Context.DatabaseVersion < 14023)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.ParameterGroups, ParameterGroups.ServerEvent.EnumToString()));
			}

			if (configuration.Context.DatabaseVersion < 14025)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.ClientConfigurations, ClientConfigurations.ConfigurationGuid.EnumToString(), true));
			}

			if (configuration.Context.DatabaseVersion < 14027)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.ClientConfigurations, ClientConfigurations.WhereUsed.EnumToString(), true));
			}

			if (configuration.Context.DatabaseVersion < 14030)
			{
				// The delete action takes two table names as plain strings, followed by creation
				// of the licenses table.
				updateActions.Add(new DeleteTablesAction("ClientConfigurationLicences", "UserLicences"));
				updateActions.Add(new CreateSystemTableAction(SystemTable.ClientConfigurationLicenses));
			}

			if (configuration.Context.DatabaseVersion < 14031)
			{
				// The new field is added, then the conversion action, then the old CertificateID
				// column is deleted. The old column is therefore still present while the
				// conversion runs.
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.Parameters, Parameters.CertificateGuid.EnumToString()));
				updateActions.Add(new ConvertCertificateIDsAction());
				updateActions.Add(new DeleteSystemTableFieldAction(SystemTable.Parameters.EnumToString(), "CertificateID"));
			}

			if (configuration.Context.DatabaseVersion < 14032)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.Parameters, Parameters.ToolTip.EnumToString()));
			}

			if (configuration.Context.DatabaseVersion < 14036)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.ServerEventHandlers, ServerEventHandlers.Visibility.EnumToString(), true));
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.RaisedServerEvents, RaisedServerEvents.EventDate.EnumToString(), true));
			}

			if (configuration.Context.DatabaseVersion < 14039)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.WorkingPages, WorkingPages.PlaceOfUse.EnumToString(), true));
			}

			if (configuration.Context.DatabaseVersion < 14045)
			{
				if (sqlServer)
				{
					updateActions.Add(new UpdateFunctionAction<ScalarFunctions>(ScalarFunctions.f_GetMailItemCategories, @"Programmability.Functions.Scalar", databaseEngine));
				}
			}

			if (configuration.Context.DatabaseVersion < 14046)
			{
				updateActions.Add(new CreateSystemTableAction(SystemTable.CatalogUsers));
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.Catalogs, Catalogs.ArchiverGuid.EnumToString(), true));
			}

			if (configuration.Context.DatabaseVersion < 14047)
			{
				updateActions.Add(new CreateSystemTableAction(SystemTable.SignatureTypeAccessUsers));
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.SignatureTypes, SignatureTypes.UseType.EnumToString(), true));
			}

			if (configuration.Context.DatabaseVersion < 14048)
			{
				// Deletes one named foreign key on ProductsStructuresExclusions.
				updateActions.Add(new DeleteForeignKeyAction(SystemTable.ProductsStructuresExclusions, "FK_ProdStructuresExclusions"));
			}

			if (configuration.Context.DatabaseVersion < 14049)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.ParameterGroups, ParameterGroups.ShowReferenceInSignatureMatrix.EnumToString(), true));
				updateActions.Add(new CreateSystemTableAction(SystemTable.ParameterGroupsSignatureTypes));
				updateActions.Add(new DeleteTablesAction("SignatureTypeReferences"));
				updateActions.Add(new DeleteSystemTableFieldAction(SystemTable.SignatureTypes, "ReferencesUseType"));
			}

			if (configuration.Context.DatabaseVersion < 14050)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.ServerEventHandlers, ServerEventHandlers.RaisingEventOnServer.EnumToString(), true));
			}

			// Only SQL Server and PostgreSQL enter. Inside, the table type, the key rebuild and
			// the trigger replacement are SQL Server only, while the indexes and the function
			// drops and recreations apply to both.
			if (configuration.Context.DatabaseVersion < 14051 && (sqlServer || postgeSql))
			{
 				if (sqlServer)
 				{
					updateActions.Add(new CreateDatabaseObjectAction<TableTypes>(TableTypes.xRefsIntArrayTable, @"Programmability.Functions.Table", databaseEngine)
					{
						CheckItemExistance = true,
						ItemName = nameof(TableTypes.xRefsIntArrayTable),
						ItemType = RDBMSItemType.Type
					});
				}
				updateActions.Add(new CreateSystemTableAction(SystemTable.xAccessRights) { CheckTableExistance = true });
				if (sqlServer)
				{
					updateActions.Add(new AddSystemTableFieldAction(SystemTable.xAccessRights, xAccessRights.ParentRightsGuid.EnumToString(), true));
					// The key is dropped before RefAclGuid is added and altered only after the
					// field exists. The same drop, add, alter sequence recurs in several later
					// blocks.
					updateActions.Add(new DropSystemTablePrimaryKeyAction(SystemTable.xAccessRights));
					updateActions.Add(new AddSystemTableFieldAction(SystemTable.xAccessRights, xAccessRights.RefAclGuid.EnumToString(), true));
					updateActions.Add(new AlterSystemTablePrimaryKeyAction(SystemTable.xAccessRights));
					updateActions.Add(new DropAccessGroupsAfterDeleteTriggerAction());
					updateActions.Add(new CreateAccessGroupsAfterDeleteTriggerAction());
				}

				updateActions.Add(new AddIndexAction(SystemTable.AccessGroupCommands, "IX_AccGroupCommands_Optimize1"));
				updateActions.Add(new AddIndexAction(SystemTable.xAccessRights, "IX_xAccessRights_Optimize1"));
				updateActions.Add(new AddIndexAction(SystemTable.xAccessRights, "IX_xAccessRights_Optimize2"));
				updateActions.Add(new AddIndexAction(SystemTable.xAccessRights, "IX_xAccessRights_Optimize3"));
				updateActions.Add(new AddIndexAction(SystemTable.xAccessRights, "IX_xAccessRights_Optimize4"));
				updateActions.Add(new AddIndexAction(SystemTable.xAccessRights, "IX_xAccessRights_Optimize5"));
				// удаляем все функции с vararray
				updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.f_xGetAccessObjectGroupsAll.EnumToString(), postgeSql ? "integer,integer,integer[],integer" : ""));
				updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.f_GetAccessObjects.EnumToString(), postgeSql ? "integer,integer,integer,integer" : ""));
				updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.f_GetAccessStages.EnumToString(), postgeSql ? "integer,integer" : ""));
				// создаем их заново
				updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_isObjectHasOwnRights, @"Programmability.Functions.Table", databaseEngine)
				{
					CheckItemExistance = true,
					ItemName = nameof(TableFunctions.f_isObjectHasOwnRights),
					ItemType = RDBMSItemType.Function
				});
				updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_xGetAccessObjectGroupsAll, @"Programmability.Functions.Table", databaseEngine)
				{
					CheckItemExistance = true,
					ItemName = nameof(TableFunctions.f_xGetAccessObjectGroupsAll),
					ItemType = RDBMSItemType.Function
				});
				updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetAccessObjects, @"Programmability.Functions.Table", databaseEngine)
				{
					CheckItemExistance = true,
					ItemName = nameof(TableFunctions.f_GetAccessObjects),
					ItemType = RDBMSItemType.Function
				});
				updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetAccessStages, @"Programmability.Functions.Table", databaseEngine)
				{
					CheckItemExistance = true,
					ItemName = nameof(TableFunctions.f_GetAccessStages),
					ItemType = RDBMSItemType.Function
				});
				updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetAccessGroups, @"Programmability.Functions.Table", databaseEngine)
				{
					CheckItemExistance = true,
					ItemName = nameof(TableFunctions.f_GetAccessGroups),
					ItemType = RDBMSItemType.Function
				});
				if (sqlServer)
				{
					updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.SplitToInt.EnumToString()));
					updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.SplitToInt, @"Programmability.Functions.Table", databaseEngine)
					{
						CheckItemExistance = true,
						ItemName = nameof(TableFunctions.SplitToInt),
						ItemType = RDBMSItemType.Function
					});
					// The ACL conversion is the last SQL Server step, after SplitToInt and the
					// access functions are recreated.
					updateActions.Add(new ConvertOldACLToxAccessRightsAction());
				}
			}

			// This and several later blocks are SQL Server only. Each repeats the drop-and-create
			// of xGetAccessObjectGroupsAll for versions under its own threshold.
			if (configuration.Context.DatabaseVersion < 14052 && sqlServer)
			{
				updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.f_xGetAccessObjectGroupsAll.EnumToString(), postgeSql ? "integer,integer,integer[],integer" : ""));
				updateActions.Add(new DropSystemTablePrimaryKeyAction(SystemTable.xAccessRights));
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.xAccessRights, xAccessRights.RefAclGuid.EnumToString(), true));
				updateActions.Add(new AlterSystemTablePrimaryKeyAction(SystemTable.xAccessRights));
				updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_xGetAccessObjectGroupsAll, @"Programmability.Functions.Table", databaseEngine)
				{
					CheckItemExistance = true,
					ItemName = nameof(TableFunctions.f_xGetAccessObjectGroupsAll),
					ItemType = RDBMSItemType.Function
				});
			}

			if (configuration.Context.DatabaseVersion < 14056 && sqlServer)
			{
				updateActions.Add(new DropSystemTablePrimaryKeyAction(SystemTable.xAccessRights));
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.xAccessRights, xAccessRights.RefAclGuid.EnumToString(), true));
				updateActions.Add(new AlterSystemTablePrimaryKeyAction(SystemTable.xAccessRights));
				// удаляем все функции с vararray
				updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.SplitToInt.EnumToString()));
				updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.SplitToInt, @"Programmability.Functions.Table", databaseEngine)
				{
					CheckItemExistance = true,
					ItemName = nameof(TableFunctions.SplitToInt),
					ItemType = RDBMSItemType.Function
				});
				updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.f_xGetAccessObjectGroupsAll.EnumToString(), postgeSql ? "integer,integer,integer[],integer" : ""));
				updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_xGetAccessObjectGroupsAll, @"Programmability.Functions.Table", databaseEngine)
				{
					CheckItemExistance = true,
					ItemName = nameof(TableFunctions.f_xGetAccessObjectGroupsAll),
					ItemType = RDBMSItemType.Function
				});
			}

			if (configuration.Context.DatabaseVersion < 14059 && (sqlServer || postgeSql))
			{
				if (sqlServer)
				{
					updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.SplitToInt.EnumToString()));
					updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.SplitToInt, @"Programmability.Functions.Table", databaseEngine)
					{
						CheckItemExistance = true,
						ItemName = nameof(TableFunctions.SplitToInt),
						ItemType = RDBMSItemType.Function
					});
				}
				updateActions.Add(new AddIndexAction(SystemTable.xAccessRights, "IX_xAccessRights_Optimize7"));
				updateActions.Add(new AddIndexAction(SystemTable.xAccessRights, "IX_xAccessRights_Optimize8"));
				updateActions.Add(new AddIndexAction(SystemTable.ParameterGroups, "IX_Parameter_Groups_Optimize1"));
			}

			if (configuration.Context.DatabaseVersion < 14060 && sqlServer)
			{
				updateActions.Add(new CreateDatabaseObjectAction<TableTypes>(TableTypes.xRefsIntArrayTable, @"Programmability.Functions.Table", databaseEngine)
				{
					CheckItemExistance = true,
					ItemName = nameof(TableTypes.xRefsIntArrayTable),
					ItemType = RDBMSItemType.Type
				});
				updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.f_ObjectMainAccessGroups.EnumToString(), postgeSql ? "integer,integer,integer[],integer" : ""));
				updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_ObjectMainAccessGroups, @"Programmability.Functions.Table", databaseEngine)
				{
					CheckItemExistance = true,
					ItemName = nameof(TableFunctions.f_ObjectMainAccessGroups),
					ItemType = RDBMSItemType.Function
				});
			}

			// Three functions are dropped before the SQL Server conversion and key rebuild. They
			// are recreated only after the UK_xAcc_Main index is added.
			if (configuration.Context.DatabaseVersion < 14061 && (sqlServer || postgeSql))
			{
				updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.f_ObjectMainAccessGroups.EnumToString(), postgeSql ? "integer,integer,integer,integer,integer,integer,integer,integer[],integer[]" : ""));
				updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.f_xGetAccessObjectGroupsAll.EnumToString()));
				updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.f_isObjectHasOwnRights.EnumToString()));
				if (sqlServer)
				{
					updateActions.Add(new AccessDirectionConverterAction());
					updateActions.Add(new DropSystemTablePrimaryKeyAction(SystemTable.xAccessRights));
					updateActions.Add(new AddSystemTableFieldAction(SystemTable.xAccessRights, xAccessRights.RefAclGuid.EnumToString(), true));
					updateActions.Add(new AlterSystemTablePrimaryKeyAction(SystemTable.xAccessRights));
				}
				updateActions.Add(new AddIndexAction(SystemTable.xAccessRights, "UK_xAcc_Main"));
				updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_isObjectHasOwnRights, @"Programmability.Functions.Table", databaseEngine)
				{
					CheckItemExistance = true,
					ItemName = nameof(TableFunctions.f_isObjectHasOwnRights),
					ItemType = RDBMSItemType.Function
				});
				updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_xGetAccessObjectGroupsAll, @"Programmability.Functions.Table", databaseEngine)
				{
					CheckItemExistance = true,
					ItemName = nameof(TableFunctions.f_xGetAccessObjectGroupsAll),
					ItemType = RDBMSItemType.Function
				});
				updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_ObjectMainAccessGroups, @"Programmability.Functions.Table", databaseEngine)
				{
					CheckItemExistance = true,
					ItemName = nameof(TableFunctions.f_ObjectMainAccessGroups),
					ItemType = RDBMSItemType.Function
				});
			}

			if (configuration.Context.DatabaseVersion < 14063)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.ParameterGroups, ParameterGroups.DivideIntoCategories.EnumToString(), true));
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.Classes, Classes.IsInheritCompanyClass.EnumToString(), true));
			}

			if (configuration.Context.DatabaseVersion < 14065 && sqlServer)
			{
				updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.f_ObjectMainAccessGroups.EnumToString()));
				updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.f_xGetAccessObjectGroupsAll.EnumToString(), postgeSql ? "integer,integer,integer[],integer" : ""));
				updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.f_isObjectHasOwnRights.EnumToString()));
				updateActions.Add(new DropSystemTablePrimaryKeyAction(SystemTable.xAccessRights));
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.xAccessRights, xAccessRights.RefAclGuid.EnumToString(), true));
				updateActions.Add(new AlterSystemTablePrimaryKeyAction(SystemTable.xAccessRights));

				updateActions.Add(new AddIndexAction(SystemTable.xAccessRights, "UK_xAcc_Main"));

				updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_xGetAccessObjectGroupsAll, @"Programmability.Functions.Table", databaseEngine)
				{
					CheckItemExistance = true,
					ItemName = nameof(TableFunctions.f_xGetAccessObjectGroupsAll),
					ItemType = RDBMSItemType.Function
				});
				updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_ObjectMainAccessGroups, @"Programmability.Functions.Table", databaseEngine)
				{
					CheckItemExistance = true,
					ItemName = nameof(TableFunctions.f_ObjectMainAccessGroups),
					ItemType = RDBMSItemType.Function
				});
			}

			if (configuration.Context.DatabaseVersion < 14068 && sqlServer)
			{
				updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.f_xGetAccessObjectGroupsAll.EnumToString(), postgeSql ? "integer,integer,integer[],integer" : ""));
				updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_xGetAccessObjectGroupsAll, @"Programmability.Functions.Table", databaseEngine)
				{
					CheckItemExistance = true,
					ItemName = nameof(TableFunctions.f_xGetAccessObjectGroupsAll),
					ItemType = RDBMSItemType.Function
				});
			}

			// Queued for every platform below 14070.
			if (configuration.Context.DatabaseVersion < 14070)
			{
				updateActions.Add(new DeleteCommandConverterAction());
			}

			if (configuration.Context.DatabaseVersion < 14072 && sqlServer)
			{
				updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.f_ObjectMainAccessGroups.EnumToString()));
				updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.f_xGetAccessObjectGroupsAll.EnumToString(), postgeSql ? "integer,integer,integer[],integer" : ""));
				updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_xGetAccessObjectGroupsAll, @"Programmability.Functions.Table", databaseEngine)
				{
					CheckItemExistance = true,
					ItemName = nameof(TableFunctions.f_xGetAccessObjectGroupsAll),
					ItemType = RDBMSItemType.Function
				});
				updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_ObjectMainAccessGroups, @"Programmability.Functions.Table", databaseEngine)
				{
					CheckItemExistance = true,
					ItemName = nameof(TableFunctions.f_ObjectMainAccessGroups),
					ItemType = RDBMSItemType.Function
				});

				// Stage deduplication follows the function recreation in the same SQL Server
				// block.
				updateActions.Add(new ObjectStagesDeduplicateAction());
			}

			if (configuration.Context.DatabaseVersion < 14074 && sqlServer)
			{
				updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.f_xGetAccessObjectGroupsAll.EnumToString(), postgeSql ? "integer,integer,integer[],integer" : ""));
				updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_xGetAccessObjectGroupsAll, @"Programmability.Functions.Table", databaseEngine)
				{
					CheckItemExistance = true,
					ItemName = nameof(TableFunctions.f_xGetAccessObjectGroupsAll),
					ItemType = RDBMSItemType.Function
				});
			}

			// Stage sync is queued on every platform. On SQL Server and PostgreSQL both
			// maintenance procedures are dropped, recreated, and then CreateLinkIndexesAction is
			// queued after them.
			if (configuration.Context.DatabaseVersion < 14075)
			{
				updateActions.Add(new SyncStagesAction());
				if (sqlServer || postgeSql)
				{
					updateActions.Add(new HiddenQueryAction("Setup.DropProcedure", 
						StoredProcedures.Maintenance_CreateLinksOptimizeIndexes.EnumToString(), 
						postgeSql ? "" : ""));
					updateActions.Add(new HiddenQueryAction("Setup.DropProcedure", 
						StoredProcedures.Maintenance_CreateIndex.EnumToString(), 
						postgeSql ? "varchar, varchar, varchar, varchar" : ""));
					updateActions.Add(new CreateDatabaseObjectAction<StoredProcedures>(StoredProcedures.Maintenance_CreateIndex, @"Programmability.StoredProcedures", databaseEngine));
					updateActions.Add(new CreateDatabaseObjectAction<StoredProcedures>(StoredProcedures.Maintenance_CreateLinksOptimizeIndexes, @"Programmability.StoredProcedures", databaseEngine));

					updateActions.Add(new CreateLinkIndexesAction());
				}
			}

			if (configuration.Context.DatabaseVersion < 14080 && (sqlServer || postgeSql))
			{
				// The AccessRightsCache table is created with an existence check before the
				// user-group functions are dropped and recreated.
				updateActions.Add(new CreateSystemTableAction(SystemTable.AccessRightsCache) { CheckTableExistance = true });
				updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.f_ObjectMainAccessGroupsSlow.EnumToString(), postgeSql ? "integer,integer,integer,integer,integer,integer,integer,integer[]" : ""));
				updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.f_GetUserGroups.EnumToString(), postgeSql ? "integer" : ""));
				updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.f_GetUserGroupsOnly.EnumToString(), postgeSql ? "integer" : ""));
				updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetUserGroups, @"Programmability.Functions.Table", databaseEngine)
				{
					CheckItemExistance = true,
					ItemName = nameof(TableFunctions.f_GetUserGroups),
					ItemType = RDBMSItemType.Function
				});
				updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetUserGroupsOnly, @"Programmability.Functions.Table", databaseEngine)
				{
					CheckItemExistance = true,
					ItemName = nameof(TableFunctions.f_GetUserGroupsOnly),
					ItemType = RDBMSItemType.Function
				});
				updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_ObjectMainAccessGroupsSlow, @"Programmability.Functions.Table", databaseEngine)
				{
					CheckItemExistance = true,
					ItemName = nameof(TableFunctions.f_ObjectMainAccessGroupsSlow),
					ItemType = RDBMSItemType.Function
				});
			}

			if (configuration.Context.DatabaseVersion < 14082)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.ClientViews, ClientViews.VisitCount.EnumToString()));
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.ClientViews, ClientViews.LastVisitDate.EnumToString()));
				updateActions.Add(new AddIndexAction(SystemTable.ClientViews, "IX_ClientViews_UserVisits"));
				updateActions.Add(new AddIndexAction(SystemTable.ClientViews, "IX_ClientViews_ViewVisits"));
				updateActions.Add(new AddIndexAction(SystemTable.ClientViews, "IX_ClientViews_UserLastVisit"));
				updateActions.Add(new AddIndexAction(SystemTable.ClientViews, "IX_ClientViews_ViewLastVisit"));
			}

			if (configuration.Context.DatabaseVersion < 14084)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.ClientViews, ClientViews.LastVisitDuration.EnumToString()));
			}

			if (configuration.Context.DatabaseVersion < 14089)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.Classes, "SupportMultiAttachment", false));
			}

			if (configuration.Context.DatabaseVersion < 14090 && sqlServer)
			{
				updateActions.Add(new ModifySystemTableFieldAction(SystemTable.ServerTasks, ServerTasks.ExecutionTimes.EnumToString()));
			}

			// The new AccessRightsCache indexes are added first. Then eight older index names are
			// deleted, each with false as the third argument.
			if (configuration.Context.DatabaseVersion < 14091)
			{
				updateActions.Add(new AddIndexAction(SystemTable.AccessRightsCache, "IX_ARC_UsrCmdRefStg"));
				updateActions.Add(new AddIndexAction(SystemTable.AccessRightsCache, "IX_ARC_UsrCmdRefAcc"));
				updateActions.Add(new AddIndexAction(SystemTable.AccessRightsCache, "IX_ARC_RefAuth"));
				updateActions.Add(new AddIndexAction(SystemTable.AccessRightsCache, "IX_ARC_RefAcc"));
				updateActions.Add(new AddIndexAction(SystemTable.AccessRightsCache, "IX_ARC_Stg"));
				updateActions.Add(new AddIndexAction(SystemTable.AccessRightsCache, "IX_ARC_CmdRefAccStg"));
				updateActions.Add(new AddIndexAction(SystemTable.AccessRightsCache, "IX_ARC_CmdRefStg"));
				updateActions.Add(new DeleteIndexAction(SystemTable.AccessRightsCache.EnumToString(), "IX_AccRightsCache_Stage", false));
				updateActions.Add(new DeleteIndexAction(SystemTable.AccessRightsCache.EnumToString(), "IX_AccessRightsCache_Stage", false));
				updateActions.Add(new DeleteIndexAction(SystemTable.AccessRightsCache.EnumToString(), "IX_AccRightsCache_Reference", false));
				updateActions.Add(new DeleteIndexAction(SystemTable.AccessRightsCache.EnumToString(), "IX_AccessRightsCache_Reference", false));
				updateActions.Add(new DeleteIndexAction(SystemTable.AccessRightsCache.EnumToString(), "IX_AccRightsCache_Object", false));
				updateActions.Add(new DeleteIndexAction(SystemTable.AccessRightsCache.EnumToString(), "IX_AccessRightsCache_Object", false));
				updateActions.Add(new DeleteIndexAction(SystemTable.AccessRightsCache.EnumToString(), "IX_AccRightsCache_Author", false));
				updateActions.Add(new DeleteIndexAction(SystemTable.AccessRightsCache.EnumToString(), "IX_AccessRightsCache_Author", false));
			}

			if (configuration.Context.DatabaseVersion < 14092 && (sqlServer || postgeSql))
			{
				updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.f_GetAccessObjectUsersAndGroups.EnumToString(), postgeSql ? "integer, integer" : ""));
				updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetAccessObjectUsersAndGroups, @"Programmability.Functions.Table", databaseEngine)
				{
					CheckItemExistance = true,
					ItemName = nameof(TableFunctions.f_GetAccessObjectUsersAndGroups),
					ItemType = RDBMSItemType.Function
				});
			}

			if (configuration.Context.DatabaseVersion < 14094 && (sqlServer || postgeSql))
			{
				updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.f_GetUserGroups.EnumToString(), postgeSql ? "integer": ""));
				updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetUserGroups, @"Programmability.Functions.Table", databaseEngine)
				{
					CheckItemExistance = true,
					ItemName = nameof(TableFunctions.f_GetUserGroups),
					ItemType = RDBMSItemType.Function
				});
			}

			if (configuration.Context.DatabaseVersion < 14095 && (sqlServer || postgeSql))
			{
				updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.f_GetAllUsers.EnumToString(), postgeSql ? "integer" : ""));
				updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_GetAllUsers, @"Programmability.Functions.Table", databaseEngine)
				{
					CheckItemExistance = true,
					ItemName = nameof(TableFunctions.f_GetAllUsers),
					ItemType = RDBMSItemType.Function
				});
			}

			if (configuration.Context.DatabaseVersion < 14097)
			{
				// ProductType is added before the primary key is altered, followed by the table
				// update.
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.ClientConfigurationLicenses, ClientConfigurationLicenses.ProductType.EnumToString(), true));
				updateActions.Add(new AlterSystemTablePrimaryKeyAction(SystemTable.ClientConfigurationLicenses));
				updateActions.Add(new UpdateConfigurationLicensesTableAction());
				updateActions.Add(new DeleteTablesAction(new DeletedSystemObject[1]));
			}

			if (configuration.Context.DatabaseVersion < 14098)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.CatalogFolders, CatalogFolders.IconGuid.EnumToString(), false));
				updateActions.Add(new UpdateCatalogFolderCustomIconFieldAction());
			}

			if (configuration.Context.DatabaseVersion < 14099)
			{
				updateActions.Add(new AddIndexAction(SystemTable.MailItems, "IX_MailItems_Optimize1"));
				updateActions.Add(new AddIndexAction(SystemTable.MailItems, "IX_MailItems_Type"));
				updateActions.Add(new AddIndexAction(SystemTable.MailItems, "IX_MailItems_ThreadGuid"));
				updateActions.Add(new AddIndexAction(SystemTable.MailItems, "IX_MailItems_AttCount"));
				updateActions.Add(new AddIndexAction(SystemTable.MailItems, "IX_MailItems_ParentID"));
				updateActions.Add(new AddIndexAction(SystemTable.MailItems, "IX_MailItems_SentDate"));
				updateActions.Add(new AddIndexAction(SystemTable.MailTaskParameters, "IX_MTP_Sender"));
				updateActions.Add(new AddIndexAction(SystemTable.MailTaskParameters, "IX_MTP_StartDate"));
				updateActions.Add(new AddIndexAction(SystemTable.MailTaskParameters, "IX_MTP_EndDate"));
				updateActions.Add(new AddIndexAction(SystemTable.MailTaskParameters, "IX_MTP_Status"));
				updateActions.Add(new AddIndexAction(SystemTable.MailTaskParameters, "IX_MTP_ET"));
			}

			if (configuration.Context.DatabaseVersion < 14101)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.ServerEventHandlers, ServerEventHandlers.ExecutionScope.EnumToString(), true));
			}

			if (configuration.Context.DatabaseVersion < 15000)
			{
				updateActions.Add(new MergeConfigurationLicensesAction());
			}

			if (configuration.Context.DatabaseVersion < 15003)
			{
			    updateActions.Add(new AddIndexAction(SystemTable.MailItems, "IX_MailItems_Optimize2"));
			}

			if (configuration.Context.DatabaseVersion < 15004)
			{
				updateActions.Add(new CreateSystemTableAction(SystemTable.FilesHistory) { CheckTableExistance = true });
			}

			if (configuration.Context.DatabaseVersion < 15005 && (sqlServer || postgeSql))
			{
				updateActions.Add(new HiddenQueryAction("Setup.DropProcedure", 
					StoredProcedures.Maintenance_CreateLinksOptimizeIndexes.EnumToString(),
					postgeSql ? "" : ""));
				updateActions.Add(new HiddenQueryAction("Setup.DropProcedure", 
					StoredProcedures.Maintenance_CreateIndex.EnumToString(), 
					postgeSql ? "varchar, varchar, varchar, varchar" : ""));
				updateActions.Add(new CreateDatabaseObjectAction<StoredProcedures>(StoredProcedures.Maintenance_CreateIndex, @"Programmability.StoredProcedures", databaseEngine));
				updateActions.Add(new CreateDatabaseObjectAction<StoredProcedures>(StoredProcedures.Maintenance_CreateLinksOptimizeIndexes, @"Programmability.StoredProcedures", databaseEngine));
			}

			if (configuration.Context.DatabaseVersion < 15007 && (sqlServer || postgeSql))
			{
				updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.f_xGetLinkAccessRights.EnumToString(), postgeSql ? "integer,integer,integer,integer[]" : ""));
				updateActions.Add(new CreateDatabaseObjectAction<TableFunctions>(TableFunctions.f_xGetLinkAccessRights, @"Programmability.Functions.Table", databaseEngine)
				{
					CheckItemExistance = true,
					ItemName = nameof(TableFunctions.f_xGetLinkAccessRights),
					ItemType = RDBMSItemType.Function
				});
			}

			if (configuration.Context.DatabaseVersion < 15010)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.DialogPages, DialogPages.HeaderImageGuid.EnumToString()));
			}

			if (configuration.Context.DatabaseVersion < 15011)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.RaisedServerEvents, RaisedServerEvents.ExecutionMoment.EnumToString(), true));
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.ServerEventHandlerConditions, ServerEventHandlerConditions.Not.EnumToString(), true));
			}

			if (configuration.Context.DatabaseVersion < 15019)
			{
				updateActions.Add(new CreateSystemTableAction(SystemTable.WindowsInCompatibilityMode));
			}

			// On Oracle the packages are recreated on every update, whatever the stored version.
			if (oracle)
			{
				updateActions.Add(new CreateOraclePackages());
			}

			if (configuration.Context.DatabaseVersion < 15023)
			{
				if (postgeSql)
					updateActions.Add(new UpdateFunctionAction<ScalarFunctions>(ScalarFunctions.f_GetXMLAttributeValue, @"Programmability.Functions.Scalar", databaseEngine));
			}

			if (configuration.Context.DatabaseVersion < 15024)
			{
				if (postgeSql)
					updateActions.Add(new UpdateFunctionAction<TableFunctions>(TableFunctions.f_GetXMLNodeValues, @"Programmability.Functions.Table", databaseEngine));
			}

			if (configuration.Context.DatabaseVersion < 15026)
			{
				// Same ordering as the certificate block: the UnitGuid field is added, the
				// conversion runs, then the UnitID column is deleted.
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.Parameters, Parameters.UnitGuid.EnumToString()));
				updateActions.Add(new ConvertUnitIdToUnitGuidAction());
				updateActions.Add(new DeleteSystemTableFieldAction(SystemTable.Parameters, "UnitID"));
			}

			if (configuration.Context.DatabaseVersion < 15027 && (oracle || postgeSql))
			{
				updateActions.Add(new UpdateFunctionAction<TableFunctions>(TableFunctions.f_GetAttachmentUsers, @"Programmability.Functions.Table", databaseEngine));
			}

			// The test is inclusive. Example: 15028 still gets scripts 17 and 18, while 15029 does
			// not.
			if (configuration.Context.DatabaseVersion <= 15028 && sqlServer)
			{
				updateActions.Add(new MaintenanceScriptsAction("Maintenance.Optimization", 17, 18));
			}

			if (configuration.Context.DatabaseVersion < 15029 && postgeSql)
			{
				updateActions.Add(new UpdateFunctionAction<TableFunctions>(TableFunctions.f_GetClassStages, @"Programmability.Functions.Table", databaseEngine));
			}

			if (configuration.Context.DatabaseVersion < 15030 && sqlServer)
			{
				updateActions.Add(new MaintenanceScriptsAction("Maintenance.Optimization", 19));
			}

			if (configuration.Context.DatabaseVersion < 15035 && sqlServer)
			{
				updateActions.Add(new MaintenanceScriptsAction("Maintenance.Optimization", 20));
			}

			if (configuration.Context.DatabaseVersion < 15037 && (sqlServer || postgeSql))
			{
				// The procedure is dropped with its PostgreSQL argument list before it is created
				// again.
				updateActions.Add(new HiddenQueryAction("Setup.DropProcedure", StoredProcedures.ObjectHasLink.EnumToString(), postgeSql ? "integer,integer,integer,integer,integer[]" : ""));
				updateActions.Add(new CreateDatabaseObjectAction<StoredProcedures>(StoredProcedures.ObjectHasLink, @"Programmability.StoredProcedures", databaseEngine));
			}

			if (configuration.Context.DatabaseVersion < 15038)
			{
				if (oracle)
				{
					updateActions.Add(new QueryAction("Setup.Types.T_USERLOGIN", null));
					updateActions.Add(new QueryAction("Setup.Types.T_USERLOGINS", null));
				}
			}

			if (configuration.Context.DatabaseVersion < 15040)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.ClientConfigurations, ClientConfigurations.ServerTaskGuid.EnumToString()));
			}

			if (configuration.Context.DatabaseVersion < 15041)
			{
				updateActions.Add(new CreateDatabaseObjectAction<ScalarFunctions>(ScalarFunctions.f_GetTableRowsCount, @"Programmability.Functions.Scalar", databaseEngine));
			}

			if (configuration.Context.DatabaseVersion < 15042 && (sqlServer || postgeSql))
			{
				updateActions.Add(new HiddenQueryAction("Setup.DropFunction", TableFunctions.f_GetClassUniqueIndexes.EnumToString(), postgeSql ? "integer" : ""));
				updateActions.Add(new UpdateFunctionAction<TableFunctions>(TableFunctions.f_GetClassUniqueIndexes, @"Programmability.Functions.Table", databaseEngine));
			}
		}

		/// <summary>
		/// Takes the version and platform directly rather than the configuration. Below 13011 it
		/// recreates the whole mail schema and returns; otherwise it applies each later mail change
		/// by its own threshold.
		/// </summary>
		private static void AppendUpdateMailTables(int updatedDatabaseVersion, DatabaseServerType databaseServerType, SetupActionGroup updateActions)
		{
			// Old mail schemas are deleted and rebuilt from scratch. The early return skips every
			// later mail step in this run, including the second
			// ResolveResolutionTaskTypeAssemblyAction further down.
			if (updatedDatabaseVersion < 13011)
			{
				// All mail tables are deleted in one action before being created again in the
				// order below.
				updateActions.Add(new DeleteTablesAction(
					SystemTable.MailAttachedFiles, SystemTable.MailAttachedObjects, SystemTable.MailAttachments, SystemTable.MailMessageParameters, SystemTable.MailMessageUserParams, SystemTable.MailMessageUsers,
					SystemTable.MailTaskParameters, SystemTable.MailTaskUsers, SystemTable.MailItems, SystemTable.MailFolders));

				// Создаётся таблица MailFolders
				updateActions.Add(new CreateSystemTableAction(SystemTable.MailFolders));
				// Создаётся таблица MailItems
				updateActions.Add(new CreateSystemTableAction(SystemTable.MailItems));
				// Создаётся таблица MailAttachments
				updateActions.Add(new CreateSystemTableAction(SystemTable.MailAttachments));
				// Создаётся таблица MailAttachedObjects
				updateActions.Add(new CreateSystemTableAction(SystemTable.MailAttachedObjects));
				// Создаётся таблица MailAttachedFiles
				updateActions.Add(new CreateSystemTableAction(SystemTable.MailAttachedFiles));
				// Создаётся таблица MailMessageParameters
				updateActions.Add(new CreateSystemTableAction(SystemTable.MailMessageParameters));
				// Создаётся таблица MailMessageUsers
				updateActions.Add(new CreateSystemTableAction(SystemTable.MailMessageUsers));
				// Создаётся таблица MailMessageUserParams
				updateActions.Add(new CreateSystemTableAction(SystemTable.MailMessageUserParams));
				// Создаётся таблица MailTaskParameters
				updateActions.Add(new CreateSystemTableAction(SystemTable.MailTaskParameters));
				// Создаётся таблица MailTaskUsers
				updateActions.Add(new CreateSystemTableAction(SystemTable.MailTaskUsers));

				// Создаётся таблица MailAccounts
				updateActions.Add(new CreateSystemTableAction(SystemTable.MailAccounts));
				// Создаётся таблица MailRules
				updateActions.Add(new CreateSystemTableAction(SystemTable.MailRules));
				// Создаётся таблица MailAccess
				updateActions.Add(new CreateSystemTableAction(SystemTable.MailAccess));
				// Создаётся таблица MailCategories
				updateActions.Add(new CreateSystemTableAction(SystemTable.MailCategories));
				// Создаётся таблица MailItemCategories
				updateActions.Add(new CreateSystemTableAction(SystemTable.MailItemCategories));

				updateActions.Add(new ResolveResolutionTaskTypeAssemblyAction());

				return;
			}

			if (updatedDatabaseVersion < 13012)
			{
				// Добавляется поле MailTaskParameters.StartBlindCarbonCopy
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.MailTaskParameters, MailTaskParameters.StartBlindCarbonCopy.EnumToString()));
				// Добавляется поле MailTaskParameters.OriginalMailNewFolderCopyDisabled
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.MailTaskParameters, MailTaskParameters.OriginalMailNewFolderCopyDisabled.EnumToString()));
			}

			if (updatedDatabaseVersion < 13025)
			{
				// Добавляется поле MailFolders.SystemID
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.MailFolders, MailFolders.SystemID.EnumToString()));
				// Добавляется поле MailFolders.ParentFolderID
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.MailFolders, MailFolders.ParentFolderID.EnumToString()));
				// Создание таблицы MailFolders
				CreateSystemTableAction createMailFoldersAction = new CreateSystemTableAction(SystemTable.MailFolders) { CheckTableExistance = true };
				// During the MailFolders fill, Cancel is set for every row except the two task
				// folders. Only rows with those two Guids are left uncancelled. args["Guid"] must
				// parse as a Guid, or the Guid constructor throws.
				createMailFoldersAction.FillRow += (object sender, FillTableRowEventArgs args) =>
					{
						Guid guid = new Guid(args["Guid"]);
						args.Cancel = guid != SelroLia.DOCs.Common.Mail.MailFolders.ActiveTasks && guid != SelroLia.DOCs.Common.Mail.MailFolders.CompletedTasks;
					};
				updateActions.Add(createMailFoldersAction);
			}

			if (updatedDatabaseVersion < 13028)
			{
				// Добавляется поле MailAttachments.AttachedFileCount
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.MailAttachments, MailAttachments.AttachedFileCount.EnumToString()));
				// Добавляется поле MailAttachments.TotalFileSize
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.MailAttachments, MailAttachments.TotalFileSize.EnumToString()));
				// Для всех записей MailAttachments.AttachType = EXTENDED устанавливаем AttachType = FILE
				updateActions.Add(new UpdateExtendedTypeAttachments());
			}

			if (updatedDatabaseVersion < 13031)
			{
				// Добавляется Virtual столбец Guid в таблицу MailAttachedObjects
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.MailAttachedObjects, MailAttachedObjects.Guid.EnumToString(), true));
				// Добавляется Virtual столбец Name в таблицу MailAttachedObjects
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.MailAttachedObjects, MailAttachedObjects.Name.EnumToString(), true));
			}

			if (updatedDatabaseVersion < 14000)
			{
				updateActions.Add(new ResolveMailTaskSettings());
			}

			// Only one branch runs. Below 14005 the MailAccounts table is created. From 14005 up,
			// the else branch adds the later account fields by their own thresholds.
			if (updatedDatabaseVersion < 14005)
			{
				// Создаётся таблица MailAccounts
				updateActions.Add(new CreateSystemTableAction(SystemTable.MailAccounts));
				// Добавляется поле MailMessageParameters.WorkstationGuid
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.MailMessageParameters, MailMessageParameters.WorkstationGuid.EnumToString()));
				// Добавляется поле MailMessageParameters.OnDemand
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.MailMessageParameters, MailMessageParameters.OnDemand.EnumToString()));
				// Вставляется папка Outbox
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.MailFolders, MailFolders.IsPrivate.EnumToString()));
				// The Outbox folder is added after IsPrivate is queued on MailFolders.
				updateActions.Add(new AddOutboxAction());
			}
			else
			{
				if (updatedDatabaseVersion < 14011)
				{
					// Делается поле MailAccounts.IsAutomatic виртуальным!
					updateActions.Add(new AddSystemTableFieldAction(SystemTable.MailAccounts, MailAccounts.IsAutomatic.EnumToString(), true));
				}

				if (updatedDatabaseVersion < 14014)
				{
					updateActions.Add(new AddSystemTableFieldAction(SystemTable.MailAccounts, MailAccounts.AutomaticOnly.EnumToString(), true));
				}

				if (updatedDatabaseVersion < 14019)
				{
					updateActions.Add(new AddSystemTableFieldAction(SystemTable.MailAccounts, MailAccounts.AutomaticHasChild.EnumToString(), true));
					// The parent foreign key is added after the AutomaticHasChild field in the
					// same block.
					updateActions.Add(new AddSystemTableForeignKeyAction(SystemTable.MailAccounts, "FK_MailAccount_Parent"));
				}
			}

			if (updatedDatabaseVersion < 14029)
			{
				// Добавляется таблица MailRules
				updateActions.Add(new CreateSystemTableAction(SystemTable.MailRules));
			}

			if (updatedDatabaseVersion < 14038)
			{
				// Создаётся таблица MailAccess
				updateActions.Add(new CreateSystemTableAction(SystemTable.MailAccess));
			}

			if (updatedDatabaseVersion < 14043)
			{
				// Добавляется таблица MailCategories
				updateActions.Add(new CreateSystemTableAction(SystemTable.MailCategories));
				// Добавляется таблица MailItemCategories
				updateActions.Add(new CreateSystemTableAction(SystemTable.MailItemCategories));
			}

			if (updatedDatabaseVersion < 14059 && databaseServerType == DatabaseServerType.SqlServer)
			{
				updateActions.Add(new AddIndexAction(SystemTable.MailMessageUserParams, "IX_MailMsgUsrPars_Opt1"));
				updateActions.Add(new AddIndexAction(SystemTable.MailMessageUserParams, "IX_MailMsgUsrPars_Opt2"));
				updateActions.Add(new AddIndexAction(SystemTable.MailMessageUserParams, "IX_MailMsgUsrPars_Opt3"));
				updateActions.Add(new AddIndexAction(SystemTable.MailMessageUserParams, "IX_MailMsgUsrPars_Opt4"));
				updateActions.Add(new AddIndexAction(SystemTable.MailMessageUsers, "IX_MailMsgUsrs_Opt1"));
				updateActions.Add(new AddIndexAction(SystemTable.MailTaskUsers, "IX_MailTaskUsers_Optimize1"));
			}
			
			if (updatedDatabaseVersion < 14062)
			{
				updateActions.Add(new ResolveResolutionTaskTypeAssemblyAction());
			}

			if (updatedDatabaseVersion < 14081)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.MailFolders, MailFolders.IsSearchFolder.EnumToString()));
			}

			if (updatedDatabaseVersion < 14087)
			{
				updateActions.Add(new AddSystemTableFieldAction(SystemTable.MailTaskUsers, MailTaskUsers.RunTaskManual.EnumToString()));
			}

			if (updatedDatabaseVersion < 14091 && databaseServerType == DatabaseServerType.SqlServer)
			{
				updateActions.Add(new AddIndexAction(SystemTable.MailAttachments, "IX_MailAttachments_Optimize1"));
				updateActions.Add(new AddIndexAction(SystemTable.MailAttachments, "IX_MailAttachments_Optimize2"));
			}

			// Keeps the Optimize3 index from being queued twice. Example: at 14100 the first block
			// adds it and clears the flag, so the second is skipped; at 14105 only the second
			// block adds it; at 14106 neither does.
			bool createIndexMailAttachmentsOptimize3 = true;
			if (updatedDatabaseVersion < 14104)
			{
				updateActions.Add(new AddIndexAction(SystemTable.MailAttachments, "IX_MailAttachments_Optimize3"));
				createIndexMailAttachmentsOptimize3 = false;

				updateActions.Add(new AddSystemTableFieldAction(SystemTable.MailItems, MailItems.StandardAttachmentChecked.EnumToString()));
			}
			if (updatedDatabaseVersion < 14106 && createIndexMailAttachmentsOptimize3)
			{
				updateActions.Add(new AddIndexAction(SystemTable.MailAttachments, "IX_MailAttachments_Optimize3"));
			}

			if (updatedDatabaseVersion < 15001 && databaseServerType == DatabaseServerType.SqlServer)
			{
				updateActions.Add(new AddIndexAction(SystemTable.MailAttachedObjects, "IX_MailAttObjs_Optimize1"));
			}
		}

		/// <summary>
		/// Appends data-level fixes for an existing database after the schema changes. These
		/// include deletions of parameter groups by Guid, reference and handler changes, repeated
		/// access-group imports (some filtered by Guids), and conversions. Some steps run whatever
		/// the version: XML optimization, deadlock avoidance and, on Oracle, package creation.
		/// </summary>
		private static void AppendPostSystemObjectsUpdateActions(SetupConfiguration configuration, SetupActionGroup updateActions)
		{
			string configurationFolder = Path.GetDirectoryName(configuration.Context.ConfigurationFilePath);
			DatabaseEngine databaseEngine = configuration.Database.Platform.GetDatabaseEngine();

			bool sqlServer = configuration.Database.Platform == DatabaseServerType.SqlServer;
			bool postgeSql = configuration.Database.Platform == DatabaseServerType.PostgreSql;
			bool oracle = configuration.Database.Platform == DatabaseServerType.Oracle;

			if (configuration.Context.DatabaseVersion < 57)
			{
				updateActions.Add(new CreateSourceVersionAction());
			}

			if (configuration.Context.DatabaseVersion < 84)
			{
				// Each DeleteParameterGroupAction receives one group Guid, taken as given. Several
				// blocks below queue more such deletions under different thresholds.
				updateActions.Add(new DeleteParameterGroupAction(new Guid("353a49ac-569e-477c-8d65-e2c49e25dfeb")));
			}

			if (configuration.Context.DatabaseVersion < 85)
			{
				updateActions.Add(new DeleteParameterGroupAction(SystemParameterGroups.Reports));
			}

			if (configuration.Context.DatabaseVersion < 88)
			{
				updateActions.Add(new DeleteParameterGroupAction(new Guid("f5fe7867-82dc-4c2e-9891-d727a8e7355a")));
			}

			if (configuration.Context.DatabaseVersion < 91)
			{
				// Passes two Guids to ChangeReferenceGuidAction in the order given.
				updateActions.Add(new ChangeReferenceGuidAction(new Guid("d2d1c36f-2401-4fc1-b87a-c8ad14a21465"), new Guid("d38e9e9c-53e0-402d-8e49-1cc4163ec32a")));
			}

			if (configuration.Context.DatabaseVersion < 93)
			{
				updateActions.Add(new DeleteParameterGroupAction(SystemParameterGroups.Licenses));
			}

			if (configuration.Context.DatabaseVersion < 95)
			{
				updateActions.Add(new CreateDatabaseObjectAction<ScalarFunctions>(ScalarFunctions.f_GetProgramVersion, @"Programmability.Functions.Scalar", databaseEngine));
			}

			if (configuration.Context.DatabaseVersion < 104)
			{
				updateActions.Add(new DeleteParameterGroupAction(new Guid("5f6d7ff8-f4e4-49b0-be97-9c7fb2cbea6d")));
			}

			if (configuration.Context.DatabaseVersion < 106)
			{
				updateActions.Add(new DeleteParameterGroupAction(new Guid("949ddcc0-3a58-4d70-88bc-ce18ba004bd0")));
				updateActions.Add(new DeleteParameterGroupAction(new Guid("ff840ce3-cf9a-4a50-bb07-85e771f5b417")));
			}

			if (configuration.Context.DatabaseVersion < 107)
			{
				updateActions.Add(new HiddenQueryAction("Update.ClearGarbageFromSystemTables"));
			}

			if (configuration.Context.DatabaseVersion < 110)
			{
				updateActions.Add(new DeleteTempClassGroupsAction());
			}

			if (configuration.Context.DatabaseVersion < 111)
			{
				// The folder-only import is queued again by the blocks for versions under 129, 153
				// and 156. A database below 111 therefore gets it four times in sequence.
				updateActions.Add(new ImportAccessGroupsAction(configurationFolder));
			}

			if (configuration.Context.DatabaseVersion < 114)
			{
				updateActions.Add(new SynchNomenclatureObjectStagesAction());
			}

			if (configuration.Context.DatabaseVersion < 115)
			{
				// The three parameter Guids are collected into one list and removed from a single
				// group by one action.
				List<Guid> parameters = new List<Guid>();
				parameters.Add(new Guid("6C0B431D-AE55-48D0-96AF-12E08CDC48D1"));
				parameters.Add(new Guid("B11CAD00-E7EB-4EB9-BD83-44FC42A19F48"));
				parameters.Add(new Guid("D6229F3A-2EAF-414C-901A-CC9DAE73E3B5"));
				updateActions.Add(new DeleteParametersFromGroupAction(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), parameters));
			}

			if (configuration.Context.DatabaseVersion < 117)
			{
				updateActions.Add(new ConvertNomenclatureLinkAction());
			}

			if (configuration.Context.DatabaseVersion < 119)
			{
				updateActions.Add(new ConvertClassIndexesAction());
			}

			if (configuration.Context.DatabaseVersion < 120)
			{
				updateActions.Add(new FixParameterErrorsAction());
			}

			if (configuration.Context.DatabaseVersion < 121)
			{
				updateActions.Add(new DeleteParameterGroupAction(new Guid("FE60BF63-8CC3-4A25-BC46-798A0E09DCDB")));
				updateActions.Add(new DeleteParameterGroupAction(new Guid("7BE39282-175D-4382-BC4A-B049D5C74D63")));
				updateActions.Add(new DeleteParameterGroupAction(new Guid("C5E7AE00-90F2-49E9-A16C-F51ED087752A")));
			}

			if (configuration.Context.DatabaseVersion < 122)
			{
				updateActions.Add(new UpdateLinkedToNomenclatureReferencesAction());
			}

			if (configuration.Context.DatabaseVersion < 129)
			{
				updateActions.Add(new ImportAccessGroupsAction(configurationFolder));
				updateActions.Add(new SetDefaultSystemAccessAction());
			}

			if (configuration.Context.DatabaseVersion < 132)
			{
				updateActions.Add(new DeleteParameterGroupAction(SystemParameterGroups.ModificationNotices));
			}

			if (configuration.Context.DatabaseVersion < 134)
			{
				updateActions.Add(new DeleteParameterGroupAction(new Guid("323300d0-1e50-42d3-83a7-ed6096b35d3f"))); 
			}

			if (configuration.Context.DatabaseVersion < 136)
			{
				updateActions.Add(new RegenerateDateTimeParameters());
			}

			if (configuration.Context.DatabaseVersion < 140)
			{
				updateActions.Add(new DeleteParametersFromGroupAction(new Guid("2382899D-3433-47F7-8545-A7891C4F714E"), new Guid("4ACAD621-55BE-4498-8E69-68C7D0799C6F")));
			}

			if (configuration.Context.DatabaseVersion < 147)
			{
				updateActions.Add(new ClearReferenceSettingsAction(SystemParameterGroups.ModificationNotices));
			}

			if (configuration.Context.DatabaseVersion < 148)
			{
				updateActions.Add(new CreateLinkPrimaryKeysAction());

				// ConvertContextFieldAction is nested: it needs both version under 133 and SQL
				// Server, inside the block for versions under 148.
				if (configuration.Context.DatabaseVersion < 133 && sqlServer)
				{
					updateActions.Add(new ConvertContextFieldAction());
				}
			}

			if (configuration.Context.DatabaseVersion < 149)
			{
				updateActions.Add(new FixGroupPrimaryKeyNamesAction());
			}

			if (configuration.Context.DatabaseVersion < 150)
			{
				updateActions.Add(new DeleteParameterGroupAction(new Guid("6D3A93FB-5E42-42AD-ADF3-98E1D96A1150")));
				updateActions.Add(new DeleteParameterGroupAction(new Guid("8EA09367-2D0F-4D04-89C7-43769FB01A8D")));
				updateActions.Add(new DeleteParameterGroupAction(new Guid("3282A7F6-2274-4A4B-9886-EC1326E9A408")));
			}

			if (configuration.Context.DatabaseVersion < 151)
			{
				updateActions.Add(new DeleteParameterGroupAction(new Guid("e304a383-e852-4088-b26f-d3bc21f9c6e0")));
				updateActions.Add(new DeleteParameterGroupAction(new Guid("5458db8b-0a39-491d-b7dd-fff21a91384a")));
				updateActions.Add(new DeleteParameterGroupAction(new Guid("6683b47f-9a62-4c61-9147-3310843892cb")));
				updateActions.Add(new DeleteParameterGroupAction(new Guid("b5bda3b0-bac0-4694-a8c5-6611076e50a2")));
			}

			if (configuration.Context.DatabaseVersion < 152)
			{
				updateActions.Add(new DeleteParametersFromGroupAction(SystemParameterGroups.Files, new Guid("95DBD5DF-A70E-413C-A051-3C81AB0F6EC8")));
			}

			if (configuration.Context.DatabaseVersion < 153)
			{
				updateActions.Add(new ImportAccessGroupsAction(configurationFolder));
			}

			if (configuration.Context.DatabaseVersion < 154)
			{
				updateActions.Add(new DeleteTempSettingsAction());
			}

			if (configuration.Context.DatabaseVersion < 156)
			{
				updateActions.Add(new ImportAccessGroupsAction(configurationFolder));
			}

			if (configuration.Context.DatabaseVersion < 157)
			{
				updateActions.Add(new ClearErrorLinksToItself());
			}

			// Example: true for 159 or 13006, false for 160 through 12999 and from 13007 up. Only
			// the given access group is imported.
			if (CheckDbVersion13(configuration.Context.DatabaseVersion, 160, 13007))
			{
				updateActions.Add(new ImportAccessGroupsAction(configurationFolder, new Guid("5f5f66ed-7c20-4fe4-9cb9-04faf6b40983")));
			}

			if (configuration.Context.DatabaseVersion < 13005)
			{
				// The three Guids are passed as given, and the initializer restricts the clearing
				// to Load event handlers.
				updateActions.Add(new ClearGroupEventHandlersAction(new Guid("61d922d0-4d60-49f1-a6a0-9b6d22d3d8b3"), new Guid("de0cdb34-aee3-459a-bf97-74094270cef9"), new Guid("4f26d906-cdce-4cdd-aa1d-e621cfa8b6f5")) { EventType = SelroLia.DOCs.Data.EventType.Load });
			}
			if (configuration.Context.DatabaseVersion < 13009)
			{
				updateActions.Add(new DeleteParameterGroupAction(new Guid("61d922d0-4d60-49f1-a6a0-9b6d22d3d8b3")));
				updateActions.Add(new DeleteParameterGroupAction(new Guid("e0c70b3c-bee1-4321-87b0-c44f3d8b5f68")));
				updateActions.Add(new DeleteParameterGroupAction(new Guid("f6cc44ca-886b-404f-89e2-593e1754d278")));
			}

			if (configuration.Context.DatabaseVersion < 13013)
			{
				updateActions.Add(new DeleteParameterGroupAction(new Guid("0a510223-c8c8-438e-88e6-ef816f7a7442")));
			}

			if (configuration.Context.DatabaseVersion < 13014)
			{
				updateActions.Add(new ChangeGroupEventHandlersClassAction(new Guid("423839f0-4705-4252-b8c1-011a938ef21f"), new Guid("eee4a5d9-e31b-4257-b83d-66ed1ca2bf6c")));
			}

			if (configuration.Context.DatabaseVersion < 13034)
			{
				updateActions.Add(new UpdateTechnology2010ClassesAction());
			}

			if (configuration.Context.DatabaseVersion < 13036)
			{
				updateActions.Add(new UpdateProcessNameInTasksAction());
			}

			if (configuration.Context.DatabaseVersion < 13045)
			{
				updateActions.Add(new ImportAccessGroupsAction(configurationFolder, new Guid("efea5cc4-def7-43bb-ba73-4ff9849f6995")));
			}

			if (configuration.Context.DatabaseVersion < 13050)
			{
				updateActions.Add(new DeleteParameterGroupAction(new Guid("b57b3b42-be7f-4e1a-baed-4d41306c384b")));
				updateActions.Add(new DeleteParameterGroupAction(new Guid("6757916b-89cd-4286-90c6-69989aaa2b95")));
			}

			if (configuration.Context.DatabaseVersion < 13051)
			{
				// The Guids and the -2 and OnCloseEventHandler arguments are passed to
				// DeleteEventHandlerAction as given.
				updateActions.Add(new DeleteEventHandlerAction(new Guid("4853c5ce-6b8a-48ac-94bf-e80cdbcb4c1b"), "-2", new Guid("b88a9513-d5ef-4bba-b485-4f0fb75fd331"), "OnCloseEventHandler"));
			}

			if (configuration.Context.DatabaseVersion < 14019)
			{
				updateActions.Add(new ImportAccessGroupsAction(configurationFolder, new Guid("43717784-2c09-4b24-80a1-d49a5b4c1bd3")));
			}

			if (configuration.Context.DatabaseVersion < 14083)
			{
				updateActions.Add(new AddChangeObjectClassAccessCommandAction());
			}

			if (configuration.Context.DatabaseVersion < 14101)
			{
				updateActions.Add(new ImportAccessGroupsAction(configurationFolder, new Guid("43717784-2c09-4b24-80a1-d49a5b4c1bd3"), new Guid("0841691d-24b2-4003-94a6-d86ffe87867a")));
			}

			if (configuration.Context.DatabaseVersion < 14108)
			{
				updateActions.Add(new ImportAccessGroupsAction(configurationFolder, new Guid("43717784-2c09-4b24-80a1-d49a5b4c1bd3")));
			}

			// Procedure names come from ToString here, then the same drop-and-create pattern ends
			// with link indexes and the maintenance scripts numbered 8 and below.
			if (configuration.Context.DatabaseVersion < 15005 && (sqlServer || postgeSql))
			{
				updateActions.Add(new HiddenQueryAction("Setup.DropProcedure", 
					StoredProcedures.Maintenance_CreateLinksOptimizeIndexes.ToString(),
					postgeSql ? "" : ""));
				updateActions.Add(new HiddenQueryAction("Setup.DropProcedure", 
					StoredProcedures.Maintenance_CreateIndex.ToString(), 
					postgeSql ? "varchar, varchar, varchar, varchar" : ""));
				updateActions.Add(new CreateDatabaseObjectAction<StoredProcedures>(StoredProcedures.Maintenance_CreateIndex, @"Programmability.StoredProcedures", databaseEngine));
				updateActions.Add(new CreateDatabaseObjectAction<StoredProcedures>(StoredProcedures.Maintenance_CreateLinksOptimizeIndexes, @"Programmability.StoredProcedures", databaseEngine));
				updateActions.Add(new CreateLinkIndexesAction());
				updateActions.Add(new MaintenanceScriptsAction("Maintenance.Optimization", 8, ScriptNumbersRange.LessOrEqual));
			}

			// XML optimization is queued on every update path, whatever the stored version.
			MaintenanceActionsFactory.CreateXmlOptimizationActions(configuration, updateActions);

			if (configuration.Context.DatabaseVersion < 15010 && sqlServer)
			{
				updateActions.Add(new MaintenanceScriptsAction("Maintenance.Optimization", 14));
			}

			// The deadlock-avoidance steps are queued on every update, after the XML optimization
			// and the optional script 14.
			MaintenanceActionsFactory.CreateAvoidDeadlocksActions(configuration, updateActions);

			if (configuration.Context.DatabaseVersion < 15021)
			{
				updateActions.Add(new ImportWindowsInCompatibilityModeAction(configurationFolder));
			}

			if (oracle)
			{
				updateActions.Add(new CreateOraclePackages());
			}

			if (configuration.Context.DatabaseVersion < 15022)
			{
				updateActions.Add(new ImportAccessGroupsAction(configurationFolder, new Guid("9bbf158e-0810-456b-b8c4-4b9214f8c13c"), new Guid("720aa549-0781-45a6-881d-71ddebdcbec9")));
			}

			// Inclusive like the identical test in the schema helper, so version 15028 on SQL
			// Server gets scripts 17 and 18 queued from both places.
			if (configuration.Context.DatabaseVersion <= 15028 && sqlServer)
			{
				updateActions.Add(new MaintenanceScriptsAction("Maintenance.Optimization", 17, 18));
			}

			if (configuration.Context.DatabaseVersion < 15037 && (sqlServer || postgeSql))
			{
				updateActions.Add(new HiddenQueryAction("Setup.DropProcedure", StoredProcedures.ObjectHasLink.EnumToString(), postgeSql ? "integer,integer,integer,integer,integer[]" : ""));
				updateActions.Add(new CreateDatabaseObjectAction<StoredProcedures>(StoredProcedures.ObjectHasLink, @"Programmability.StoredProcedures", databaseEngine));
			}

			if (configuration.Context.DatabaseVersion < 15039)
			{
				updateActions.Add(new ConvertActionToCompanyLinkAction());
			}

			if (configuration.Context.DatabaseVersion < 15043)
			{
				updateActions.Add(new ImportAccessGroupsAction(configurationFolder, new Guid("0841691d-24b2-4003-94a6-d86ffe87867a")));
			}
		}

		/// <summary>
		/// Appends conversions that run after the reference imports, and only for existing
		/// databases. They are version-gated data fixes on signatures, hierarchies, processes,
		/// links and views, plus Oracle packages on every run and one SQL Server script.
		/// </summary>
		private static void AppendPostReferencesUpdateActions(SetupConfiguration configuration, SetupActionGroup actions)
		{
			bool sqlServer = configuration.Database.Platform == DatabaseServerType.SqlServer;
			bool postgeSql = configuration.Database.Platform == DatabaseServerType.PostgreSql;
			bool oracle = configuration.Database.Platform == DatabaseServerType.Oracle;

			if (configuration.Context.DatabaseVersion < 95)
			{
				// The signature update is a visible QueryAction with a caption, while the two
				// hierarchy updates are hidden queries.
				actions.Add(new QueryAction("Update.PostUpdateSignatures", Properties.Resources.UpdatingSignatures));

				actions.Add(new HiddenQueryAction("Update.PostUpdateUsersHierarchy"));
				actions.Add(new HiddenQueryAction("Update.PostUpdateNomenclatureHierarchy"));
			}

			if (configuration.Context.DatabaseVersion < 100)
			{
				actions.Add(new ConvertBomSectionsAction());
				actions.Add(new DeleteParameterGroupAction(new Guid("690aa86a-d116-44bd-9ab1-88a32ee009c9")));
				actions.Add(new DeleteParameterGroupAction(new Guid("81c9fae1-670d-4504-bbe1-4d4a69829329")));
			}

			if (configuration.Context.DatabaseVersion < 124)
			{
				// Default access is set for the registration journal and one more group given by
				// Guid.
				actions.Add(new SetDefaultParameterGroupAccessAction(SystemParameterGroups.RegistrationJournal));
				actions.Add(new SetDefaultParameterGroupAccessAction(new Guid("2158039e-d86d-44af-b384-761bc7f233fb")));
			}

			if (configuration.Context.DatabaseVersion < 145)
			{
				actions.Add(new ActivateSimpleHierarchyReferencesAction(Properties.Resources.TreeReferenceOptimization));
			}

			if (configuration.Context.DatabaseVersion < 157)
			{
				actions.Add(new UpdateProjectStylesColor());
			}

			// Example: true for 157 or 13005, false for 158 through 12999 and from 13006 up.
			if (CheckDbVersion13(configuration.Context.DatabaseVersion, 158, 13006))
			{
				actions.Add(new ConvertTPOrderAction());
			}

			if (configuration.Context.DatabaseVersion < 162)
			{
				actions.Add(new ConvertTPNumerationAction());
			}

			if (configuration.Context.DatabaseVersion < 14006)
			{
				actions.Add(new UpdateDefaultConfigurationLinksAction());
			}

			if (configuration.Context.DatabaseVersion < 14016)
			{
				actions.Add(new RenameClassObjectAction(new Guid("c17ed0b8-01b1-4cd9-b6e8-0327ba581ecd"), Properties.Resources.Calendar2010));
			}

			if (configuration.Context.DatabaseVersion < 14024)
			{
				actions.Add(new ConvertProcessActionsAction());

				actions.Add(new DeleteParameterGroupAction(new Guid("a4db6fd0-a4d1-4c5e-9972-895da45c288c")));
			}

			if (configuration.Context.DatabaseVersion < 14026)
			{
				actions.Add(new ConvertActionsReferenceAction());
			}

			if (configuration.Context.DatabaseVersion < 14055)
			{
				// One class Guid, two link Guids and an array of one Guid are passed to
				// ChangeLinkAction in the order given.
				actions.Add(new ChangeLinkAction(new Guid("454c9856-189f-4a53-a2d5-0691dc34c85e"), new Guid("6b18c3fc-7cd1-4ece-a526-cacad8101f09"), new Guid("9f22f919-09f8-416c-876c-c52f4fbb36cd"), new Guid[] { new Guid("dc1cf2a0-6c01-400d-9a42-9642b7496404") }));
			}

			if (configuration.Context.DatabaseVersion < 14088)
			{
				actions.Add(new ConvertProcessIsDebugParameterAction());
			}

			if (configuration.Context.DatabaseVersion < 14100)
			{
				actions.Add(new ConvertProcessWaitingAllExecutorsParameterAction());
			}

			// The visible attachment count is initialized only on SQL Server below 14104.
			if (configuration.Context.DatabaseVersion < 14104 && sqlServer)
			{
				actions.Add(new InitVisibleAttachmentCountAction());
			}

			if (configuration.Context.DatabaseVersion < 15000)
			{
				actions.Add(new ConvertNavigationPanelAction());
			}

			if (configuration.Context.DatabaseVersion < 15018)
			{
				actions.Add(new ConvertViewGuidFieldAction());
			}

			// On Oracle the packages are created here as well, after the reference conversions.
			if (oracle)
			{
				actions.Add(new CreateOraclePackages());
			}

			// Script 20 is queued for SQL Server below 15035 in this place as well as in the
			// schema helper.
			if (configuration.Context.DatabaseVersion < 15035 && sqlServer)
			{
				actions.Add(new MaintenanceScriptsAction("Maintenance.Optimization", 20));
			}
		}
	}
}
