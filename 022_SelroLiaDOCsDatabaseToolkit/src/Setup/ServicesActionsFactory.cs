/*
 * Builds the groups of setup actions that install, uninstall, start and stop three Windows
 * services (application server, file server and event service) from a SetupConfiguration. The
 * factory methods only decide which actions to add and log each decision; services are started or
 * stopped only later, when the returned groups run their DelegateAction and SystemCommandAction
 * entries. Installing and uninstalling both call installutil from the .NET Framework v4.0.30319
 * folder, with arguments from GetServiceCommand whose {0} placeholder takes the service's short
 * executable name. CreateServiceActions first checks write access to the backup folder, then
 * places the install group ahead of the start group.
 */
namespace SelroLia.DOCs.DatabaseToolkit.Setup
{
    using System;
    using System.IO;
    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Common.Enums;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.DatabaseToolkit.Actions;
    using SelroLia.DOCs.DatabaseToolkit.Extensions;
    using SelroLia.DOCs.DatabaseToolkit.Properties;

    /// <summary>
    /// Has no fields, so every call builds fresh groups, and the class holds no state between
    /// calls.
    /// </summary>
    internal static class ServicesActionsFactory
    {
        /// <summary>
        /// Only ServiceAccount.User copies the configured user name and password; any other account
        /// type gets an empty name and a null password before the account lookup. The backup check
        /// runs only when database setup is switched on, the database server is local and the
        /// lookup returned an account. If no account is found, the check is skipped and the install
        /// and start groups are still built.
        /// </summary>
        internal static SetupActionGroup CreateServiceActions(SetupConfiguration configuration, DatabaseInfo databaseInfo)
        {
            var actions = new SetupActionGroup(Properties.Resources.ServicesConfiguration);
            var authorizationSettings = new ServiceAuthorizationSettings();

            authorizationSettings.AccountType = configuration.AppServerConfig.AuthorizationSettings.AccountType;

            if (authorizationSettings.AccountType == ServiceAccount.User)
            {
                authorizationSettings.UserName = configuration.AppServerConfig.AuthorizationSettings.UserName;
                authorizationSettings.Password = configuration.AppServerConfig.AuthorizationSettings.Password;
            }
            else
            {
                authorizationSettings.UserName = string.Empty;
                authorizationSettings.Password = null;
            }

            UserAccount userAccount = DirectoryServices.ImpersonateAccount(authorizationSettings.AccountType, authorizationSettings.UserName);

            if (configuration.Switches.SetupDatabase && databaseInfo.IsServerLocal && userAccount != null)
            {
                // A failure to create the folder is only logged, so the write-access test below
                // still runs and decides whether setup goes on.
                try
                {
                    Directory.CreateDirectory(configuration.Backup.Path);
                }
                catch (Exception ex)
                {
                    ToolkitLogger.NLog.Error(ex);
                }

                // Throws before either group is added, so a backup folder the service account
                // cannot write stops the whole services step. The message is AccessDeniedBackup
                // filled with the account name and the path.
                if (!FileSystemAccessRights.HasWriteAccess(configuration.Backup.Path, userAccount))
                {
                    throw new Exception(
                        string.Format(Properties.Resources.AccessDeniedBackup, userAccount.UserName, configuration.Backup.Path));
                }
            }

            // Adding the install group first places registration of missing services ahead of the
            // actions that start them.
            actions.Add(CreateInstallServicesActions(configuration));
            actions.Add(CreateStartServicesActions(configuration));

            return actions;
        }

