/*
 * Builds, without running them, the ordered tree of setup actions that installs or updates the
 * DOCs server components and their database. CreateActions assembles the top-level group: service
 * stop and uninstall actions, saving of component settings, an optional mail attachment storage
 * change and registry marker, the database branch from CreateSetupDatabaseActions, admin account
 * setup and finally service creation. CreateSetupDatabaseActions chains backup, database creation,
 * schema work from CreateInitDatabaseActions, imports driven by the configuration file,
 * maintenance steps and, last, the database version update. Some work runs while the tree is
 * built: CreateInitDatabaseActions and the reference CheckExists checks query the database
 * directly. Context.DatabaseVersion, set to zero for a new or dropped database, steers most later
 * choices.
 */
using System;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using SelroLia.DOCs.ServerResources;
using SelroLia.DOCs.DatabaseToolkit;
using System.IO;
using SelroLia.DOCs.ServerSetup.Configuration;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseObjects.Queries.DatabaseObjects.UpdateHistory;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Identity;
using SelroLia.DOCs.Database.Sequences;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.Server.Common.Validators;
using System.Collections.Generic;
using SelroLia.DOCs.ServerSetup.Actions.Extensions;
using SelroLia.DOCs.ServerSetup.Actions.Diagnostics;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Logging.UpdatesLog;
using SelroLia.DOCs.Common.Log;
using Strings = SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.EventServiceConfig;
using SelroLia.DOCs.FileConversionServiceConfig;
using AppendModeOverride = SelroLia.DOCs.DatabaseObjects.Import.AppendModeOverride;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Stateless factory; every method only appends actions to groups passed in or returned, except
	/// for the database queries and static assignments noted inside.
	/// </summary>
	public static class ActionsFactory
	{
		/// <summary>
		/// Returns one group whose children run in the order they are added here, so the sequence
		/// of Add calls is the execution order. Lambdas capture configuration and the result group,
		/// so they read values as they are at run time, not at build time. The culture action is
		/// added first so that later actions run under it.
		/// </summary>
		public static SetupActionGroup CreateActions(SetupConfiguration configuration, DatabaseInfo databaseInfo, CommonLoggerCollection executeProcessLoggers)
		{
			var result = new SetupActionGroup(Strings.Texts.ServerComponentsSetup)
			{
				new DelegateAction(ProductConfiguration.SetCurrentThreadCulture)
			};

			// Called before any configuration.Context value is read below, including the
			// EditorModeOnly check.
			SetupConfigurationFactory.FillContext(configuration, databaseInfo);

			configuration.TraceConfiguration("Создание действий по установке/обновлению (CreateActions)");

			// In editor-only mode the group holds just the culture action and the save of the
			// setup configuration file; nothing is stopped, installed or touched in the database.
			if (configuration.Context.EditorModeOnly)
			{
				result.Add(new DelegateAction(() =>
				{
					// The third argument is passed as false; its effect is decided inside Save.
					SetupConfigurationFactory.Save(configuration, configuration.Context.SetupConfigurationFileName, false);
				},
				string.Format(Strings.Texts.SavingSetupConfiguration, configuration.Context.SetupConfigurationFileName)));

				return result;
			}

			// Guarantees a non-null Backup object, because CreateSetupDatabaseActions reads
			// Backup.BackupDatabase and Backup.GatherStatistics without checking for null.
			configuration.Backup ??= new BackupParameters();

			// Действия по остановке сервисов ДОКов
			result.Add(ServicesActionsFactory.CreateStopServicesActions());

			// Действия по удалению сервисов ДОКов
			result.Add(ServicesActionsFactory.CreateUninstallServicesActions(configuration));

			// Application server settings are saved only for a non-custom setup and when saving is
			// not disabled; the event service settings are nested here, so they are never saved on
			// their own without the application server branch.
			if (configuration.Switches.SetupApplicationServer && !configuration.Switches.IsCustomSetup && !configuration.Context.DisableSaveSettings)
			{
				result.Add(new DelegateAction(() =>
				{
					configuration.AppServerConfig.Save();
				}, Strings.Texts.SavingApplicationServer));

				if (configuration.Switches.SetupEventService)
				{
					result.Add(new DelegateAction(() =>
					{
						configuration.EventServerConfig.Save();
					}, Strings.Texts.SavingNotificationServer));
				}
			}

			// Unlike the other components, the file conversion service settings are saved even in
			// a custom setup.
			if (configuration.Switches.SetupFileConversionService && !configuration.Context.DisableSaveSettings)
			{
				result.Add(new DelegateAction(() =>
				{
					configuration.FileConversionServiceConfig.Save();
				}, Strings.Texts.SavingFileConversionService));
			}

			if (configuration.Switches.SetupFileServer && !configuration.Switches.IsCustomSetup && !configuration.Context.DisableSaveSettings)
			{
				result.Add(new DelegateAction(() =>
				{
					configuration.FileServerConfig.Save();
				}, Strings.Texts.SavingFileServer));
			}

			if (configuration.Switches.SetupCachingFileServer && !configuration.Switches.IsCustomSetup && !configuration.Context.DisableSaveSettings)
			{
				result.Add(new DelegateAction(() =>
				{
					configuration.CachingFileServerConfig.Save();
				}, Strings.Texts.SavingCachingFileServer));
			}

			// The storage change needs an existing database that is not being dropped and a
			// changed attachment storage setting. It gets its own connection-opening action right
			// before it.
			if (!configuration.Switches.IsCustomSetup &&
				configuration.Switches.SetupApplicationServer && configuration.Switches.SetupDatabase && !configuration.Switches.DropDatabase &&
				configuration.Context.SelectedDatabaseExists && configuration.Context.NeedToChangeMailAttachmentsStorage)
			{
				result.Add(new DelegateAction(() =>
				{
					// For Oracle the schema name doubles as the login, so DatabaseName and
					// DatabasePassword replace User and Password; the same pattern repeats at
					// every OpenConnection call in this file.
					result.OpenConnection(
						configuration.Database.Platform,
						configuration.Database.Server,
						configuration.Database.DatabaseName,
						configuration.Database.Platform != DatabaseServerType.Oracle ? configuration.Database.User : configuration.Database.DatabaseName,
						configuration.Database.Platform != DatabaseServerType.Oracle ? configuration.Database.Password : configuration.Database.DatabasePassword,
						configuration.Database.Port);
				}, Strings.Texts.OpeningConnection));

				result.Add(new ChangeMailAttachmentsStorageAction(
					configuration.AppServerConfig.SaveMailFileAttachmentsOnDisk,
					configuration.AppServerConfig.MailFileAttachmentsFolder,
					configuration.Context.OldMailAttachmentsFolderPath));
			}

			// The platform is checked here at build time and again inside the lambda at run time,
			// because the Win32 registry API is usable only on Windows.
			if (!string.IsNullOrEmpty(configuration.Context.RegistryKey) && RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && !configuration.Context.DisableSaveSettings)
			{
				result.Add(new DelegateAction(() =>
				{
					if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
						throw new NotSupportedException();

					// The ServerSetup subkey is appended to whatever path the context provides,
					// for example "HKEY_CURRENT_USER\Soft\App" becomes
					// "HKEY_CURRENT_USER\Soft\App\ServerSetup".
					string key = configuration.Context.RegistryKey + @"\" + "ServerSetup";

					// LocalMachine is the default hive; a key with no recognized hive prefix is
					// used as is under it.
					var hive = Microsoft.Win32.Registry.LocalMachine;
					// The textual hive prefix is stripped because CreateSubKey expects a path
					// relative to the chosen hive object.
					if (key.StartsWith(@"HKEY_LOCAL_MACHINE\"))
					{
						key = key.Replace(@"HKEY_LOCAL_MACHINE\", "");
					}
					else if (key.StartsWith(@"HKEY_CURRENT_USER"))
					{
						key = key.Replace(@"HKEY_CURRENT_USER\", "");
						hive = Microsoft.Win32.Registry.CurrentUser;
					}

					// CreateSubKey creates the key if it is missing; a null result is turned into
					// an exception naming the key, which fails this action.
					using (var registryKey = hive.CreateSubKey(key) ?? throw new InvalidOperationException($@"Error opening '{key}'"))
					{
						// The value is written as a DWORD under the name UpdateVersion.
						registryKey.SetValue("UpdateVersion", 2012, Microsoft.Win32.RegistryValueKind.DWord);
					}
				}, configuration.Context.RegistryKey));
			}

			// The database branch sits after settings saving and registry work and before admin
			// setup and service creation.
			if (configuration.Switches.SetupDatabase)
			{
				result.Add(CreateSetupDatabaseActions(configuration, databaseInfo, executeProcessLoggers));
			}

			if (!configuration.Switches.IsCustomSetup)
			{
				// One shared connection action serves both the admin account step and
				// RestoreSettings; RestoreSettings adds nothing else in this method.
				if (configuration.Switches.SetupAdminAccount || configuration.Switches.RestoreSettings)
				{
					result.Add(new DelegateAction(() =>
					{
						result.OpenConnection(
							configuration.Database.Platform,
							configuration.Database.Server,
							configuration.Database.DatabaseName,
							configuration.Database.Platform != DatabaseServerType.Oracle ? configuration.Database.User : configuration.Database.DatabaseName,
							configuration.Database.Platform != DatabaseServerType.Oracle ? configuration.Database.Password : configuration.Database.DatabasePassword,
							configuration.Database.Port);
					}, Strings.Texts.OpeningConnection));
				}

				if (configuration.Switches.SetupAdminAccount)
				{
					result.Add(new SetupAdminAccountAction(configuration.Switches.LinkAdmin, configuration.Context.AdminPassword));
				}
			}

			// Непосредственно создание сервисов ДОКов
			result.Add(ServicesActionsFactory.CreateServiceActions(configuration, databaseInfo));

			// Service creation was appended last, so services are created only after every
			// database step in the group.
			return result;
		}

		/// <summary>
		/// Builds the database branch in a fixed order: trace, backup, statistics, create or drop,
		/// schema init, client configurations, references, working pages, server events, logic,
		/// access rights, maintenance, and finally the history record and version update. It also
		/// rewrites configuration.Database.DatabaseFolder and Context.DatabaseVersion, which later
		/// factories read.
		/// </summary>
		private static SetupActionGroup CreateSetupDatabaseActions(SetupConfiguration configuration, DatabaseInfo databaseInfo, CommonLoggerCollection executeProcessLoggers)
		{
			var IsMicrosoftSql = configuration.Database.Platform == DatabaseServerType.SqlServer;
			var IsPostgres = configuration.Database.Platform == DatabaseServerType.PostgreSql;
			var IsOracle = configuration.Database.Platform == DatabaseServerType.Oracle;

			// Trailing backslashes are removed and null becomes empty, for example "D:\Data\\"
			// becomes "D:\Data".
			configuration.Database.DatabaseFolder = !string.IsNullOrEmpty(configuration.Database.DatabaseFolder) ?
				configuration.Database.DatabaseFolder.TrimEnd('\\') : string.Empty;

			// Оболочка для всего, что касается установки или обновления базы
			var actions = new SetupActionGroup(string.Empty);

			#region Trace initial db info
			#pragma warning disable CA2254 // Template should be a static expression
			// Trace output is written at build time, once, before any action runs.
			ActionsLogger.NLog.Info(string.Empty);

			ActionsLogger.NLog.Info("Сервер и база данных:");
			ActionsLogger.NLog.Info("Имя компьютера:                   '" + databaseInfo.MachineName + @"'");
			ActionsLogger.NLog.Info("Имя сервера:                      '" + databaseInfo.Server + @"'");
			ActionsLogger.NLog.Info("Локальный сервер:                 '" + databaseInfo.IsServerLocal.AsReadable() + @"'");
			ActionsLogger.NLog.Info($"Платформа:                        '{databaseInfo.Platform}'");

			ActionsLogger.NLog.Info(databaseInfo.ServerDetails);

			// For Oracle the user name identifies the schema, so it is logged as the database
			// name.
			var databaseName = !IsOracle ? databaseInfo.DatabaseName : databaseInfo.User;
			ActionsLogger.NLog.Info("База данных:                      '" + databaseName + @"'");
			ActionsLogger.NLog.Info($"Версия базы DOCs:                 '{databaseInfo.DatabaseVersion}'");
			ActionsLogger.NLog.Info($"Версия программы:                 '{databaseInfo.ProgramVersion}'");
			ActionsLogger.NLog.Info("\r\nБолее детальная информация:\r\n" + databaseInfo.DatabaseDetails);

			ActionsLogger.NLog.Info(string.Empty);
			#pragma warning restore CA2254 // Template should be a static expression
			#endregion

			// Runs immediately while building, not as an action.
			ServerSideCaches.RegisterKnownCaches();

			#region Архивная копия базы данных
			// Архивная копия базы данных, а также статистика
			if (configuration.Backup.BackupDatabase && databaseInfo.Exists && databaseInfo.IsBackupRestoreSupported)
			{
				// Backup happens only when requested, the database already exists and the platform
				// reports backup support.
				SetupActionGroup backupActionsGroup;

				// Бэкап для PostgreSQL выполняется по-другому
				if (((DatabaseEntityNameCreator)databaseInfo).DatabaseServer != DatabaseServerType.PostgreSql)
				{
					backupActionsGroup = new SetupActionGroup(Strings.Texts.BackupDatabase, true);
					backupActionsGroup.Add(new BackupDatabaseAction(configuration.Backup, databaseInfo, executeProcessLoggers));
				}
				else
				{
					backupActionsGroup = new SetupActionGroup(Strings.Texts.BackupDatabase, true);
					// On PostgreSQL the backup group first opens a connection on the outer group
					// and then closes it before the backup action itself runs.
					backupActionsGroup.Add(new DelegateAction(() =>
					{
						// Открытие подключения
						actions.OpenConnection(
							configuration.Database.Platform,
							configuration.Database.Server,
							configuration.Database.DatabaseName,
							configuration.Database.Platform != DatabaseServerType.Oracle ? configuration.Database.User : configuration.Database.DatabaseName,
							configuration.Database.Platform != DatabaseServerType.Oracle ? configuration.Database.Password : configuration.Database.DatabasePassword,
							configuration.Database.Port);
					}, Strings.Texts.OpeningConnection));
					backupActionsGroup.Add(new DelegateAction(() =>
					{
						//Закрытие подключения
						actions.CloseConnection();
					}, string.Empty));
					backupActionsGroup.Add(new BackupDatabaseAction(configuration.Backup, databaseInfo, executeProcessLoggers));
				}

				var backupFilesAndDatabaseActionGroup = backupActionsGroup;

				// Database files are copied only when the database is about to be dropped and the
				// server is on this machine; otherwise the group holds only the database backup.
				if (configuration.Switches.DropDatabase && databaseInfo.IsServerLocal)
				{
					// Если подключение производится к удалённой базе, то скопировать файлы базы на другую машину, мы не можем
					// Как вариант, можно было бы подсоединиться к базе на удалённой машине под видом клиента, создать там файл,
					// записать в него базу, а потом закрыть. Но это уже будет копия, а не бэкап!
					backupFilesAndDatabaseActionGroup.Add(new BackupFilesAction(configuration.Backup));
				}

				actions.Add(backupFilesAndDatabaseActionGroup);
			}
			#endregion Архивная копия базы данных

			// Statistics are gathered only on SQL Server and only for an existing database,
			// whether or not a backup was made.
			if (databaseInfo.Exists && configuration.Backup.GatherStatistics && IsMicrosoftSql)
			{
				actions.Add(new GatherStatisticsAction(configuration.Backup, databaseInfo));
			}

			// Создать или удалить базу
			if (IsMicrosoftSql)
			{
				// The drop flag is passed to the create action, which decides whether to recreate
				// an existing database; the compatibility level step follows it.
				actions.Add(new CreateSqlDatabaseAction(databaseInfo, configuration.Database.DatabaseFolder, configuration.Switches.DropDatabase));
				actions.Add(new SetDbCompatibilityLevelAction());
			}

			if (IsPostgres)
			{
				actions.Add(new CreatePostgreSqlDatabaseAction(databaseInfo, configuration.Database.DatabaseFolder, configuration.Switches.DropDatabase));
				actions.Add(new DelegateAction(() =>
				{
					// The pooling flag is copied at run time, after the PostgreSQL database
					// exists.
					PostgreSqlDatabaseGateway.AllowUsePooling = ConnectionPoolingOptions.UsePooling;
				}, string.Empty));
			}

			// Создать схему базы
			if (IsOracle)
			{
				actions.Add(new CreateOracleUserAction(databaseInfo, configuration.Database.DatabaseFolder, configuration.Switches.DropDatabase));
			}

			var fileName = configuration.Context.ConfigurationFilePath;
			// All file names from the configuration file are resolved relative to the folder that
			// holds it.
			var configurationsRoot = Path.GetDirectoryName(fileName);

			// Установить в версию 0, если создаём базу
			configuration.Context.DatabaseVersion = configuration.Switches.DropDatabase ? 0 : databaseInfo.DatabaseVersion;

			// DatabaseVersion has just been set to 0 when the database is dropped, otherwise to
			// the version read from the server; CreateInitDatabaseActions and every later check
			// rely on that value.
			CreateInitDatabaseActions(configuration, actions);

			// XML optimization is added only for a new database, after the create actions.
			if (configuration.Context.DatabaseVersion == 0 /* create new database */)
			{
				// Оптимизация XML-данных, если нужно
				MaintenanceActionsFactory.CreateXmlOptimizationActions(configuration, actions);
			}

			var configurationFile = ConfigurationFile.Load(fileName);

			// Настройки интерфейса точно создавать нужно всегда, поскольку это нужно для установщика!!
			#region Настройки интерфейса

			var clientConfigurationsGroup = new SetupActionGroup(configuration.Context.DatabaseVersion == 0 ? Strings.Texts.CreatingClientConfigurations : Strings.Texts.UpdatingClientConfigurations, true);
			// The same import action objects are added to both groups; the first group runs before
			// the reference imports and the second after them, so each selected file is imported
			// on both sides of the references.
			var clientConfigurationsGroup2 = new SetupActionGroup(configuration.Context.DatabaseVersion == 0 ? Strings.Texts.FinishCreateClientConfigurations : Strings.Texts.FinishUpdateClientConfigurations, true);

			foreach (var clientConfiguration in configurationFile.ClientConfigurations)
			{
				foreach (var config in clientConfiguration)
				{
					// Configuration entries are matched to the file's entries only by Caption;
					// with duplicate captions the first one wins.
					var configEx = configuration.Configurations.FirstOrDefault(c => c.Caption == config.Caption);

					// A file is imported if its configuration is included and either not yet
					// installed, marked as next version, or newer than the program version.
					// Example: file version "5.2" against program 5.1 is imported, "5.1" is not. A
					// version string that is not "_NextVersion_" and cannot be parsed makes new
					// Version throw while building.
					if (configEx?.Included == true &&
						(!configEx.Installed || clientConfiguration.Version == "_NextVersion_" || new Version(clientConfiguration.Version) > databaseInfo.ProgramVersion))
					{
						var action = new ImportClientConfigurationsAction(Path.Combine(configurationsRoot, clientConfiguration.FileName));

						clientConfigurationsGroup.Add(action);
						clientConfigurationsGroup2.Add(action);
					}
				}
			}

			// Empty groups are skipped so no empty stage appears in the run.
			if (!clientConfigurationsGroup.IsEmpty)
			{
				actions.Add(clientConfigurationsGroup);
			}

			#endregion

			#region Седстаочные объекты

			// Collects the second-stage imports of references with loops so they can run after all
			// first-stage imports.
			var importReferencesActions = new List<ImportReferencesAction>();

			var importReferencesMainGroup = new SetupActionGroup(Strings.Texts.ImportingReferences);

			// One folder list, one external data container and one provider holder are shared by
			// every import action, so data gathered by earlier imports is visible to later ones.
			var addedFolders = new List<ReferenceFolder>();

			var externalDataContainer = new ExternalDataContainer();

			// True for versions below 119 and for exactly 124; it is cleared after its first use
			// so the users parameter-group access reset is queued at most once.
			var resetTabOrders = configuration.Context.DatabaseVersion < 119 || configuration.Context.DatabaseVersion == 124;

			// Checked-out references are looked up now, and only when the existing database is
			// kept.
			var undoCheckOutReferences = !configuration.Switches.DropDatabase && configuration.DatabaseExists() ?
				UndoCheckOutReferencesHelper.GetUndoCheckOutReferences(databaseInfo) : null;

			if (undoCheckOutReferences != null && undoCheckOutReferences.Count > 0)
			{
				importReferencesMainGroup.Add(new UndoCheckOutAction(undoCheckOutReferences));
			}

			// For an existing database above this version the storages are updated before the
			// imports; for a new database they are updated right after the Files reference import.
			if (!configuration.Switches.IsCustomSetup && configuration.Context.DatabaseVersion > 14112)
			{
				actions.Add(new UpdateFileReferenceStoragesAction(configuration.FileReferenceStorages));
			}

			var destinationProvidersHolder = new DestinationFileProvidersHolder();

			// Импортируем все справочники
			foreach (var referenceInfo in configurationFile.References)
			{
				// A reference marked updateOnly is skipped entirely in this loop.
				var updateOnly = false;

				// For a new database the flag comes straight from the configuration file.
				if (configuration.Context.DatabaseVersion == 0 /* create new database */)
				{
					updateOnly = referenceInfo.UpdateOnly;
				}
				else if (!referenceInfo.CheckExists.IsNullOrEmpty())
				{
					// A temporary connection with a 600 timeout argument is opened per reference
					// that has CheckExists items and disposed after the checks.
					using (var database = DatabaseGateway.Create(configuration.Database.Platform, configuration.Database.Server,
						configuration.Database.Platform == DatabaseServerType.Oracle ? configuration.Database.DatabaseName : configuration.Database.User,
						configuration.Database.Platform == DatabaseServerType.Oracle ? configuration.Database.DatabasePassword : configuration.Database.Password,
						configuration.Database.DatabaseName, configuration.Database.Port, 600))
					{
						foreach (var checkExistedItem in referenceInfo.CheckExists)
						{
							// Any item whose version is not newer than the program and whose
							// object is missing turns the reference into update-only. Example:
							// item "3.0" with program 3.2 and an absent parameter group sets
							// updateOnly and stops checking.
							if (databaseInfo.ProgramVersion >= new Version(checkExistedItem.Version) && !Exists(checkExistedItem, database))
							{
								updateOnly = true;
								break;
							}
						}
					}
				}

				if (!updateOnly)
				{
					// Only the first entry with a matching configuration is handled: entries
					// without a match are skipped and the break at the end exits after the first
					// match.
					foreach (var config in referenceInfo)
					{
						var configEx = configuration.Configurations.FirstOrDefault(c => c.Caption == config.Caption);

						if (configEx == null)
						{
							continue;
						}

						// The version rule is the same one used for client configurations.
						if (configEx.Included)
						{
							if (!configEx.Installed || referenceInfo.Version == "_NextVersion_" || new Version(referenceInfo.Version) > databaseInfo.ProgramVersion)
							{
								// For an existing database below 137 a hidden query runs before
								// the Workflow reference import.
								if (referenceInfo.Special == SpecialReference.Workflow && configuration.Context.DatabaseVersion > 0 && configuration.Context.DatabaseVersion < 137)
								{
									importReferencesMainGroup.Add(new HiddenQueryAction("Setup.Nomenclature", SqlValidatorMode.None));
								}

								// Перед импортом проверяем, что оно не устарело!
								AppendModeOverride appendOverride = AppendModeOverride.None;

								// Force-delete and force-update rules apply only to existing
								// databases; a new database is created without them.
								if (configuration.Context.DatabaseVersion > 0)
								{
									foreach (var forceDelete in referenceInfo.ForceDelete)
									{
										// Each listed object newer than the program version, or
										// marked as next version, gets its own delete action
										// before the import.
										if (forceDelete.Version == "_NextVersion_" || new Version(forceDelete.Version) > databaseInfo.ProgramVersion)
										{
											importReferencesMainGroup.Add(new DeleteSystemObjectAction(forceDelete));
										}
									}

									foreach (var forceUpdate in referenceInfo.ForceUpdate)
									{
										// Here the rule also fires when the configuration is not
										// installed yet.
										if (forceUpdate.Version == "_NextVersion_" || databaseInfo.ProgramVersion < new Version(forceUpdate.Version) || !configEx.Installed)
										{
											// Override flags from every matching rule are combined
											// with bitwise OR, so one import can carry several
											// overrides.
											appendOverride |= (AppendModeOverride)forceUpdate.AppendOverride;
										}
									}
								}

								var fileNameString = Path.Combine(configurationsRoot, referenceInfo.FileName);
								// Either the command-line switch or the configuration file can
								// force overriding user-defined accesses.
								var overrideUserDefinedAccesses = configuration.Switches.OverrideUserDefinedAccesses || configuration.ConfigurationFile.IsOverrideUserDefinedAccesses;

								// A reference with loops is imported first in FirstStage mode;
								// others use None.
								var importReferencesAction = new ImportReferencesAction(
									fileNameString,
									referenceInfo.Special,
									referenceInfo.HasLoops ? SetupLoopMode.FirstStage : SetupLoopMode.None,
									appendOverride,
									addedFolders,
									externalDataContainer,
									configuration.Context.DatabaseVersion,
									configuration.Context.IgnoreNomenclatureErrors,
									overrideUserDefinedAccesses,
									destinationProvidersHolder,
									configuration.ConfigurationFile.IsOverrideUserData);

								importReferencesMainGroup.Add(importReferencesAction);

								// Both follow-up actions run only on a new database and directly
								// after their reference import.
								if (referenceInfo.Special == SpecialReference.Files && configuration.Context.DatabaseVersion == 0)
								{
									importReferencesMainGroup.Add(new UpdateFileReferenceStoragesAction(configuration.FileReferenceStorages));
								}

								if (referenceInfo.Special == SpecialReference.NavigationPanel && configuration.Context.DatabaseVersion == 0)
								{
									importReferencesMainGroup.Add(new SetNavigationPanelObjectsAccessAction());
								}

								// Создание таблиц для справочника "Маршруты по спецификации"
								if (referenceInfo.Special == SpecialReference.ProductsStructuresExclusions)
								{
									if (configuration.Context.DatabaseVersion > 0 && configuration.Context.DatabaseVersion < 137)
									{
										importReferencesMainGroup.Add(new HiddenQueryAction("Setup.ProductsStructuresExclusions", SqlValidatorMode.None));
									}

									// The table action skips creation when the table exists, so it
									// can run on both new and updated databases.
									importReferencesMainGroup.Add(new CreateSystemTableAction("ProductsStructuresExclusions") { SkipCreationIfExists = true });
								}

								// Конвертация данных для xml-бота (workflow to base 64)
								if (referenceInfo.Special == SpecialReference.Robots && configuration.Context.DatabaseVersion > 0 &&
									configuration.Context.DatabaseVersion < 139)
								{
									// Conversion runs only for existing databases below 139, right
									// after the Robots import.
									importReferencesMainGroup.Add(new ConvertWorkflowAction());
								}

								// The second stage keeps a link to its first-stage action through
								// UpdateLoopFirstStageAction and is queued in
								// importReferencesActions instead of the main group.
								if (referenceInfo.HasLoops)
								{
									// Ссылки с циклом импортируем два раза (сначала без, затем с) разрывом циклов, это и есть причина наличия данной части кода
									var importReferencesAction2 = new ImportReferencesAction(fileNameString, referenceInfo.Special, SetupLoopMode.SecondStage, appendOverride,
										addedFolders, externalDataContainer, configuration.Context.DatabaseVersion, configuration.Context.IgnoreNomenclatureErrors,
										overrideUserDefinedAccesses, destinationProvidersHolder, configuration.ConfigurationFile.IsOverrideUserData)
										{ UpdateLoopFirstStageAction = importReferencesAction };

									importReferencesActions.Add(importReferencesAction2);
								}

								if (configuration.Context.DatabaseVersion > 0)
								{
									// ForceSet values use the same version rule and run after the
									// import of their reference.
									foreach (var forceUpdate in referenceInfo.ForceSet)
									{
										if (forceUpdate.Version == "_NextVersion_" || new Version(forceUpdate.Version) > databaseInfo.ProgramVersion)
										{
											importReferencesMainGroup.Add(new SetSystemObjectPropertyValueAction(forceUpdate));
										}
									}
								}
							}
						}

						// Reached for any matched configuration, even an excluded one, so the
						// reset can be queued before any import.
						if (resetTabOrders)
						{
							importReferencesMainGroup.Add(new SetDefaultParameterGroupAccessAction(SystemParameterGroups.Users));

							resetTabOrders = false;
						}

						break;
					}
				}
			}

			// Second-stage imports are appended in the order their references appeared, after all
			// first-stage imports.
			importReferencesActions.ForEach(importReferencesMainGroup.Add);

			// External data update and saving the included captions are added only when some
			// reference work was queued.
			if (!importReferencesMainGroup.IsEmpty)
			{
				importReferencesMainGroup.Add(new UpdateExternalDataAction(externalDataContainer, configuration.ConfigurationFile.IsOverrideUserData));
				// Captions are selected when the action is created, from the included
				// configurations at build time.
				importReferencesMainGroup.Add(new SaveConfigurationsAction(configuration.Configurations.Where(c => c.Included).Select(c => c.Caption)));
				actions.Add(importReferencesMainGroup);
			}

			if (!clientConfigurationsGroup2.IsEmpty)
			{
				actions.Add(clientConfigurationsGroup2);
			}
			#endregion

			#region Рабочие страницы

			// Working pages use the same include and version rule, importing each matching file
			// once per matching entry.
			var workingPagesGroup = new SetupActionGroup(configuration.Context.DatabaseVersion == 0 ? Strings.Texts.CreatingWorkingPages : Strings.Texts.UpdatingWorkingPages, true);

			foreach (var workingPage in configurationFile.WorkingPages)
			{
				foreach (var config in workingPage)
				{
					var configEx = configuration.Configurations.FirstOrDefault(c => c.Caption == config.Caption);

					if (configEx?.Included == true &&
						(!configEx.Installed || workingPage.Version == "_NextVersion_" || new Version(workingPage.Version) > databaseInfo.ProgramVersion))
					{
						var fileNameString = Path.Combine(configurationsRoot, workingPage.FileName);

						workingPagesGroup.Add(new ImportWorkingPageAction(fileNameString));
					}
				}
			}

			if (!workingPagesGroup.IsEmpty)
			{
				actions.Add(workingPagesGroup);
			}

			#endregion

			#region Серверные события

			// Server events follow the same rule as working pages.
			var serverEventsGroup = new SetupActionGroup(configuration.Context.DatabaseVersion == 0 ? Strings.Texts.CreatingServerEvents : Strings.Texts.UpdatingServerEvents, true);

			foreach (var serverEvent in configurationFile.ServerEvents)
			{
				foreach (var config in serverEvent)
				{
					var configEx = configuration.Configurations.FirstOrDefault(c => c.Caption == config.Caption);

					if (configEx?.Included == true &&
						(!configEx.Installed || serverEvent.Version == "_NextVersion_" || new Version(serverEvent.Version) > databaseInfo.ProgramVersion))
					{
						var fileNameString = Path.Combine(configurationsRoot, serverEvent.FileName);

						serverEventsGroup.Add(new ImportServerEventAction(fileNameString));
					}
				}
			}

			if (!serverEventsGroup.IsEmpty)
			{
				actions.Add(serverEventsGroup);
			}
			#endregion

			// Пользователи и объекты для сервиса конвертации файлов
			if (configuration.Switches.SetupFileConversionService)
			{
				// The conversion service user and instance object are created only when that
				// service is being set up.
				actions.Add(new CreateUserForFileConversionServiceAction(configuration.FileConversionServiceConfig));
				actions.Add(new CreateConversionServiceInstanceObjectAction(configuration.FileConversionServiceConfig));
			}

			#region Oracle
			// Oracle logic and the program version update come before system access defaults or
			// post-reference actions; the existing comment notes that libraries must be updated
			// first.
			SystemLogicActionsFactory.CreateOracleLogicActions(configuration, actions);
			#endregion

			// Обновить версию программы
			SystemLogicActionsFactory.CreateUpdateProgramVersionActions(configuration, actions, false);

			// До данного действия необходимо обновить библиотеки, иначе возможно исключение NullReferenceException при rebuild'е хранимки
			if (configuration.Context.DatabaseVersion == 0)
			{
				actions.Add(new SetDefaultSystemAccessAction());
			}
			else
			{
				// Создать дополнительные объекты
				ActionsUpdateDatabaseFactoryPostReferencesUpdateActions.AppendPostReferencesUpdateActions(configuration, actions);
			}

			// Runs on every database after the version-dependent branch.
			actions.Add(new CleanUpMissedClassGroupsAction());
			
			// The job is removed only on SQL Server databases below version 152.
			if (configuration.Context.DatabaseVersion < 152 & IsMicrosoftSql)
			{
				actions.Add(new DeleteSqlServerJobAction(databaseInfo.Server, databaseInfo.User, databaseInfo.Password));
			}

			// Контрольные суммы, статистика, карта диска, индексы
			AccessRightsActionsFactory.AddPostgreARFunctionActions(configuration, actions);
			// Required maintenance follows the Postgres access-rights function actions.
			MaintenanceActionsFactory.AddRequiredMaintenanceActions(configuration, actions);

			#region Создание вспомогательных функций SQL, Oracle, PostgreSQL

			if (IsMicrosoftSql || IsPostgres)
			{
				// В связи с тем, что хранимые процедуры для sql и postgresql заменяются одним запросом с INTO
				// То DROP FUNCTION/PROCEDURE теперь не будет удалять процедуру таким же методом как и раньше
				// Т.е процедура пересоздается всегда в независимомости от её текущего состояния.
				// Так что &DROP для процедур/функций теперь будет работать в обоих случаях.
				AccessRightsActionsFactory.DeleteARFunctionActions(configuration, actions);
				// Each delete is immediately followed by its create, so functions and procedures
				// are always recreated.
				AccessRightsActionsFactory.CreateARFunctionActions(configuration, actions);

				AccessRightsActionsFactory.DeleteARCProcedureActions(configuration, actions);
				AccessRightsActionsFactory.CreateARCProcedureActions(configuration, actions);
			}
			else
			{
				// Hack: Для Oracle обновляем как минимум стадии
				actions.Add(new CreateOraclePackages(true));
			}
			#endregion

			// Runs after the access-rights functions, procedures or Oracle packages are in place.
			actions.Add(new FixAccessGroupsAction());

			// Оптимизация индексов
			if (SqlDatabaseGateway.AllowDisableInefficientIndexes)
			{
				// This static flag is read at build time, not when the action runs.
				actions.Add(new DisableInefficentIndexesAction());
			}

			// Оптимизация кэша прав доступа
			if (configuration.Switches.RefreshAccesses)
			{
				// Полное обновление кэша
				actions.Add(new RefreshAccessRightsCache());
			}
			else
			{
				// Обновление только тех стадий, в которых есть ошибки доступа
				actions.Add(new RefreshStagesAccesses(Strings.Texts.RefreshingStagesAccesses));
			}

			// Создание недостающих индексов AccessRightsCache
			// Для 17.2 и более старых версий разных
			// Нельзя использовать generic options поскольку хотим работать в разных базах
			// При этом merge из скриптов не сработает
			if (configuration.Context.DatabaseVersion < 180001008)
				AddActualizeAccessRightsCacheIndexesActions.Add(actions, false);

			// Added after the access cache refresh and any index actualization.
			actions.Add(new RefreshUsersAccessLevelsAction());

			#region Поддержка функционала и ссылок

			AccessRightsActionsFactory.SetMandatorySupportInReferences(actions);
			AccessRightsActionsFactory.SetCredentialsSupportInReferences(actions);

			#endregion

			#region Серверные обработчики событий

			// Special logic handlers follow the mandatory and credentials support settings.
			SystemLogicActionsFactory.CreateSpecialLogicActions(configuration, actions);

			#endregion Серверные обработчики событий

			// добавляем генератор при апдейте только в том случае если нет нашего генератора, обновление версии не обязательно.
			if (0 < configuration.Context.DatabaseVersion && configuration.Context.DatabaseVersion < 170200034)
			{
				// The sequences action is added only for existing databases between 0 and
				// 170200034, both excluded.
				actions.Add(new AddObjectIdsSequencesAction());
			}

			// The success history record and the version update are the last two steps, so they
			// are queued after every other database action.
			actions.Add(new CleanUpOracleTempTables());

			// Создать обновление истории, что обновление версии было успешным
			actions.Add(new AddUpdateHistorySuccessAction());

			#region Обновить версию базы

			SystemLogicActionsFactory.CreateUpdateDatabaseVersionActions(configuration, actions, false);

			#endregion

			return actions;
		}

		/// <summary>
		/// Queues template actions, then the create or update actions, and records the start of the
		/// operation in the update history. For an existing database it writes to the database
		/// immediately, before any action runs; it also sets the static
		/// UpdateHistoryRecord.InitilalVersion.
		/// </summary>
		private static void CreateInitDatabaseActions(SetupConfiguration configuration, SetupActionGroup actions)
		{
			MaintenanceActionsFactory.CreateTemplateActions(actions);

			SetupActionGroup updateDatabaseActions;

			// EventTime is taken in UTC when the tree is built, not when actions run.
			var updateInfo = new UpdateHistoryRecord { EventTime = DateTime.UtcNow };

			var updateHistoryAdded = false;

			var createDatabase = configuration.Context.DatabaseVersion == 0;

			#region Добавление новой записи в таблицу 97 (информации об особенностях обновления от версии к версии)

			if (createDatabase)
			{
				// For a new database no history table can be checked yet, so the start record is
				// always queued as an action.
				updateDatabaseActions = ActionsCreateDatabaseFactory.GenerateCreateDatabaseActions(configuration);

				updateInfo.EventType = UpdatesLogEventType.CreateStart;

				updateInfo.Comment = string.Format(Strings.Texts.CreatingDataBase, configuration.Database.DatabaseName);
			}
			else
			{
				// The connection and session are opened now, during building, and disposed as soon
				// as the start record is written.
				using (var masterDatabase = DatabaseGateway.CreateDefaultGateway(false))
				{
					var updateHistoryTable = SystemTables.UpdatesHistory.EnumToString();

					using (var sqlSession = new DatabaseSession(masterDatabase))
					{
						// If the history table is missing, the start record is later queued as an
						// action instead of inserted here.
						updateHistoryAdded = TableExistCache.Instance.CheckTableExists(masterDatabase, SystemTables.UpdatesHistory);

						updateInfo.PrevDBVersion = configuration.Context.DatabaseVersion.ToString();
						updateInfo.EventType = UpdatesLogEventType.UpdateStart;
						updateInfo.Comment = string.Format(Strings.Texts.UpdatingDatabase, configuration.Database.DatabaseName);

						if (updateHistoryAdded)
						{
							var tableInfo = DatabaseTablesToolkit.ReadTableInfo(masterDatabase, updateHistoryTable);

							// Only the first identity field is used when resetting the counter.
							var fieldInfo = tableInfo.Fields.Where(x => x.Identity).FirstOrDefault();

							// восстановление счетчика identity, если таблица обладает соответствующими полями для данного механизма DOCs.
							// т.е. поля с типом Identity или Sequence.
							if (fieldInfo != null && string.IsNullOrEmpty(tableInfo.SequenceName) && masterDatabase.DatabaseServer == DatabaseServerType.SqlServer)
							{
								// On SQL Server without a sequence name the identity counter is
								// reset; otherwise, where sequences are supported, the named
								// sequence is reset.
								IdentityManager.ResetIdentity(masterDatabase, updateHistoryTable, fieldInfo.Name);
							}
							else if (masterDatabase.Features.IsSupported_Sequences)
							{
								SequencesManager.ResetSequence(masterDatabase, tableInfo.SequenceName);
							}

							// The start record is inserted directly inside the session, which is
							// committed just below.
							InsertUpdateHistoryRecordBuilder.BuildInsertQuery(
								masterDatabase, updateInfo).ExecuteNonQuery();
						}

						sqlSession.Commit();
					}
				}

				// Если версия действительно более новая - создать действия по созданию диагностического отчета о процессе рассчёта расчётных таблиц (97-ой таблицы).
				if (configuration.Context.DatabaseVersion > 0)
				{
					// Non-positive versions get no diagnostics action even on this update branch.
					CreateDiagnosticAction(configuration, actions);
				}
				// Update actions are generated after the diagnostics action was queued, so
				// diagnostics run first.
				updateDatabaseActions = ActionsUpdateDatabaseFactory.GenerateUpdateDatabaseActions(configuration);
			}

			if (!updateDatabaseActions.IsEmpty)
			{
				actions.Add(updateDatabaseActions);
			}
			#endregion

			// Queued when creating, or when the history table did not exist and nothing was
			// inserted here.
			if (createDatabase || !updateHistoryAdded)
			{
				actions.Add(new AddUpdateHistoryRecordAction(updateInfo));
			}

			// Stores the start record in a static property, which is shared for this process.
			UpdateHistoryRecord.InitilalVersion = updateInfo;
		}

		/// <summary>
		/// Создать действия по проведению диагностики.
		/// </summary>
		/// <param name="configuration">Конфигурация установки.</param>
		/// <param name="actions">Действия по установке.</param>
		private static void CreateDiagnosticAction(SetupConfiguration configuration, SetupActionGroup actions)
		{
			// Diagnostics are skipped unless the switch is set.
			if(configuration.Switches.MakeDatabaseDiagnostics == false)
			{
				return;
			}

			actions.Add(new DiagnosticsSetupAction(configuration));
		}

		/// <summary>
		/// Only ParameterGroup checks are supported; any other type returns false, which counts as
		/// missing and can mark a reference update-only.
		/// </summary>
		private static bool Exists(CheckExistsInfo info, DatabaseGateway database)
		{
			switch (info.Type)
			{
				case CheckExistsObjectType.ParameterGroup:
				{
					// The group is looked up by its GUID; a null result means it is missing.
					return new ParameterGroupsGateway(database).GetParameterGroup(info.GroupGuid, true) != null;
				}
			}

			return false;
		}
	}
}
