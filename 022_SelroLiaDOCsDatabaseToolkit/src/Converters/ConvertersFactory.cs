/*
 * Static helpers for the conversion tool. The first picks a converter class for the target server.
 * The second builds a setup configuration that only sets up the database and leaves every service
 * off. The third copies details read from the live database into a configuration it is given, such
 * as one from CreateConfiguration. In doing so it overwrites the placeholder DatabaseVersion that
 * CreateConfiguration sets.
 */
using System;
using System.Security.Principal;
using System.Threading;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Enums;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.DatabaseToolkit.Actions;
using SelroLia.DOCs.DatabaseToolkit.Properties;
using SelroLia.DOCs.DatabaseToolkit.Setup;

namespace SelroLia.DOCs.DatabaseToolkit.Converters
{
    /// <summary>
    /// Фабричный класс используемый для создания объектов-конвертеров между базами данных
    /// </summary>
    public static class ConvertersFactory
    {
        /// <summary>
        /// Функция создает объект-конвертер требуемого типа в зависимости от типа базы данных в которую осуществляется перенос настроек
        /// </summary>
        /// <param name="database">База данных в которую осуществляется перенос настроек</param>
        /// <param name="token"></param>
        /// <param name="options">Параметры конвертирования</param>
        /// <param name="progress">Делегат общего прогресса выполнения</param>
        /// <param name="localProgress">Делегат локального прогресса выполнения</param>
        /// <param name="canConvertTable">Функция проверки существования таблицы в словаре</param>
        /// <param name="restoreFromTable">Таблица в словаре, из которой происходит перенос данных</param>
        /// <param name="skipRows">Количество строк, которые не следует переносить</param>
        /// <returns></returns>
        public static DatabaseConverter CreateDatabaseConverter(DatabaseGateway database, CancellationToken token, DatabaseConverterOptions options, Action<string, int, int> progress, Action<string, long, long> localProgress, Func<string, bool> canConvertTable, string restoreFromTable = null, long skipRows = 0)
        {
            // This check runs before database.DatabaseServer is read, which would otherwise throw
            // a NullReferenceException.
            if (database == null)
                throw new ArgumentNullException(nameof(database));

            // SqlServer is the only case, so every other server type falls through to the
            // exception below.
            switch (database.DatabaseServer)
            {
                case DatabaseServerType.SqlServer:
                    return new SqlDatabaseConverter(database, token, options, progress, localProgress, canConvertTable, restoreFromTable, skipRows);
            }

            // The message carries the database name and the server type. For example, a database
            // named Docs on an unsupported server gives 'Docs': followed by that type's enum name.
            throw new PlatformNotSupportedException($"'{database.DatabaseName}': {database.DatabaseServer}");
        }

        /// <summary>
        /// Функция создает конфигурацию настройки для переноса настроек из рабочей базы
        /// </summary>
        /// <param name="database">Настраиваемая база данных</param>
        /// <returns></returns>
        public static SetupConfiguration CreateConfiguration(DatabaseGateway database)
        {
            // Nested initializers written without new assign into sub-objects the
            // SetupConfiguration instance already holds, so its constructor must create them. Here
            // database is not checked for null, and a null argument throws at the first property
            // read. The app, file and event servers are kept from installing, starting or
            // uninstalling, with start mode Disabled, and restore is off. UseWindowsIdentity is
            // true exactly when the gateway has no user name.
            var configuration = new SetupConfiguration
            {
                AppServerConfig =
                {
                    InstallServer = false,
                    StartServer = false,
                    UninstallServer = false,
                    StartMode = ServiceStartMode.Disabled
                },
                FileServerConfig =
                {
                    InstallServer = false,
                    StartServer = false,
                    UninstallServer = false,
                    StartMode = ServiceStartMode.Disabled
                },
                EventServerConfig =
                {
                    InstallServer = false,
                    StartServer = false,
                    UninstallServer = false,
                    StartMode = ServiceStartMode.Disabled,
                },
                Backup =
                {
                    CanRestore = false,
                    RestoreDatabase = false
                },
                Database =
                {
                    Server = database.ServerName,
                    DatabaseName = database.DatabaseName,
                    DatabasePassword = database.Password,
                    Platform = database.DatabaseServer,
                    Port = database.Port,
                    User = database.UserName,
                    UseWindowsIdentity = String.IsNullOrEmpty(database.UserName)
                },
                Switches =
                {
                    AllowSkipBackup = true,
                    DropDatabase = false,
                    IsCustomSetup = false,
                    LinkAdmin = false,
                    RefreshAccesses = true,
                    RestoreSettings = false,
                    SetupAdminAccount = false,
                    SetupApplicationServer = false,
                    SetupDatabase = true,
                    SetupEventService = false,
                    SetupFileServer = false,
                    SkipUndoCheckOutAction = true,
                    StartServices = false
                },
                Context =
                {
                    SelectedDatabaseExists = true,
                    DatabaseVersion = 15045
                }
            };

            // Only four switches are true: SetupDatabase, RefreshAccesses, AllowSkipBackup and
            // SkipUndoCheckOutAction. Context starts with SelectedDatabaseExists true and
            // DatabaseVersion 15045, and LoadDatabaseDetails replaces that version with the value
            // read from the database.
            return configuration;
        }

        /// <summary>
        /// Получение сведений об исходной базе данных
        /// </summary>
        /// <param name="database">База данных</param>
        /// <param name="configuration">Параметры конфигурации</param>
        public static void LoadDatabaseDetails(DatabaseGateway database, SetupConfiguration configuration)
        {
            // The DatabaseInfo is disposed as soon as its four values are copied, so the
            // configuration keeps plain values and no reference to the info object.
            using (var databaseInfo = DatabaseInfo.CreateDatabaseInfo(database))
            {
                configuration.Context.DatabaseVersion = databaseInfo.DatabaseVersion;
                configuration.Context.ProgramVersion = databaseInfo.ProgramVersion;
                configuration.Context.IsDocsDatabase = databaseInfo.IsDOCsDatabase;
                configuration.Context.IsServerLocal = databaseInfo.IsServerLocal;
            }
        }
    }
}
