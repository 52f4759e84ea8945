/*
 * Runs the server setup console: it parses the command line into the shared Switches, loads a
 * SetupConfiguration from a file or, on Windows, from the registry, configures logging, inspects
 * the target database, then builds and runs a SetupActionGroup whose progress is echoed by the
 * Running and Failed handlers. A failed run is rolled back by dropping or restoring the database
 * in the same group. When the arguments request a restore, a separate path parses name:value
 * pairs, creates an empty database or user and restores a given backup into it. Both paths report
 * through Finished and end by disposing the database info and optionally waiting for a key.
 */
namespace ServerSetup.Console
{
    using SelroLia.DOCs.Common.Log;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Common.Helpers;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.Setup;
    using SelroLia.DOCs.DatabaseObjects.Cache;
    using SelroLia.DOCs.DatabaseObjects.Gateways;
    using SelroLia.DOCs.DatabaseObjects.Queries.DatabaseObjects;
    using SelroLia.DOCs.DatabaseToolkit;
    using SelroLia.DOCs.FileServerConfig;
    using SelroLia.DOCs.NLog.Extensions;
    using SelroLia.DOCs.Server.Common.Logging;
    using SelroLia.DOCs.ServerSetup;
    using SelroLia.DOCs.ServerResources;
    using SelroLia.DOCs.ServerSetup.Actions;
    using SelroLia.DOCs.ServerSetup.Actions.Extensions;
    using Strings = SelroLia.DOCs.ServerResources.Strings;
    using UpdateHistory = SelroLia.DOCs.DatabaseObjects.Queries.DatabaseObjects.UpdateHistory;

    public class ServerSetupApplication
    {
        /// <summary>
        /// Command-line switches keyed by argument name; filled by Startup.TryParseArguments
        /// through ref and read later by Run and the restore path for the WhatIf, PressKey, restore
        /// and registry options.
        /// </summary>
        public static Dictionary<string, string> Switches = new Dictionary<string, string>(8);

        /// <summary>
        /// Cleared to null in registry mode, so messages that use SetupConfigurationFilePath ??
        /// RegistryKey then name the registry key instead.
        /// </summary>
        public static string SetupConfigurationFilePath { get; set; }

        public static string RegistryKey { get; set; }

        /// <summary>
        /// Set from the IgnoreNomenclatureErrors switch and copied into Settings.Context before the
        /// actions are built.
        /// </summary>
        public static bool IgnoreNomenclatureErrors { get; set; }

        /// <summary>
        /// Loaded settings shared by Run and the rollback RestoreDatabase overload; null until Run
        /// loads them.
        /// </summary>
        public static SetupConfiguration Settings { get; set; }

