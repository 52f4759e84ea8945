/*
 * Validation steps for the console tools, each ending the run either with an exception or through
 * AppTerminateHelper.Quit with its own negative exit code. The database checks come in two forms:
 * CheckDatabase throws on bad connection settings, while CheckDatabaseInfo inspects an opened
 * DatabaseInfo and exits the process. The remaining checks cover the .NET Framework version, an
 * empty switch list and the configuration file path. They resolve their output and exit helpers
 * from DI.Container.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autofac;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.Database.Setup;
using SelroLia.DOCs.Server.Common;
using SelroLia.DOCs.ServerSetup.Actions.Extensions;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace ConsoleCommons.Helpers
{
    public class ChecksHelper
    {
        public virtual void CheckDatabaseInfo(DatabaseInfo databaseInfo, bool checkIsDocsDatabase)
        {
            // A null info throws, whereas the following checks describe an unreachable server or
            // database and exit the process instead.
            if (databaseInfo == null)
            {
                LoggerHelper.LogError("! databaseInfo is null");
                throw new ArgumentNullException(nameof(databaseInfo));
            }
            if (databaseInfo.Database == null)
            {
                LoggerHelper.LogError("! databaseInfo.Database");
                // Server and user may be null here, so placeholders keep the message readable.
                // Because Quit exits, the later checks are reached only when the earlier ones
                // pass.
                DI.Container.Resolve<AppTerminateHelper>().Quit("Сервер баз данных недоступен: " +
                    $"'{databaseInfo.Server ?? "[SERVER]"}:{databaseInfo.Port}" +
                    $"/{databaseInfo.User ?? "[USER]"}'", -21, true);
            }
            if (!databaseInfo.Exists)
            {
                LoggerHelper.LogError("! databaseInfo.Database not exists");
                DI.Container.Resolve<AppTerminateHelper>().Quit("База данных недоступна или не найдена: " +
                    $"'{databaseInfo.DatabaseName}' ({databaseInfo.Server}:{databaseInfo.Port}" +
                    $"/{databaseInfo.User})", -22, true);
            }
            // This check runs only when the caller asks for it, and only after the database is
            // confirmed to exist.
            if (checkIsDocsDatabase && !databaseInfo.IsDOCsDatabase)
            {
                LoggerHelper.LogError("! Программа поддерживает только базы данных, созданные в SelroLiaDOCs");
                DI.Container.Resolve<AppTerminateHelper>().Quit("Программа поддерживает только " +
                    $"базы данных, созданные в SelroLiaDOCs: " +
                    $"'{databaseInfo.DatabaseName}' ({databaseInfo.Server}:{databaseInfo.Port}" +
                    $"/{databaseInfo.User})", -23, true);
            }
        }

        public static void CheckDatabase(SetupDatabaseInfo database)
        {
            if (database == null)
            {
                LoggerHelper.LogError("! database is null");
                throw new ArgumentNullException(nameof(database));
            }
            if (string.IsNullOrWhiteSpace(database.Server))
            {
                LoggerHelper.LogError("! database.Server не задан");
                throw new ArgumentNullException("Server");
            }
            if (string.IsNullOrWhiteSpace(database.DatabaseName))
            {
                LoggerHelper.LogError("! database.DatabaseName не задан");
                throw new ArgumentNullException("DatabaseName");
            }
            // Accepted ports are 1024 through 65535. For example, 1023 or 0 throws and 1433
            // passes.
            if (database.Port <= 1023 || database.Port > 65535)
            {
                LoggerHelper.LogError("! database.Port = '{0}', за границами допустимых значений", database.Port);
                throw new ArgumentOutOfRangeException("Port");
            }
        }

        /// <summary>
        /// Проверка настроек
        /// </summary>
        /// <param name="settings">Настройки</param>
        /// <exception cref="ArgumentNullException">Настройки не заданы</exception>
        /// <seealso cref="CheckDatabase(SetupDatabaseInfo)"/>
        public virtual void CheckSettings(object settings)
        {
            // Only a null check is made; the contents of the settings are not inspected here.
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }
        }

        /// <summary>
        /// Проверка корректности конфигурации .NET Framework
        /// </summary>
        /// <remarks>
        /// При неверной конфигурации выполняется <see cref="Environment.Exit">завершение программы</see>
        /// </remarks>
        public static void CheckNetFrameworkVersion()
        {
            // The thread culture is set before the check and before the warning text is read from
            // resources.
            ProductConfiguration.SetCurrentThreadCulture();
            if (!FrameworkInfoManager.CheckFrameworkVersion())
            {
                string message = Strings.Messages.FrameworkNotInstalledWarning;
                // Quit's defaults apply here: the message is logged as an error, the tool waits
                // for a key and the process exits with -2.
                DI.Container.Resolve<AppTerminateHelper>().Quit(message, -2);
            }
        }

        public static void CheckSwitches(List<string> switches)
        {
            if (switches.IsNullOrEmpty())
            {
                // The usage is written without closing the app (a tool's WriteArgumentsInfo(true) ends
                // it with 0), so the run ends with -12.
                DI.Container.Resolve<OutputHelper>().WriteArgumentsInfo(false);
                DI.Container.Resolve<AppTerminateHelper>().Quit(-12);
            }
        }

        public static void CheckConfigurationFilePath(string configurationFilePath, List<string> switches)
        {
            // Only the bare and slash forms of new are accepted. The switch is lowercased before
            // comparison, so "/NEW" matches.
            var configurationFileAllowedSwitches = new List<string> { "new", "/new" };
            // A missing file is tolerated only when new is present. For example, switches ["go"]
            // with no file exit with -10, while ["new"] returns normally.
            if (string.IsNullOrEmpty(configurationFilePath) || !File.Exists(configurationFilePath))
            {
                if (!switches.Exists(sw => configurationFileAllowedSwitches.Contains(sw.ToLower())))
                {
                    string message = "Не задан конфигурационный файл";
                    // An empty path reports that no file was given; a non-empty path that does not
                    // exist is named in the message.
                    if (!string.IsNullOrEmpty(configurationFilePath))
                    {
                        message = "Не найден конфигурационный файл:"
                            + Environment.NewLine + "'" + configurationFilePath + "'";
                    }
                    DI.Container.Resolve<AppTerminateHelper>().Quit(message, -10);
                }
            }
        }
    }
}