        /// <summary>
        /// Each of the three InstallServer flags independently adds the actions for its own
        /// service; with all flags false the group comes back with only its title and no actions.
        /// </summary>
        internal static SetupActionGroup CreateInstallServicesActions(SetupConfiguration configuration)
        {
            var actions = new SetupActionGroup(Properties.Resources.ServerServicesSetup);

            bool installServer = configuration.AppServerConfig.InstallServer;
            bool installFileServer = configuration.FileServerConfig.InstallServer;
            bool installEventServer = configuration.EventServerConfig.InstallServer;

            ToolkitLogger.NLog.Info($" * {nameof(CreateInstallServicesActions)}");
            ToolkitLogger.NLog.Info($" - installServer:                 {installServer.AsReadable()}");
            ToolkitLogger.NLog.Info($" - installFileServer:             {installFileServer.AsReadable()}");
            ToolkitLogger.NLog.Info($" - installEventServer:            {installEventServer.AsReadable()}");

            if (installServer)
            {
                ToolkitLogger.NLog.Info(" * Сервер приложений");

                // The literal "Server" picks the executable and log file names, while the
                // configured service name is used to test whether the service already exists.
                CreateInstallServiceActions(configuration, actions, configuration.AppServerConfig.ServiceName, configuration.AppServerConfig.InstanceName, "Server", Properties.Resources.RegisterApplicationServer);
            }

            if (installFileServer)
            {
                ToolkitLogger.NLog.Info(" * Сервер файлов");

                CreateInstallServiceActions(configuration, actions, configuration.FileServerConfig.ServiceName, configuration.FileServerConfig.InstanceName, "FileServer", Properties.Resources.RegisterFileServer);
            }

            if (installEventServer)
            {
                ToolkitLogger.NLog.Info(" * Служба уведомлений");

                CreateInstallServiceActions(configuration, actions, configuration.EventServerConfig.ServiceName, configuration.EventServerConfig.InstanceName, "EventService", Properties.Resources.RegisterNotificationServer);
            }

            return actions;
        }

        /// <summary>
        /// Unlike install, this adds the uninstall command without checking whether the service
        /// exists. The group has an empty title, and each added command is marked critical.
        /// </summary>
        internal static SetupActionGroup CreateUninstallServicesActions(SetupConfiguration configuration)
        {
            ToolkitLogger.NLog.Info(" * Действия по удалению сервисов");

            var actions = new SetupActionGroup(string.Empty);

            if (configuration.AppServerConfig.UninstallServer)
            {
                // These names fill the {0} placeholder in the executable path, for example
                // "Server" gives SelroLia.DOCs.Server.exe.
                CreateUninstallServiceAction(actions, "Server", Properties.Resources.DeletingApplcationServer);
            }

            if (configuration.FileServerConfig.UninstallServer)
            {
                CreateUninstallServiceAction(actions, "FileServer", Properties.Resources.DeletingFileServer);
            }

            if (configuration.EventServerConfig.UninstallServer)
            {
                CreateUninstallServiceAction(actions, "EventService", Properties.Resources.DeletingNotificationServer);
            }

            return actions;
        }

        /// <summary>
        /// A service gets a start action only when its own StartServer flag, the global
        /// StartServices switch and a StartMode other than Disabled all hold. With the switch off,
        /// the titled group is returned empty right after that one log line. Only the application
        /// server start asks for the database check.
        /// </summary>
        internal static SetupActionGroup CreateStartServicesActions(SetupConfiguration configuration)
        {
            var actions = new SetupActionGroup(Properties.Resources.StartingServerServices);

            var startServer = configuration.AppServerConfig.StartServer && configuration.Switches.StartServices;
            var startFileServer = configuration.FileServerConfig.StartServer && configuration.Switches.StartServices;
            var startEventServer = configuration.EventServerConfig.StartServer && configuration.Switches.StartServices;

            ToolkitLogger.NLog.Info(" * Действия по запуску сервисов");
            ToolkitLogger.NLog.Info($" - start services:                {configuration.Switches.StartServices.AsCheckable()}");

            if (!configuration.Switches.StartServices)
            {
                return actions;
            }

            ToolkitLogger.NLog.Info($" - startServer:                   {startServer.AsCheckable()}");
            ToolkitLogger.NLog.Info($"  - startMode:                    {configuration.AppServerConfig.StartMode}");

            ToolkitLogger.NLog.Info($" - startFileServer:               {startFileServer.AsCheckable()}");
            ToolkitLogger.NLog.Info($"  - startMode:                    {configuration.FileServerConfig.StartMode}");

            ToolkitLogger.NLog.Info($" - startEventServer:              {startEventServer.AsCheckable()}");
            ToolkitLogger.NLog.Info($"  - startMode:                    {configuration.EventServerConfig.StartMode}");

            // Example: StartServer true, switch on, StartMode Disabled gives false here, so
            // AddStartServiceAction logs that no start is needed and adds nothing.
            AddStartServiceAction(configuration, actions, startServer && configuration.AppServerConfig.StartMode != ServiceStartMode.Disabled, configuration.AppServerConfig.ServiceName, Properties.Resources.StartingApplicationServer, checkDatabase: true);
            AddStartServiceAction(configuration, actions, startFileServer && configuration.FileServerConfig.StartMode != ServiceStartMode.Disabled, configuration.FileServerConfig.ServiceName, Properties.Resources.StartingFileServer);
            AddStartServiceAction(configuration, actions, startEventServer && configuration.EventServerConfig.StartMode != ServiceStartMode.Disabled, configuration.EventServerConfig.ServiceName, Properties.Resources.StartingNotificationServer);

            return actions;
        }