        public void Run(string[] args)
        {
            // Startup configuration must succeed first; on failure Run returns before the
            // arguments are even parsed.
            if (!Startup.Configure())
            {
                return;
            }

            string error;
            bool needRestore;
            // The string returned here is first taken as the configuration file path and, in
            // registry mode, reused as the registry key; needRestore diverts to the standalone
            // restore path.
            if (!Startup.TryParseArguments(args, ref Switches, out error, out needRestore))
            {
                ServerSetup.Console.Helpers.OutputHelper.PressAnyKey();
                return;
            }

            if (needRestore)
            {
                // Restore mode skips settings loading entirely and reads its parameters from the
                // restore switch.
                RestoreDatabase();
                return;
            }

            SetupConfigurationFilePath = error;

            var parseSetupConfFile = Switches.ContainsKey(ServerSetup.Console.Args.CommandLineArgument.ServerSetupConfFileKey.Value);
            var parseDefaultRegistryKey = Switches.ContainsKey(ServerSetup.Console.Args.CommandLineArgument.DefaultRegistryKey.Value);
            // Asking for the default registry key implies registry mode as well.
            var parseRegistryKey = Switches.ContainsKey(ServerSetup.Console.Args.CommandLineArgument.RegistryKey.Value) || parseDefaultRegistryKey;

            // Registry switches work only on Windows; elsewhere the run stops with exit code -251
            // before any settings are loaded.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && (parseRegistryKey || parseDefaultRegistryKey))
            {
                ServerSetup.Console.Helpers.OutputHelper.WriteError(Strings.Texts.SystemNotSupportingRegistry);
                System.Environment.ExitCode = -251;
                return;
            }

            if (parseDefaultRegistryKey && RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // The default key replaces whatever string the arguments supplied, so the default
                // switch wins over an explicit key value.
                error = RegistrySettingsHelper.GetSettingsKey();
            }

            if (parseRegistryKey)
            {
                RegistryKey = error;
                // Registry mode clears the file path so the later ?? fallbacks report the registry
                // key.
                SetupConfigurationFilePath = null;
            }

            var ignoreNomenclatureErrorsArgumentKeys = new List<string>
            {
                "IgnoreNomenclatureErrors",
                "/IgnoreNomenclatureErrors"
            };

            // Both the bare and the slash-prefixed form of the switch are looked up with
            // OrdinalIgnoreCase.
            IgnoreNomenclatureErrors = Switches.ContainsKeyStringFrom(ignoreNomenclatureErrorsArgumentKeys, StringComparison.OrdinalIgnoreCase);

            if (IgnoreNomenclatureErrors)
            {
                SetupLogger.NLog.Info(" Flag [IgnoreNomenclatureErrors] is 'ON'");
            }

            // The echoed source is the file path, or the registry key when the path was cleared.
            ServerSetup.Console.Helpers.OutputHelper.WriteParsedArgumentsInfo(Switches, SetupConfigurationFilePath ?? RegistryKey);

            SqlDataSources.Initialize();

            // Extra configuration file passed along with the registry load; empty when its switch
            // is absent.
            var serverSetupConf = parseSetupConfFile ? Switches[ServerSetup.Console.Args.CommandLineArgument.ServerSetupConfFileKey.Value] : string.Empty;
            if (!parseRegistryKey)
            {
                Settings = SetupConfigurationFactory.LoadFromFile(SetupConfigurationFilePath, string.Empty, true);
            }

            if (parseRegistryKey && RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                Settings = SetupConfigurationFactoryWindows.LoadFromRegistry(RegistryKey, serverSetupConf);
                // Without administrator rights the registry-loaded settings are marked not to be
                // saved back.
                Settings.Context.DisableSaveSettings = !WindowsHelper.IsUserAdministrator();
            }

            // Either loader can leave Settings null; the run then stops with exit code -11 and
            // names the source that failed.
            if (Settings == null)
            {
                ServerSetup.Console.Helpers.OutputHelper.WriteError(string.Format(Strings.Texts.ErrorInSettings, SetupConfigurationFilePath ?? RegistryKey));
                System.Environment.ExitCode = -11;
                return;
            }

            if (!parseRegistryKey && RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Settings read from a file are written under the default registry key on Windows,
                // the same key a later run with the default registry switch reads.
                SetupConfigurationFactoryWindows.SaveToRegistry(Settings, RegistrySettingsHelper.GetSettingsKey());
            }

            Settings.Context.IgnoreNomenclatureErrors = IgnoreNomenclatureErrors;

            // An empty list replaces a missing one so later code can enumerate configurations
            // without a null check.
            Settings.Configurations ??= new List<SelroLia.DOCs.ServerSetup.Configuration.Configuration>();

            var isIntegrationTests = Settings?.Context?.IntegrationTests ?? false;

            // Logging is configured only now because the integration-tests flag comes from the
            // loaded settings.
            NLogConfigure.Configure(
                "SelroLia DOCs Server Setup",
                "ServerSetup.Console",
                isIntegrationTests);

            // Loggers are redirected only when the settings name a logging folder.
            if (Settings != null && Settings.LoggingSettings != null && !string.IsNullOrEmpty(Settings.LoggingSettings.Folder))
            {
                NLogHelper.ReconfigureLoggers(Settings.LoggingSettings);
                NLogHelper.SetEventLogTargetSource("systemLog", "SelroLia DOCs Server Setup");
            }

            ServerSetup.Console.Helpers.LogHelper.TraceAppStart(Settings);

            // Stays null when the database step is switched off; the finally block and Process
            // both check for null.
            DatabaseInfo databaseInfo = null;
            if (Settings.Switches.SetupDatabase)
            {
                databaseInfo = Settings.Database.CreateDatabaseInfo();

                // The process-wide gateway defaults are set before the database is queried below.
                SetDefaultConnectionParameters(databaseInfo);

                if (databaseInfo.Exists && databaseInfo.IsDOCsDatabase)
                {
                    var fileStorages = databaseInfo.GetFileStorages();
                    // In registry mode, or when the settings list no storages, the storages
                    // recorded in the database replace the configured ones.
                    if (parseRegistryKey || Settings.FileReferenceStorages.Count == 0)
                    {
                        Settings.FileReferenceStorages = fileStorages;
                    }
                    else if (!Settings.Switches.DropDatabase)
                    {
                        // Otherwise, unless the database is to be dropped, each configured storage
                        // takes the Id of the first database storage with the same IsDefault flag
                        // and Name whose FileServerStorage contains the configured one; with no
                        // match FirstOrDefault yields the default value of the Id.
                        foreach (var storage in Settings.FileReferenceStorages)
                        {
                            var id = fileStorages
                                .Where(p => 
                                    p.IsDefault == storage.IsDefault && 
                                    p.FileServerStorage.Contains(storage.FileServerStorage) && 
                                    p.Name == storage.Name)
                                .Select(p => p.Id)
                                .FirstOrDefault();

                            storage.Id = id;
                        }
                    }
                }

                SetupConfigurationFactory.DefineConfigurations(Settings, databaseInfo);
                // The cast exposes DatabaseServer; Oracle and PostgreSQL run their finder calls,
                // SQL Server does nothing, and any other server type throws NotSupportedException.
                LogInstalledServers(((DatabaseEntityNameCreator)databaseInfo).DatabaseServer);
            }

            // Runs before the action group is created, so any change it makes to Settings.Backup
            // is already in place when the factory receives the settings.
            ProcessSetupConfigurationBackupParameters(Settings);

            FullTextSearchEventSubscription.Create(Settings);
            // User-defined accesses are never overridden on this path, whatever the loaded
            // settings said.
            Settings.Switches.OverrideUserDefinedAccesses = false;

            try
            {
                // Access-rights and child-object caches and PostgreSQL pooling are switched off
                // for the whole setup run.
                AccessRightsCacheGateway.Enabled = false;
                PostgreSqlDatabaseGateway.AllowUsePooling = false;
                ChildObjectsCache.Enabled = false;

                var executeProcessLoggers = new CommonLoggerCollection(new ServerSetup.Console.Log.OutputCommonLogger());
                // The same logger collection is stored statically on DatabaseAction and handed to
                // the factory, so process output from database actions reaches the console logger.
                DatabaseAction.ExecuteProcessLoggers = executeProcessLoggers;

                var actions = CreateSetupActionGroup(Settings, databaseInfo, executeProcessLoggers);

                // Each file server storage from the settings is wrapped in a Storage, and the
                // full-text search actions are appended to the same group.
                var fileServerStorages = Settings.FileServerConfig.Storages.Select(t => new Storage(t)).ToArray();
                SystemLogicActionsFactory.CreateFullTextSearchActions(actions, Settings, fileServerStorages);

                // Handlers are attached before either the WhatIf listing or the run; the Completed
                // handler does nothing.
                actions.Running += OnActionRunning;
                actions.Completed += OnActionCompleted;
                actions.Failed += OnActionFailed;

                // WhatIf prints every action with a non-empty ToString and returns without running
                // anything; the finally block still disposes and waits for a key.
                if (Switches.ContainsKey(ServerSetup.Console.Args.CommandLineArgument.WhatIf.Value))
                {
                    ServerSetup.Console.Helpers.OutputHelper.WriteInfo(Strings.Texts.ActionsList);

                    actions.ForEach(action =>
                    {
                        var str = action.ToString();
                        if (!string.IsNullOrEmpty(str))
                        {
                            ServerSetup.Console.Helpers.OutputHelper.WriteInfo($" * {str}");
                        }
                    });

                    return;
                }

                ServerSetup.Console.Helpers.OutputHelper.WriteInfo(Strings.Texts.ActionsRunning);

                // Process catches failures of the action run itself, so the catch below mainly
                // covers building and listing the actions.
                Process(databaseInfo, actions);

            }
            catch (Exception ex)
            {
                // This catch prints the error but does not set the exit code.
                ServerSetup.Console.Helpers.OutputHelper.WriteError(ExceptionHelper.ExceptionToString(ex));
            }
            finally
            {
                // Disposal, stopping the Windows event-log watcher and the optional key wait
                // happen on every exit from the try, including the WhatIf return.
                databaseInfo?.Dispose();

                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    EventLogWatcher.StopWatch();
                }

                if (Switches.ContainsKey(ServerSetup.Console.Args.CommandLineArgument.PressKey.Value))
                {
                    ServerSetup.Console.Helpers.OutputHelper.PressAnyKey();
                }
            }
        }

