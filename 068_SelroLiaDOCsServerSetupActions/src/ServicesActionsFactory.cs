/*
 * Builds the setup action groups that install, uninstall, start and stop the product's services,
 * choosing sc on Windows, or systemctl or rm elsewhere. CreateServiceActions first checks that the
 * service account can write to the backup folder, then adds an install group followed by a start
 * group. Install actions are queued only for services that are missing or flagged for reinstall,
 * and each start action looks its service up when it runs. On Windows, dependency lists for the
 * application server and event service come from GetServiceDependencies, which reads the saved
 * server configuration and the installed services.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.ServiceProcess;
using SelroLia.DOCs.CachingFileServerConfig;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Enums;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.Helpers.Linux;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.DatabaseToolkit.Helpers.DirectoryServices;
using SelroLia.DOCs.EventServiceConfig;
using SelroLia.DOCs.FileConversionServiceConfig;
using SelroLia.DOCs.FileServerConfig;
using SelroLia.DOCs.ServerConfig;
using SelroLia.DOCs.ServerSetup.Actions;
using SelroLia.DOCs.ServerSetup.Actions.Extensions;
using SelroLia.DOCs.ServerSetup.Actions.Setup.ActionsFactory;
using Strings = SelroLia.DOCs.ServerResources.Strings;
using ServiceStartMode = SelroLia.DOCs.Common.Enums.ServiceStartMode;
using ServiceAccount = SelroLia.DOCs.Common.Enums.ServiceAccount;
using UserAccount = SelroLia.DOCs.DatabaseToolkit.Helpers.DirectoryServices.UserAccount;
using DirectoryServices = SelroLia.DOCs.DatabaseToolkit.Helpers.DirectoryServices.DirectoryServices;
using FileSystemAccessRights = SelroLia.DOCs.DatabaseToolkit.Helpers.DirectoryServices.FileSystemAccessRights;
using ServerConfiguration = SelroLia.DOCs.ServerConfig.ServerConfiguration;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	internal static class ServicesActionsFactory
	{
		/// <summary>
		/// Arguments for sc that set a service's description: {0} is the service name and {1} the
		/// description text, both quoted so that values with spaces stay single arguments.
		/// </summary>
		private const string _descriptionCommand = "description \"{0}\" \"{1}\"";
		/// <summary>
		/// Executables run through SystemCommandAction: sc on Windows, systemctl for installs on
		/// other platforms, and rm for removals there; the arguments come from
		/// ServiceCommandBuilder.
		/// </summary>
		private const string _serviceUtil = "sc";
		private const string _linuxServiceUtil = "systemctl";
		private const string _linuxServiceDelete = "rm";
		
		/// <summary>
		/// Создаёт действия, относящиеся к сервисам
		/// </summary>
		internal static SetupActionGroup CreateServiceActions(SetupConfiguration configuration, DatabaseInfo databaseInfo)
		{
			SetupActionGroup actions = new(Strings.Texts.ServicesConfiguration);
			
			ServiceAuthorizationSettings setting = new ()
			{
				// В случае с сервером приложений параметры берутся из настроек сервера приложений
				AccountType = configuration.AppServerConfig.AuthorizationSettings.AccountType
			};
			// A User account passes on the configured name and password, while a built-in account
			// gets an empty name and a null password, so ImpersonateAccount receives no
			// credentials for it.
			if (setting.AccountType == ServiceAccount.User)
            {
				setting.UserName = configuration.AppServerConfig.AuthorizationSettings.UserName;
				setting.Password = configuration.AppServerConfig.AuthorizationSettings.Password;
            }
            else
            {
				setting.UserName = string.Empty;
				setting.Password = null;
            }

			// Windows accounts and folder ACLs exist only on Windows (as in ImpersonateAccountImitation):
			// elsewhere no account is looked up and the backup-folder check below is skipped.
			UserAccount account = !RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? null :
				DirectoryServices.ImpersonateAccount((System.ServiceProcess.ServiceAccount)setting.AccountType, setting.UserName, setting.Password);

			// Архивация базы данных выполняется сервером базы данных, если сервер приложений установлен на той же машине,
			// значит сервер БД имеет доступ к папке для резервного архива. Проверка актуальна только для локального сервера БД,
			// т.к. сервер БД уже установлен на локальной машине.
			if (configuration.Switches.SetupDatabase && databaseInfo.IsServerLocal && account != null)
			{
				// Creating the folder may fail, for example on a bad path or missing rights; the
				// error is only logged, and the write-access check below then decides whether
				// setup stops.
				try
				{
					Directory.CreateDirectory(configuration.Backup.Path);
				}
				catch (Exception ex)
				{
					ActionsLogger.NLog.Error(ex);
				}

				// Throwing here ends CreateServiceActions before any install or start action is
				// added; the message names the account by UserName, falling back to the NTAccount
				// value when UserName is null.
				if (!FileSystemAccessRights.HasWriteAccess(configuration.Backup.Path, account))
				{
					throw new UnauthorizedAccessException(
						string.Format(Strings.Texts.AccessDeniedBackup, account.UserName ?? account.Account.Value, configuration.Backup.Path));
				}
			}
			
			// The install group is added before the start group; each start action looks its
			// service up when it runs and throws ServiceNotFoundError if the service is absent.
			actions.Add(CreateInstallServicesActions(configuration));
			actions.Add(CreateStartServicesActions(configuration));

			return actions;
		}

		/// <summary>
		/// Имитация получения учётной записи для проверки доступа
		/// </summary>
		private static void ImpersonateAccountImitation(SetupConfiguration configuration, DatabaseInfo databaseInfo, SetupActionGroup actions)
		{
			// Off Windows there are no SIDs or folder ACLs, so the method returns without checking
			// anything.
			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				return;
			}

			// Builds an account for the built-in LocalSystem identity by translating its
			// well-known SID to an NTAccount; a null translation result ends the method without a
			// check.
			System.Security.Principal.SecurityIdentifier sid =
				new System.Security.Principal.SecurityIdentifier(
					WellKnownSidType.LocalSystemSid, null);
			string domain = Environment.MachineName;
			System.Security.Principal.NTAccount principal =
				sid.Translate(typeof(System.Security.Principal.NTAccount)) as
					System.Security.Principal.NTAccount;
			if (principal == null)
			{
				return;
			}

            // This account object, with its SID, translated name and the machine name as domain,
            // is what FileSystemAccessRights.HasWriteAccess receives below.
            UserAccount account = new UserAccount
			{
				SID = sid,
				Domain = domain,
				UserName = principal?.Value,
				Account = principal,
				IsDomainUser = !string.Equals(Environment.MachineName, domain, StringComparison.OrdinalIgnoreCase)
			};

			// Архивация базы данных выполняется сервером базы данных, если сервер приложений установлен на той же машине,
			// значит сервер БД имеет доступ к папке для резервного архива. Проверка актуальна только для локального сервера БД,
			// т.к. сервер БД уже установлен на локальной машине.
			if (configuration.Switches.SetupDatabase && databaseInfo.IsServerLocal && account != null)
			{
				// This is the same backup-folder check as in CreateServiceActions, but made for
				// LocalSystem; a failed CreateDirectory is logged and the access check still runs.
				try
				{
					Directory.CreateDirectory(configuration.Backup.Path);
				}
				catch (Exception ex)
				{
					ActionsLogger.NLog.Error(ex);
				}

				if (!FileSystemAccessRights.HasWriteAccess(configuration.Backup.Path, account))
				{
					throw new UnauthorizedAccessException(
						string.Format(Strings.Texts.AccessDeniedBackup, account.UserName, configuration.Backup.Path));
				}
			}
		}

		/// <summary>
		/// Формирует список зависимостей для службы сервера приложений, таких как "OracleServiceORCL", "MSSQL$SQLEXPRESS"
		/// </summary>
		private static string GetServiceDependencies(SetupConfiguration configuration, bool isApplicationServerService)
		{
			List<string> dependencyList = new List<string>();

			// The database server address is read from the saved server configuration, while the
			// platform comes from the setup configuration passed in.
			ServerConfiguration serverConfiguration = new ServerConfiguration();
			serverConfiguration.Load();

			bool isLocalServerConnection = true;

			// The address is split at '\' or '/' into host and instance, and any ':port' is cut
			// from the host, which is lowered for comparison. Example: 'MyHost:1433\SQLEXPRESS'
			// gives host 'myhost' and instance 'SQLEXPRESS'.
			string[] serverParts = serverConfiguration.Server.Split('\\', '/');
			serverParts[0] = serverParts[0].Split(':')[0].ToLower();
			
			if (serverParts.Length == 0)
            {
				return null;
            }

			// Only '.', 'local', 'localhost' or this machine's name count as local; any other host
			// means the database runs elsewhere.
			if (!new[] { ".", "local", "localhost", Environment.MachineName.ToLower() }.Contains(serverParts[0]))
			{
				isLocalServerConnection = false;
			}

			string databaseServiceDependency = null;
			string databaseServiceListenerDependency = null;

			switch (configuration.Database.Platform)
			{
				case DatabaseServerType.SqlServer:
					// A named instance maps to 'MSSQL$' plus the last address part, e.g.
					// 'MSSQL$SQLEXPRESS'; a bare host maps to the default instance service
					// 'MSSQLSERVER'.
					databaseServiceDependency = serverParts.Length > 1 ? "MSSQL$" + serverParts[serverParts.Length - 1] : "MSSQLSERVER";
					break;
					
				case DatabaseServerType.Oracle:
					// Each Oracle home found overwrites both names. The last server home supplies
					// 'OracleService' plus its SID, and the last home of any kind supplies
					// 'Oracle' plus its home name plus 'TNSListener'.
					foreach (OracleClientHome home in OracleHomesFinder.FindOracleHomes(true))
					{
						if (home is OracleServerHome sHome)
						{
							databaseServiceDependency = "OracleService" + sHome.SID;
						}

						if (home != null)
						{
							OracleClientHome cHome = home;
							databaseServiceListenerDependency = "Oracle" + cHome.HomeName + "TNSListener";
						}
					}
					break;
					
				case DatabaseServerType.PostgreSql:
					// A PostgreSQL installation matches when its service port equals the
					// application server's database port; the first match supplies the service ID.
					IEnumerable<PostgreSqlServerItem> servers = PostgrePathHelper.FindPostgreSqls().Where(s =>
						s.ServicePort == configuration.AppServerConfig.DatabasePort);

					if (servers.Any())
					{
						databaseServiceDependency = servers.First().ServiceID;
					}
					break;
			}

			// Computed names are kept only if a service with that name is actually installed, so a
			// name that matches no installed service adds nothing.
			ServiceController[] services = ServiceController.GetServices();

			if (isApplicationServerService)
			{
				foreach (ServiceController item in services)
				{
					// For a remote database every service is skipped, so the list stays empty and
					// the method returns null.
					if (!isLocalServerConnection)
					{
						continue;
					}

					// Names are compared here without regard to case, and a service matched as the
					// database service is not tested again as the listener.
					if (!string.IsNullOrWhiteSpace(databaseServiceDependency) && string.Equals(item.ServiceName, databaseServiceDependency, StringComparison.CurrentCultureIgnoreCase))
					{
						dependencyList.Add(item.ServiceName);
						continue;
					}

					// Only the Oracle case sets a listener name, so this match can succeed only on
					// that platform.
					if (configuration.Database.Platform == DatabaseServerType.Oracle && !string.IsNullOrEmpty(databaseServiceListenerDependency)
						&& string.Equals(item.ServiceName, databaseServiceListenerDependency, StringComparison.CurrentCultureIgnoreCase))
					{
						dependencyList.Add(item.ServiceName);
					}
				}
			}
			else
			{
				// The event service depends on the application server service. When an instance
				// name is set, ' (' + instance + ')' is appended, e.g. instance 'Main' appends '
				// (Main)'. Only the first exact, case-sensitive match is added.
				string applicationSrvSvc = ProductConfiguration.GetApplicationServerServiceName();
				if (!string.IsNullOrEmpty(EventServiceConfiguration.InstanceName))
				{
					applicationSrvSvc += " (" + EventServiceConfiguration.InstanceName + ")";
				}

                foreach (ServiceController item in services)
                {
                    if (item.ServiceName == applicationSrvSvc)
                    {
                        dependencyList.Add(item.ServiceName);
                        break;
                    }
                }
			}

			string result = null;
			// Names are joined with '/', e.g. 'OracleServiceORCL/OracleOraHome1TNSListener'; an
			// empty list yields null rather than an empty string.
			if (dependencyList.Count > 0)
			{
				result = string.Join("/", dependencyList);
			}

			return result;
		}
		
		/// <summary>
		/// Создаёт действия по установке служб
		/// </summary>
		internal static SetupActionGroup CreateInstallServicesActions(
			SetupConfiguration configuration)
		{
			SetupActionGroup actions = new(Strings.Texts.ServerServicesSetup);
			
			// Each service's UninstallServer flag is later passed as the reinstall flag, so a
			// service marked for removal gets install actions even when it already exists.
			bool installServer = configuration.AppServerConfig.InstallServer;
			bool installFileServer = configuration.FileServerConfig.InstallServer;
			bool installCachingFileServer = configuration.CachingFileServerConfig.InstallServer;
			bool installContentStorage = configuration.EventServerConfig.InstallServer;
			bool installCreoServer = configuration.FileConversionServiceConfig.InstallServer;

			ActionsLogger.NLog.Info(" * CreateInstallServicesActions");
			ActionsLogger.NLog.Info(" - installServer:                 " + installServer.AsReadable());
			ActionsLogger.NLog.Info(" - installFileServer:             " + installFileServer.AsReadable());
			ActionsLogger.NLog.Info(" - installCachingFileServer:      " + installCachingFileServer.AsReadable());
			ActionsLogger.NLog.Info(" - installEventServer:            " + installContentStorage.AsReadable());
			ActionsLogger.NLog.Info(" - installFileConversionService:  " + installCreoServer.AsReadable());

			// The application server's dependencies are computed only on Windows, and an empty
			// string is passed elsewhere; the file, caching and conversion services always pass
			// null.
			if (installServer)
			{
                ActionsLogger.NLog.Info(" * Сервер приложений");

                CreateInstallServiceActions(
					actions,
                    ServerConfiguration.ServiceName,
                    ServerConfiguration.InstanceName,
                    "Server",
					Strings.Texts.RegisterApplicationServer,
					configuration.AppServerConfig.UninstallServer,
                    new ServiceConfiguration(
						configuration.AppServerConfig.StartMode,
                        RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                            ? GetServiceDependencies(configuration, true)
                            : string.Empty,
						configuration.AppServerConfig.AuthorizationSettings.AccountType,
						configuration.AppServerConfig.AuthorizationSettings.UserName,
						configuration.AppServerConfig.AuthorizationSettings.Password,
						description: string.Format(
							Strings.Texts.ApplicationServerInstallerDescription,
							ProductConfiguration.GetApplicationServerServiceName())));
			} 
			
			if (installFileServer)
			{
				ActionsLogger.NLog.Info(" * Сервер файлов");
                CreateInstallServiceActions(
					actions,
					FileServerConfiguration.ServiceName,
					FileServerConfiguration.InstanceName,
					"FileServer",
					Strings.Texts.RegisterFileServer,
					configuration.FileServerConfig.UninstallServer,
					new ServiceConfiguration(
						configuration.FileServerConfig.StartMode,
						null,
						configuration.FileServerConfig.AuthorizationSettings.AccountType,
						configuration.FileServerConfig.AuthorizationSettings.UserName,
						configuration.FileServerConfig.AuthorizationSettings.Password,
						description: string.Format(
							Strings.Texts.FileServerDescription,
							ProductConfiguration.GetFileServerServiceName())));
			}

            if (installCachingFileServer)
            {
                ActionsLogger.NLog.Info(" * Кэширующий сервер файлов");
                CreateInstallServiceActions(
                    actions,
                    CachingFileServerConfiguration.ServiceName,
                    CachingFileServerConfiguration.InstanceName,
                    "CachingFileServer",
                    Strings.Texts.RegisterCachingFileServer,
                    configuration.CachingFileServerConfig.UninstallServer,
                    new ServiceConfiguration(
						configuration.CachingFileServerConfig.StartMode,
                        null,
                        configuration.CachingFileServerConfig.AuthorizationSettings.AccountType,
                        configuration.CachingFileServerConfig.AuthorizationSettings.UserName,
                        configuration.CachingFileServerConfig.AuthorizationSettings.Password,
                        description: string.Format(
                            Strings.Texts.CachingFileServerDescription,
                            ProductConfiguration.GetCachingFileServerServiceName())));
            }

			// On Windows the event service gets a dependency on the application server service
			// through GetServiceDependencies with isApplicationServerService false.
			if (installContentStorage)
			{
				ActionsLogger.NLog.Info(" * Служба уведомлений");
                CreateInstallServiceActions(
					actions,
					EventServiceConfiguration.ServiceName,
					EventServiceConfiguration.InstanceName,
					"EventService",
					Strings.Texts.RegisterNotificationServer,
					configuration.EventServerConfig.UninstallServer,
					new ServiceConfiguration(
						configuration.EventServerConfig.StartMode,
                        RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                            ? GetServiceDependencies(configuration, false)
                            : string.Empty,
						configuration.EventServerConfig.AuthorizationSettings.AccountType,
						configuration.EventServerConfig.AuthorizationSettings.UserName,
						configuration.EventServerConfig.AuthorizationSettings.Password,
						description: string.Format(
							Strings.Texts.EventServiceDescription,
							ProductConfiguration.GetEventServiceName())));
			}
			
			if (installCreoServer)
			{
				ActionsLogger.NLog.Info(" * Служба конвертации файлов");
                CreateInstallServiceActions(
					actions,
					FileConversionServiceConfiguration.ServiceName,
					FileConversionServiceConfiguration.InstanceName,
					"FileConversionService",
					Strings.Texts.RegisterFileConversionService,
					configuration.FileConversionServiceConfig.UninstallServer,
					new ServiceConfiguration(
						configuration.FileConversionServiceConfig.StartMode,
						null,
						configuration.FileConversionServiceConfig.AuthorizationSettings.AccountType,
						configuration.FileConversionServiceConfig.AuthorizationSettings.UserName,
						configuration.FileConversionServiceConfig.AuthorizationSettings.Password,
						description: string.Format(
							Strings.Texts.ApplicationServerInstallerDescription,
							ProductConfiguration.GetFileConversionServiceName())));
			}

			return actions;
		}

		/// <summary>
		/// Создаёт действия по удалению служб
		/// </summary>
		internal static SetupActionGroup CreateUninstallServicesActions(SetupConfiguration configuration)
		{
			ActionsLogger.NLog.Info(" * Действия по удалению сервисов");
			
			// The group has an empty title, and each service whose UninstallServer flag is set
			// gets a removal command followed by a wait action.
			SetupActionGroup actions = new(string.Empty);
			
			if (configuration.AppServerConfig.UninstallServer)
			{
				CreateUninstallServiceAction(
					actions,
					ServerConfiguration.ServiceName,
					"Server",
					Strings.Texts.DeletingApplcationServer);
			}

			if (configuration.FileServerConfig.UninstallServer)
			{
				CreateUninstallServiceAction(
					actions,
					FileServerConfiguration.ServiceName,
					"FileServer",
					Strings.Texts.DeletingFileServer);
			}

			if (configuration.CachingFileServerConfig.UninstallServer)
			{
				CreateUninstallServiceAction(
					actions,
					CachingFileServerConfiguration.ServiceName,
					"CachingFileServer",
					Strings.Texts.DeletingCachingFileServer);
			}

			if (configuration.EventServerConfig.UninstallServer)
			{
				CreateUninstallServiceAction(
					actions,
					EventServiceConfiguration.ServiceName,
					"EventService",
					Strings.Texts.DeletingNotificationServer);
			}

			if (configuration.FileConversionServiceConfig.UninstallServer)
			{
				CreateUninstallServiceAction(
					actions,
					FileConversionServiceConfiguration.ServiceName,
					"FileConversionService",
					Strings.Texts.DeletingFileConversionService);
			}
			
			return actions;
		}
		
		/// <summary>
		/// Создаёт действия по запуску служб
		/// </summary>
		internal static SetupActionGroup CreateStartServicesActions(SetupConfiguration configuration)
		{
			SetupActionGroup actions = new(Strings.Texts.StartingServerServices);

			// Each start flag combines the service's StartServer setting with the global
			// StartServices switch using non-short-circuit '&', so both must be true: StartServer
			// true with StartServices false gives false.
			bool startServer = configuration.AppServerConfig.StartServer & configuration.Switches.StartServices;
			bool startFileServer = configuration.FileServerConfig.StartServer & configuration.Switches.StartServices;
			bool startCachingFileServer = configuration.CachingFileServerConfig.StartServer & configuration.Switches.StartServices;
			bool startContentStorage = configuration.EventServerConfig.StartServer & configuration.Switches.StartServices;
			bool startCreoServer = configuration.FileConversionServiceConfig.StartServer & configuration.Switches.StartServices;

			ActionsLogger.NLog.Info(" * Действия по запуску сервисов");
			ActionsLogger.NLog.Info(" - start services:                " + configuration.Switches.StartServices.AsCheckable());

			// With the global switch off, the group is returned empty before any per-service
			// detail is logged.
			if (!configuration.Switches.StartServices)
				return actions;

			ActionsLogger.NLog.Info(" - startServer:                   " + startServer.AsCheckable());
			ActionsLogger.NLog.Info($"  - startMode:                    {configuration.AppServerConfig.StartMode}");
			ActionsLogger.NLog.Info(" - startFileServer:               " + startFileServer.AsCheckable());
			ActionsLogger.NLog.Info($"  - startMode:                    {configuration.FileServerConfig.StartMode}");
			ActionsLogger.NLog.Info(" - startCachingFileServer:        " + startCachingFileServer.AsCheckable());
			ActionsLogger.NLog.Info($"  - startMode:                    {configuration.CachingFileServerConfig.StartMode}");
			ActionsLogger.NLog.Info(" - startEventServer:              " + startContentStorage.AsCheckable());
			ActionsLogger.NLog.Info($"  - startMode:                    {configuration.EventServerConfig.StartMode}");
			ActionsLogger.NLog.Info(" - startFileConversionService:    " + startCreoServer.AsCheckable());
			ActionsLogger.NLog.Info($"  - startMode:                    {configuration.FileConversionServiceConfig.StartMode}");

			// A service whose start mode is Disabled is skipped even when starting is requested,
			// and only the application server start asks for a database check. The application
			// server is queued before the event service, which depends on it on Windows.
			AddStartServiceAction(
				configuration,
				actions, 
				startServer && configuration.AppServerConfig.StartMode != ServiceStartMode.Disabled,
				ServerConfiguration.ServiceName, 
				Strings.Texts.StartingApplicationServer, true);
			
			AddStartServiceAction(
				configuration,
				actions, 
				startFileServer && configuration.FileServerConfig.StartMode != ServiceStartMode.Disabled,
				FileServerConfiguration.ServiceName, 
				Strings.Texts.StartingFileServer);
			
			AddStartServiceAction(
				configuration,
				actions, 
				startCachingFileServer && configuration.CachingFileServerConfig.StartMode != ServiceStartMode.Disabled,
				CachingFileServerConfiguration.ServiceName, 
				Strings.Texts.StartingCachingFileServer);
			
			AddStartServiceAction(
				configuration,
				actions, 
				startContentStorage && configuration.EventServerConfig.StartMode != ServiceStartMode.Disabled,
				EventServiceConfiguration.ServiceName, 
				Strings.Texts.StartingNotificationServer);

			AddStartServiceAction(
				configuration,
				actions, 
				startCreoServer && configuration.FileConversionServiceConfig.StartMode != ServiceStartMode.Disabled,
				FileConversionServiceConfiguration.ServiceName,
				Strings.Texts.StartingFileConversionService);

			return actions;
		}

		/// <summary>
		/// Создаёт действия по остановке служб
		/// </summary>
		internal static SetupActionGroup CreateStopServicesActions()
		{
			ActionsLogger.NLog.Info(" * Действия по остановке сервисов");
			
			SetupActionGroup actions = new(Strings.Texts.StoppingServerServices);
			// The Windows or Linux lookup is chosen once; each call gets a callback that writes
			// any reported exception to the log.
			Func<string, Action<Exception>, ServiceDispatcher> getService =
				RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
					? WinServicesHelper.GetService
					: LinuxServicesHelper.GetService;

			// A service is queued for stopping only if it is found and running when this group is
			// built, and Stop is called later without checking again. The event service comes
			// first, ahead of the application server it depends on.
			ServiceDispatcher eventService = getService(EventServiceConfiguration.ServiceName, (ex) => { ActionsLogger.NLog.Error(ex); });
			if (eventService != null && eventService.IsRunning)
			{
				actions.Add(new DelegateAction(() => eventService.Stop(), Strings.Texts.StoppingNotificationServer));
			}

			ServiceDispatcher appServerService = getService(ServerConfiguration.ServiceName, (ex) => { ActionsLogger.NLog.Error(ex); });
			if (appServerService != null && appServerService.IsRunning)
			{
				actions.Add(new DelegateAction(() => appServerService.Stop(), Strings.Texts.StoppingApplicationServer));
			}

			ServiceDispatcher fileServerService = getService(FileServerConfiguration.ServiceName, (ex) => { ActionsLogger.NLog.Error(ex); });
			if (fileServerService != null && fileServerService.IsRunning)
			{
				actions.Add(new DelegateAction(() => fileServerService.Stop(), Strings.Texts.StoppingFileServer));
			}

            ServiceDispatcher cachingFileServerService = getService(CachingFileServerConfiguration.ServiceName, (ex) => { ActionsLogger.NLog.Error(ex); });
            if (cachingFileServerService != null && cachingFileServerService.IsRunning)
            {
                actions.Add(new DelegateAction(() => cachingFileServerService.Stop(), Strings.Texts.StoppingCachingFileServer));
            }

            ServiceDispatcher fileConversionService = getService(FileConversionServiceConfiguration.ServiceName, (ex) => { ActionsLogger.NLog.Error(ex); });
			if (fileConversionService != null && fileConversionService.IsRunning)
			{
				actions.Add(new DelegateAction(() => fileConversionService.Stop(), Strings.Texts.StoppingFileConversionService));
			}

			return actions;
		}

		/// <summary>
		/// Создаёт действия по установке службы
		/// </summary>
		private static void CreateInstallServiceActions(
			SetupActionGroup actions,
			string serviceName,
			string instanceName,
			string appName,
			string actionText,
			bool reinstall,
			ServiceConfiguration config)
		{
            // Install actions are added when the service is absent on the current OS or when
            // reinstall is set; an existing service without reinstall is only logged.
            if (!(RuntimeInformation.IsOSPlatform(OSPlatform.Windows) 
				? WinServicesHelper.IsServiceExists(serviceName)
				: LinuxServicesHelper.IsServiceExists(serviceName)) || reinstall)
            {
                // The builder's result is used as a format string whose {0} is filled with
                // appName. An empty or null result logs an error and adds no action for this
                // service, without throwing.
                string installCommand = ServiceCommandBuilder.GetServiceCommand(false, serviceName, appName, config);

                if (string.IsNullOrEmpty(installCommand))
                {
                    ActionsLogger.NLog.Error("Ошибка при создании команды установки сервиса");
                    return;
                }

                ActionsLogger.NLog.Info(" - сервис не найден");
                ActionsLogger.NLog.Info(" - имя сервиса:                   '" + serviceName + "'");
                ActionsLogger.NLog.Info(" - имя экземпляра:                '" + instanceName + "'");

                ActionsLogger.NLog.Info(" - installCommand:                '" + string.Format(installCommand, appName) + "'");
				// Windows runs sc with the formatted command, and other platforms run systemctl
				// with it.
				actions.Add(new SystemCommandAction(
					RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? _serviceUtil : _linuxServiceUtil,
					string.Format(installCommand, appName),
					actionText));

                // Only Windows gets a second sc call that sets the description through
                // _descriptionCommand, e.g. description "ServiceName" "Description text".
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    actions.Add(new SystemCommandAction(
                        _serviceUtil,
                        string.Format(_descriptionCommand, serviceName, config.Description),
                        "Добавление описания для сервиса: " + serviceName));
                }

				ActionsLogger.NLog.Info(" + действие по установке сервера добавлено");
				ActionsLogger.NLog.Info(" + действие по регистрации сервера добавлено");
			}
			else
			{
				ActionsLogger.NLog.Info(" - сервис найден, установка не требуется");
			}
		}
		
		/// <summary>
		/// Создаёт действие по удалению службы
		/// </summary>
		private static void CreateUninstallServiceAction(SetupActionGroup actions, string serviceName, string appName, string actionName)
		{
			ActionsLogger.NLog.Info(" * CreateUninstallServiceAction");
			ActionsLogger.NLog.Info("    - serviceName                 '" + serviceName + "'");
			ActionsLogger.NLog.Info("    - actionName                  '" + actionName + "'");

			// The removal command is requested with a null ServiceConfiguration, and its {0} is
			// filled with the service name rather than appName as in installs.
			string removeCommand = ServiceCommandBuilder.GetServiceCommand(true, serviceName, appName, null);
			actions.Add(new SystemCommandAction(
					RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? _serviceUtil : _linuxServiceDelete,
					string.Format(removeCommand, serviceName),
                    actionName));

			// A WaitServiceDisappearAction for the same name follows the removal command in the
			// group.
			actions.Add(new WaitServiceDisappearAction(serviceName));
		}

		/// <summary>
		/// Queues a deferred start: nothing is looked up here. The lambda captures configuration,
		/// name and checkDatabase and calls StartServiceAction only when the action runs, while a
		/// false startService just logs and adds nothing.
		/// </summary>
		private static void AddStartServiceAction(
			SetupConfiguration configuration,
			SetupActionGroup actions,
			bool startService,
			string serviceName,
			string actionName,
			bool checkDatabase = false)
		{
			if (!startService)
			{
				ActionsLogger.NLog.Info(" - действие по запуску сервиса '" + serviceName + "' не требуется");
				return;
			}

			ActionsLogger.NLog.Info(" + действие по запуску сервиса '" + serviceName + "' добавлено");
			if (checkDatabase)
				ActionsLogger.NLog.Info(" + будет выполнена проверка наличия и версии базы данных");

			actions.Add(new DelegateAction(() => StartServiceAction(configuration, serviceName, checkDatabase), actionName));
		}

		/// <summary>
		/// Действие по запуску службы
		/// </summary>
		private static void StartServiceAction(SetupConfiguration configuration, string serviceName, bool checkDatabase)
		{
			// The service is looked up at run time with the OS-specific helper, and lookup errors
			// reach the log through the callback.
			ServiceDispatcher service = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
				? WinServicesHelper.GetService(serviceName, (ex) => { ActionsLogger.NLog.Error(ex); })
				: LinuxServicesHelper.GetService(serviceName, (ex) => { ActionsLogger.NLog.Error(ex); });

			if (service != null)
			{
				// With checkDatabase set, the start is refused when DatabaseExists() returns
				// false, throwing an InvalidOperationException that names the service and the
				// database.
				if (checkDatabase && configuration.DatabaseExists() == false)
				{
					string error = string.Format(Strings.Texts.StartingApplicationServerError, serviceName, configuration.Database.DatabaseName);

					ActionsLogger.NLog.Error(" ! " + error);

					throw new InvalidOperationException(error);
				}

				// A service that is already running is not restarted; only a warning is logged and
				// the action completes.
				if (!service.IsRunning)
				{
					service.Start();
					ActionsLogger.NLog.Info(" + сервис запущен успешно");
				}
				else
				{
					ActionsLogger.NLog.Warn(" ! запуск сервера проигнорирован (сервис '" + serviceName + "' не был остановлен)");
				}
			}
			else
			{
				// A missing service is an error: it is logged, and an InvalidOperationException
				// built from ServiceNotFoundError ends the action.
				ActionsLogger.NLog.Error(" ! действие по запуску было проигнорировано: сервис '" + serviceName + "' не найден");

				throw new InvalidOperationException(string.Format(Strings.Texts.ServiceNotFoundError, serviceName));
			}
		}
	}
}