        /// <summary>
        /// Services are looked up now, while the group is built, and a stop action is added only
        /// for those found and running at that moment. The stop order is event service, then
        /// application server, then file server. Lookup errors go to the logger callback, and a
        /// null result skips that service.
        /// </summary>
        internal static SetupActionGroup CreateStopServicesActions(SetupConfiguration configuration)
        {
            ToolkitLogger.NLog.Info(" * Действия по остановке сервисов");

            var actions = new SetupActionGroup(Properties.Resources.StartingServerServices);

            var eventService = WinServicesHelper.GetService(configuration.EventServerConfig.ServiceName, ex => ToolkitLogger.NLog.Error(ex));
            if (eventService != null && eventService.IsRunning)
            {
                actions.Add(new DelegateAction(() => { eventService.Stop(); }, Properties.Resources.StoppingNotificationServer));
            }

            var appServerService = WinServicesHelper.GetService(configuration.AppServerConfig.ServiceName, ex => ToolkitLogger.NLog.Error(ex));
            if (appServerService != null && appServerService.IsRunning)
            {
                actions.Add(new DelegateAction(() => { appServerService.Stop(); }, Properties.Resources.StoppingApplicationServer));
            }

            var fileServerService = WinServicesHelper.GetService(configuration.FileServerConfig.ServiceName, ex => ToolkitLogger.NLog.Error(ex));
            if (fileServerService != null && fileServerService.IsRunning)
            {
                actions.Add(new DelegateAction(() => { fileServerService.Stop(); }, Properties.Resources.StoppingFileServer));
            }

            return actions;
        }