        /// <summary>
        /// Overridable point that builds the main action group; the base version delegates to
        /// ActionsFactory with Settings and the given database info and loggers.
        /// </summary>
        protected virtual SetupActionGroup CreateSetupActionGroup(SetupConfiguration settings, DatabaseInfo databaseInfo, CommonLoggerCollection executeProcessLoggers)
        {
            return ActionsFactory.CreateActions(Settings, databaseInfo, executeProcessLoggers);
        }

        private static void ProcessSetupConfigurationBackupParameters(SetupConfiguration settings)
        {
            // Only Oracle is affected: with no Oracle home found, backup and restore are both
            // disabled, and the warning is shown only when a backup had been requested.
            if (settings.Database.Platform == DatabaseServerType.Oracle)
            {
                var installedOracleHomes = OracleHomesFinder.FindOracleHomes(true);
                if (installedOracleHomes.Count == 0)
                {
                    if (settings.Backup.BackupDatabase)
                    {
                        ServerSetup.Console.Helpers.OutputHelper.WriteWarning(Strings.Texts.InstalledOracleServersAreMissing);
                    }

                    settings.Backup.BackupDatabase = false;
                    settings.Backup.RestoreDatabase = false;
                }
            }
        }

        /// <summary>
        /// The finder results are discarded; SQL Server needs nothing, and any platform other than
        /// the three listed throws NotSupportedException with the type name.
        /// </summary>
        private static void LogInstalledServers(DatabaseServerType databaseServer)
        {
            switch (databaseServer)
            {
                case DatabaseServerType.Oracle:
                    {
                        OracleHomesFinder.FindOracleHomes(true);
                    }

                    break;

                case DatabaseServerType.PostgreSql:
                    {
                        PostgrePathHelper.FindPostgreSqls();
                    }

                    break;
                
                case DatabaseServerType.SqlServer:
                    break;
                
                default:
                    throw new NotSupportedException(databaseServer.ToString());
            }
        }

        private static void SetDefaultConnectionParameters(DatabaseInfo databaseInfo)
        {
            // The gateway defaults are process-wide and set once; later calls return immediately.
            if (DatabaseGateway.DefaultParametersInitialized)
            {
                return;
            }

            var oracleDatabaseInfo = databaseInfo as OracleDatabaseInfo;

            var importUser = databaseInfo.User;
            // For Oracle the import password and owner come from the database user fields; on
            // other platforms the owner is the database name and the password is the login
            // password.
            var importUserPassword = oracleDatabaseInfo == null ? databaseInfo.Password : oracleDatabaseInfo.DatabaseUserPassword;
            var ownerUser = oracleDatabaseInfo == null ? databaseInfo.DatabaseName : oracleDatabaseInfo.DatabaseUser;

            DatabaseGateway.SetDefaultConnectionParameters(
                databaseInfo.Platform,
                databaseInfo.Server,
                importUser,
                importUserPassword,
                ownerUser,
                databaseInfo.Port);
        }

        /// <summary>
        /// Runs the group under the product culture and reports success; on any exception it rolls
        /// back and reports the error, and the connection is closed in every case.
        /// </summary>
        private static void Process(DatabaseInfo databaseInfo, SetupActionGroup actions)
        {
            try
            {
                ProductConfiguration.SetCurrentThreadCulture();
                actions.Run();
                Finished(null);
            }
            catch (Exception ex)
            {
                // A ServiceStartException is not logged here but is still rolled back and reported
                // by Finished.
                if (ex is not ServiceStartException)
                {
                    ServerSetup.Console.Helpers.ExceptionsHelper.LogException(ex);
                }

                if (databaseInfo != null)
                {
                    // A recorded previous version of "0" selects dropping the database; any other
                    // value selects restoring it from backup. The value is read from
                    // UpdateHistory, not from databaseInfo.
                    if (string.Equals(UpdateHistory.UpdateHistoryRecord.InitilalVersion.PrevDBVersion, "0"))
                    {
                        DropDatabase(databaseInfo, actions);
                    }
                    else
                    {
                        RestoreDatabase(databaseInfo, actions);
                    }
                }

                // Finished runs after the rollback, so the reported message is the original
                // failure and the exit code becomes -1 even when the rollback succeeds.
                Finished(ex);
            }
            finally
            {
                actions.CloseConnection();
            }
        }