        /// <summary>
        /// Returns a template for String.Format with {0} left in. It holds an optional "/u ", then
        /// a quoted /logfile in the temp folder, a quoted /installstatedir, and the quoted
        /// executable path beside the assembly of ActionsFactory. Example: temp path C:\Temp\,
        /// uninstall true, formatted with "FileServer" gives /u
        /// /logfile="C:\Temp\SelroLia.DOCs.FileServer.InstallLog" /installstatedir="C:\Temp"
        /// "&lt;dir&gt;\SelroLia.DOCs.FileServer.exe".
        /// </summary>
        private static string GetServiceCommand(bool uninstall)
        {
            // The trailing backslash is trimmed because this path is placed inside quotes, where a
            // final \ before the closing quote could be parsed as escaping it.
            string tempPath = Path.GetTempPath().TrimEnd('\\');
            string commandTemplate = (uninstall ? "/u " : string.Empty) +
                @"/logfile=""" + Path.Combine(tempPath, "SelroLia.DOCs.{0}.InstallLog") + @""" " +
                @"/installstatedir=""" + tempPath + @""" " +
                @"""" + Path.Combine(Path.GetDirectoryName(typeof(ActionsFactory).Assembly.Location), "SelroLia.DOCs.{0}.exe") + @"""";

            return commandTemplate;
        }

        /// <summary>
        /// Adds nothing if a service named serviceName already exists. Otherwise it adds an
        /// InstallWaitAction for that name, then a critical installutil call formatted with
        /// serverName. The instanceName value is only written to the log.
        /// </summary>
        private static void CreateInstallServiceActions(SetupConfiguration configuration, SetupActionGroup actions, string serviceName, string instanceName, string serverName, string actionText)
        {
            var service = WinServicesHelper.GetService(serviceName, ex => ToolkitLogger.NLog.Error(ex));

            if (service != null)
            {
                ToolkitLogger.NLog.Info(" - сервис найден, установка не требуется");
            }
            else
            {
                string installCommand = GetServiceCommand(false);

                ToolkitLogger.NLog.Info(" - сервис не найден");
                ToolkitLogger.NLog.Info($" - имя сервиса:                   '{serviceName}'");
                ToolkitLogger.NLog.Info($" - имя экземпляра:                '{instanceName}'");
                ToolkitLogger.NLog.Info($" - installCommand:                '{installCommand}'");

                actions.Add(new InstallWaitAction(serviceName));
                actions.Add(new SystemCommandAction(@"%windir%\Microsoft.NET\Framework\v4.0.30319\installutil", 
                    string.Format(installCommand, serverName), actionText, isCritical: true));

                ToolkitLogger.NLog.Info(" + действие по установке сервера добавлено");
                ToolkitLogger.NLog.Info(" + действие по регистрации сервера добавлено");
            }
        }

        /// <summary>
        /// Here serviceName is the short executable name, not the Windows service name; it only
        /// fills the {0} of the uninstall template and the log lines.
        /// </summary>
        private static void CreateUninstallServiceAction(SetupActionGroup actions, string serviceName, string actionName)
        {
            ToolkitLogger.NLog.Info($" * {nameof(CreateUninstallServiceAction)}");
            ToolkitLogger.NLog.Info($"    - {nameof(serviceName)}                 '{serviceName}'");
            ToolkitLogger.NLog.Info($"    - {nameof(actionName)}                  '{actionName}'");

            actions.Add(new SystemCommandAction(@"%windir%\Microsoft.NET\Framework\v4.0.30319\installutil",
                string.Format(GetServiceCommand(true), serviceName), actionName, isCritical: true));
        }

        /// <summary>
        /// Nothing on the machine is checked here. The delegate captures the configuration, the
        /// name and checkDatabase, so the service lookup and the database test happen only when the
        /// action runs.
        /// </summary>
        private static void AddStartServiceAction(SetupConfiguration configuration, SetupActionGroup actions, bool startService, string serviceName, string actionName, bool checkDatabase = false)
        {
            if (!startService)
            {
                ToolkitLogger.NLog.Info($" - действие по запуску сервиса '{serviceName}' не требуется");
                return;
            }

            ToolkitLogger.NLog.Info($" + действие по запуску сервиса '{serviceName}' добавлено");

            if (checkDatabase)
            {
                ToolkitLogger.NLog.Info(" + будет выполнена проверка наличия и версии базы данных");
            }

            actions.Add(new DelegateAction(() => { StartServiceAction(configuration, serviceName, checkDatabase); }, actionName));
        }

        /// <summary>
        /// Runs when the action executes. A missing service throws ServiceNotFoundError. When
        /// asked, the database check comes before the start and throws InvalidOperationException. A
        /// service that is already running only logs a warning, so rerunning the action does not
        /// fail.
        /// </summary>
        private static void StartServiceAction(SetupConfiguration configuration, string serviceName, bool checkDatabase)
        {
            var service = WinServicesHelper.GetService(serviceName, ex => ToolkitLogger.NLog.Error(ex));
            if (service != null)
            {
                if (checkDatabase)
                {
                    var databaseExists = configuration.DatabaseExists();
                    // Only a false result from DatabaseExists blocks the start; the message names
                    // the service and the configured database name.
                    if (databaseExists == false)
                    {
                        var message = string.Format(Properties.Resources.StartingApplicationServerError, serviceName,
                            configuration.Database.DatabaseName);
                        ToolkitLogger.NLog.Error(" ! " + message);
                        throw new InvalidOperationException(message);
                    }
                }

                if (!service.IsRunning)
                {
                    service.Start();

                    ToolkitLogger.NLog.Info(" + сервис запущен успешно");
                }
                else
                {
                    ToolkitLogger.NLog.Warn($" ! запуск сервера проигнорирован (сервис '{serviceName}' не был остановлен)");
                }
            }
            else
            {
                ToolkitLogger.NLog.Error($" ! действие по запуску было проигнорировано: сервис '{serviceName}' не найден");
                throw new Exception(string.Format(Properties.Resources.ServiceNotFoundError, serviceName));
            }
        }
    }
}