        /// <summary>
        /// Appends a single drop action to the failed group and runs the group again; errors are
        /// printed and logged but never rethrown, so Process can still report the original failure.
        /// </summary>
        private static void DropDatabase(DatabaseInfo databaseInfo, SetupActionGroup actions)
        {
            try
            {
                ServerSetup.Console.Helpers.OutputHelper.WriteWarning(" * Удаление базы данных");

                var executeProcessLoggers = new CommonLoggerCollection(new ServerSetup.Console.Log.OutputCommonLogger());

                var dropDatabase = new SetupActionGroup(string.Empty)
                {
                    new DropDatabaseAction(databaseInfo, executeProcessLoggers),
                };

                actions.Add(dropDatabase);

                actions.Run();
            }
            catch (Exception ex)
            {
                ServerSetup.Console.Helpers.OutputHelper.WriteError(string.Empty);
                ServerSetup.Console.Helpers.OutputHelper.WriteError(ex.Message);
                SetupLogger.NLog.Error(ex);
            }
        }

        private static void RestoreDatabase(DatabaseInfo databaseInfo, SetupActionGroup actions)
        {
            try
            {
                // Restores only when the settings ask for it and CanRestore allows it; otherwise
                // it only warns. Like the drop, failures are printed and logged, never rethrown.
                if (Settings.Backup.RestoreDatabase && Settings.Backup.CanRestore)
                {
                    ServerSetup.Console.Helpers.OutputHelper.WriteWarning(Strings.Texts.RecoveringDatabase);
                    var executeProcessLoggers = new CommonLoggerCollection(new ServerSetup.Console.Log.OutputCommonLogger());

                    var restoreDatabase = new SetupActionGroup(string.Empty)
                    {
                        new RestoreDatabaseAction(Settings.Backup, databaseInfo, executeProcessLoggers),
                    };

                    // Files are restored too only when backup servers are listed and the database
                    // server is local.
                    if (Settings.Backup.ServerList.Count > 0 && databaseInfo.IsServerLocal)
                    {
                        restoreDatabase.Add(new RestoreFilesAction(Settings.Backup));
                    }

                    actions.Add(restoreDatabase);

                    actions.Run();
                }
                else
                {
                    ServerSetup.Console.Helpers.OutputHelper.WriteWarning(Strings.Texts.DatabaseRecoveringIsUnavailable);
                }
            }
            catch (Exception ex)
            {
                ServerSetup.Console.Helpers.OutputHelper.WriteError(string.Empty);
                ServerSetup.Console.Helpers.OutputHelper.WriteError(ex.Message);
                SetupLogger.NLog.Error(ex);
            }
        }

        /// <summary>
        /// Success prints a green line and leaves the exit code untouched; an error prints every
        /// line of the message trimmed and in red, for example "A\r\n B" as "A" and "B", and sets
        /// the exit code to -1.
        /// </summary>
        private static void Finished(Exception ex)
        {
            if (ex == null)
            {
                ServerSetup.Console.Helpers.OutputHelper.Write(string.Empty);
                ServerSetup.Console.Helpers.OutputHelper.Write($" * {Strings.Texts.SetupFinished}", ConsoleColor.Green);
                ServerSetup.Console.Helpers.OutputHelper.Write(string.Empty);
            }
            else
            {
                ServerSetup.Console.Helpers.OutputHelper.Write(string.Empty);
                ServerSetup.Console.Helpers.OutputHelper.Write($" ! {Strings.Texts.SetupError}", ConsoleColor.Red);
                ServerSetup.Console.Helpers.OutputHelper.Write(string.Empty);

                ex.Message
                    .Split('\n')
                    .Select(msg => msg.Trim())
                    .ForEach(m => ServerSetup.Console.Helpers.OutputHelper.Write(m, ConsoleColor.Red));
                ServerSetup.Console.Helpers.OutputHelper.Write(string.Empty);

                System.Environment.ExitCode = -1;
            }

            ServerSetup.Console.Helpers.LogHelper.TraceAppFinished();
        }

        /// <summary>
        /// Failures are printed only for visible actions; hidden actions produce no console output
        /// here.
        /// </summary>
        private static void OnActionFailed(ActionEventArgs args)
        {
            if (args.Action.Visible)
            {
                ServerSetup.Console.Helpers.OutputHelper.WriteError($"   {Strings.Texts.ErrorSuffix}: {args.Action}");
            }
        }

        private static void OnActionCompleted(ActionEventArgs args)
        {
        }

        /// <summary>
        /// Visible actions go to the console and the Info log, hidden ones only to the Trace log;
        /// any attached messages are printed and logged at Info in both cases.
        /// </summary>
        private static void OnActionRunning(ActionEventArgs args)
        {
            if (args.Action.Visible)
            {
                ServerSetup.Console.Helpers.OutputHelper.WriteInfo($" * {args.Action}");
                SetupLogger.NLog.Info(args.Action.ToString());
            }
            else
            {
                SetupLogger.NLog.Trace(args.Action.ToString());
            }

            if (args.Messages != null && args.Messages.Length > 0)
            {
                args.Messages.ForEach(m => ServerSetup.Console.Helpers.OutputHelper.Write($"    {m}"));
                args.Messages.ForEach(m => SetupLogger.NLog.Info($"    {m}"));
            }
        }

        /// <summary>
        /// Standalone restore: parses the restore switch into connection and backup parameters,
        /// then runs a group that creates an empty database or user and restores the backup file
        /// into it.
        /// </summary>
        private static void RestoreDatabase()
        {
            var database = new SetupDatabaseInfo();
            string backupFilePath = null;

            // The value is a comma-separated list of name:value pairs such as
            // Path:'D:\b\MyDb_1_22_333\x.bak',Platform:PostgreSql; commas always separate pairs,
            // so a value containing a comma is split.
            var restoreParameters = Switches[ServerSetup.Console.Args.CommandLineArgument.RestoreKey.Value].Split(',');
            foreach (var restoreParameter in restoreParameters)
            {
                var restoreParam = restoreParameter.Trim();
                // Only the first colon separates name from value, so a Windows drive path keeps
                // its own colon; entries without any colon are skipped.
                var firstIndex = restoreParam.IndexOf(':');

                if (firstIndex != -1)
                {
                    var name = restoreParam.Substring(0, firstIndex).TrimEnd();
                    var value = restoreParam.Substring(firstIndex + 1).TrimStart();

                    // One pair of enclosing single quotes is stripped; a lone quote character of
                    // length 1 is left as it is.
                    if (value.Length >= 2 && value[0] == '\'' && value[value.Length - 1] == '\'')
                    {
                        value = value.Substring(1, value.Length - 2);
                    }

                    // Names match case-insensitively, and unknown names are ignored.
                    if (name.Equals("Path", StringComparison.OrdinalIgnoreCase))
                    {
                        backupFilePath = value;
                    }
                    else if (name.Equals("Platform", StringComparison.OrdinalIgnoreCase))
                    {
                        // An unparsable Platform, Port or UseWindowsIdentity value throws
                        // InvalidOperationException carrying the value; this runs outside the try
                        // below, so it propagates out of Run.
                        database.Platform = Enum.TryParse(value, out DatabaseServerType platform) ? platform : throw new InvalidOperationException(value);
                    }
                    else if (name.Equals("Server", StringComparison.OrdinalIgnoreCase))
                    {
                        database.Server = value;
                    }
                    else if (name.Equals("Port", StringComparison.OrdinalIgnoreCase))
                    {
                        database.Port = int.TryParse(value, out var port) ? port : throw new InvalidOperationException(value);
                    }
                    else if (name.Equals("DatabaseName", StringComparison.OrdinalIgnoreCase))
                    {
                        database.DatabaseName = value;
                    }
                    else if (name.Equals("DatabasePassword", StringComparison.OrdinalIgnoreCase))
                    {
                        database.DatabasePassword = value;
                    }
                    else if (name.Equals("User", StringComparison.OrdinalIgnoreCase))
                    {
                        database.User = value;
                    }
                    else if (name.Equals("Password", StringComparison.OrdinalIgnoreCase))
                    {
                        database.Password = value;
                    }
                    else if (name.Equals("DatabaseFolder", StringComparison.OrdinalIgnoreCase))
                    {
                        database.DatabaseFolder = value;
                    }
                    else if (name.Equals("UseWindowsIdentity", StringComparison.OrdinalIgnoreCase))
                    {
                        database.UseWindowsIdentity = bool.TryParse(value, out var useWindowsIdentity) ? useWindowsIdentity : throw new InvalidOperationException(value);
                    }
                    else if (name.Equals("ServerHomePath", StringComparison.OrdinalIgnoreCase))
                    {
                        database.ServerHomePath = value;
                    }
                }
            }

            // A missing file, or no Path pair at all since File.Exists returns false for null,
            // throws InvalidOperationException, also outside the try.
            if (!File.Exists(backupFilePath))
            {
                throw new InvalidOperationException(backupFilePath);
            }

            // The server defaults to localhost, and the database name to one derived from the
            // backup folder name.
            if (string.IsNullOrEmpty(database.Server))
            {
                database.Server = "localhost";
            }

            if (string.IsNullOrEmpty(database.DatabaseName))
            {
                database.DatabaseName = GetDatabaseName(backupFilePath);
            }

            // The backup keeps the containing folder as Path and the full file path as Name.
            var path = Path.GetDirectoryName(backupFilePath);
            var databaseInfo = database.CreateDatabaseInfo();
            if (databaseInfo is SqlDatabaseInfo sqlDatabaseInfo)
            {
                // A restore from the console always reads the given backup file.
                sqlDatabaseInfo.Mode = SqlDatabaseInfo.RestoreMode.OutsideFile;
            }

            var backup = new BackupParameters
            {
                DatabaseName = database.DatabaseName,
                Path = path,
                Name = backupFilePath,
            };

            if (databaseInfo.Platform == DatabaseServerType.PostgreSql)
            {
                // For PostgreSQL the backup format letter is chosen from the file extension.
                backup.BackupFormat = GetPostgreBackupFormat(backupFilePath);
            }

            try
            {
                // Pooling stays off until the PostgreSQL database has been created; a delegate
                // action in ProcessRestoreDatabase switches it back.
                PostgreSqlDatabaseGateway.AllowUsePooling = false;

                var executeProcessLoggers = new CommonLoggerCollection(new ServerSetup.Console.Log.OutputCommonLogger());
                DatabaseAction.ExecuteProcessLoggers = executeProcessLoggers;

                var actions = new SetupActionGroup(Strings.Texts.RestoreBackup)
                {
                    new DelegateAction(ProductConfiguration.SetCurrentThreadCulture),
                };

                actions.Running += OnActionRunning;
                actions.Completed += OnActionCompleted;
                actions.Failed += OnActionFailed;

                // WhatIf lists the group as built so far and returns; the finally block still
                // runs.
                if (Switches.ContainsKey(ServerSetup.Console.Args.CommandLineArgument.WhatIf.Value))
                {
                    ServerSetup.Console.Helpers.OutputHelper.WriteInfo(Strings.Texts.ActionsList);

                    actions.ForEach(action =>
                    {
                        var str = action.ToString();
                        if (!string.IsNullOrEmpty(str))
                        {
                            ServerSetup.Console.Helpers.OutputHelper.WriteInfo($" * {str}");
                        }
                    });

                    return;
                }

                ServerSetup.Console.Helpers.OutputHelper.WriteInfo(Strings.Texts.ActionsRunning);

                ProcessRestoreDatabase(database, databaseInfo, backup, actions);
            }
            catch (Exception ex)
            {
                ServerSetup.Console.Helpers.OutputHelper.WriteError(ExceptionHelper.ExceptionToString(ex));
            }
            finally
            {
                databaseInfo?.Dispose();

                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    EventLogWatcher.StopWatch();
                }

                if (Switches.ContainsKey(ServerSetup.Console.Args.CommandLineArgument.PressKey.Value))
                {
                    ServerSetup.Console.Helpers.OutputHelper.PressAnyKey();
                }
            }
        }

        /// <summary>
        /// Appends the platform's creation actions, then the restore, and runs the group; unlike
        /// Process there is no rollback, and a failure only reaches Finished. A platform other than
        /// the three handled gets no creation action.
        /// </summary>
        private static void ProcessRestoreDatabase(SetupDatabaseInfo database, DatabaseInfo databaseInfo, BackupParameters backup, SetupActionGroup actions)
        {
            try
            {
                ProductConfiguration.SetCurrentThreadCulture();
                var executeProcessLoggers = new CommonLoggerCollection(new ServerSetup.Console.Log.OutputCommonLogger());

                switch (databaseInfo.Platform)
                {
                    case DatabaseServerType.SqlServer:
                    {
                        // The database is created in the given folder before the compatibility
                        // level is set and the backup restored.
                        actions.Add(new CreateSqlDatabaseAction(databaseInfo, database.DatabaseFolder, false));
                        actions.Add(new SetDbCompatibilityLevelAction());
                    }

                    break;

                    case DatabaseServerType.PostgreSql:
                    {
                        actions.Add(new CreatePostgreSqlDatabaseAction(databaseInfo, database.DatabaseFolder, false));
                        // Pooling returns to the configured option only as a group step after the
                        // database exists.
                        actions.Add(new DelegateAction(() => PostgreSqlDatabaseGateway.AllowUsePooling = ConnectionPoolingOptions.UsePooling, string.Empty));
                    }

                    break;

                    case DatabaseServerType.Oracle:
                    {
                        actions.Add(new CreateOracleUserAction(databaseInfo, database.DatabaseFolder, false));
                    }

                    break;
                }

                // The restore is always appended last, after any creation actions above.
                actions.Add(new RestoreDatabaseAction(backup, databaseInfo, executeProcessLoggers));

                actions.Run();

                Finished(null);
            }
            catch (Exception ex)
            {
                Finished(ex);
            }
            finally
            {
                actions.CloseConnection();
            }
        }

        /// <summary>
        /// Maps the extension to a pg_dump format letter: .sql gives p (plain), .custom gives c,
        /// .tar gives t, and anything else, including no extension, gives d (directory); "x.TAR"
        /// gives t because case is ignored.
        /// </summary>
        private static string GetPostgreBackupFormat(string filePath)
        {
            string backupFormat;
            var extension = Path.GetExtension(filePath);

            if (extension.Equals(".sql", StringComparison.OrdinalIgnoreCase))
            {
                backupFormat = "p";
            }
            else if (extension.Equals(".custom", StringComparison.OrdinalIgnoreCase))
            {
                backupFormat = "c";
            }
            else if (extension.Equals(".tar", StringComparison.OrdinalIgnoreCase))
            {
                backupFormat = "t";
            }
            else
            {
                backupFormat = "d";
            }

            return backupFormat;
        }

        /// <summary>
        /// Takes the name of the folder holding the backup and, when it is longer than four
        /// characters, strips a trailing part made of three underscore-led groups of digits, dots
        /// and hyphens. For example MyDb_1_22_333 is scanned back over 333, _, 22, _, 1 and cut at
        /// the third underscore, giving MyDb.
        /// </summary>
        private static string GetDatabaseName(string filePath)
        {
            var databaseName = new FileInfo(filePath).Directory?.Name;

            if (databaseName?.Length > 4)
            {
                var separateSourceCount = 0;
                // The scan stops at any character other than an underscore, digit, dot or hyphen,
                // so MyDb_x_1 stops at x and is kept whole, as is any name with fewer than three
                // underscores in its trailing run.
                for (var i = databaseName.Length - 1; i >= 0; i--)
                {
                    var charCode = databaseName[i];
                    if (charCode == '_')
                    {
                        separateSourceCount++;
                        if (separateSourceCount == 3)
                        {
                            databaseName = databaseName.Substring(0, i);
                            break;
                        }

                        continue;
                    }

                    if (charCode != '.' && charCode != '-' && !char.IsDigit(charCode))
                    {
                        break;
                    }
                }
            }

            // A missing, empty or whitespace name, including the empty result of cutting a name
            // such as _1_2_3, falls back to SelroLiaDOCs.
            return string.IsNullOrWhiteSpace(databaseName) ? "SelroLiaDOCs" : databaseName;
        }
    }
}
