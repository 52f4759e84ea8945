/*
 * Reads, writes and prepares setup configurations, and marks which configurations are already in a
 * database. Load picks binary or XML by file extension and fills in the configuration file path.
 * It then loads the linked ConfigurationFile, decrypts the passwords and tidies the lists; a
 * missing file or any exception falls back to Create. Save encrypts four password fields in place,
 * serializes, and in its finally block decrypts them again. Context.PasswordsEncrypted is the
 * shared flag telling Load and Save which state those fields are in. GetSetupConfigurations sets
 * Installed, Included and Required flags from the database's list of installed configurations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseToolkit.Extensions;
using SelroLia.DOCs.FileServerConfig;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.ServerConfig;

namespace SelroLia.DOCs.DatabaseToolkit.Setup
{
    /// <summary>
    /// Фабрика для создания конфигураций установки. 
    /// </summary>
    public static class SetupConfigurationFactory
    {
        /// <summary>
        /// Создает экземпляр конфигурации установки.
        /// </summary>
        /// <param name="fileName">Имя файла конфигурации установки.</param>
        /// <param name="setupConfigurationFilePath">Путь к файлу настроек установки.</param>
        /// <returns>Конфигурация установки.</returns>
        public static SetupConfiguration Create(string fileName, string setupConfigurationFilePath)
        {
            // The nested initializer for Context assigns into the object the SetupConfiguration
            // constructor already created, so Context must be non-null after construction. The
            // flag is false because a fresh configuration holds no encrypted values.
            return new SetupConfiguration
            {
                ConfigurationFile = new ConfigurationFile(),
                FileReferenceStorages = new List<FileReferenceStorage>(),
                Context =
                {
                    ConfigurationFilePath = setupConfigurationFilePath,
                    SetupConfigurationFileName = fileName,
                    PasswordsEncrypted = false,
                }
            };
        }

        /// <summary>
        /// Загружает конфигурацию установки из файла.
        /// </summary>
        /// <param name="fileName">Имя файла с конфигурацией.</param>
        /// <param name="setupConfigurationFilePath">Путь к файлу настроек установки.</param>
        /// <returns>Конфигурация установки.</returns>
        public static SetupConfiguration Load(string fileName, string setupConfigurationFilePath = "")
        {
            ToolkitLogger.NLog.Info(Environment.NewLine);

            ToolkitLogger.NLog.Info($@"Загрузка настроек:");
            ToolkitLogger.NLog.Info($@" Файл настроек:                   '{GetFullFileName(setupConfigurationFilePath)}'");
            ToolkitLogger.NLog.Info($@" Файл конфигураций:               '{GetFullFileName(fileName)}'");

            // Any name not ending in ".xml" in any letter case is read as binary: "setup.XML "
            // gives XML, "setup.cfg" gives binary. Trailing spaces are trimmed only for this
            // check; File.Exists still gets the untrimmed name.
            bool isBinary = !fileName.ToLowerInvariant().TrimEnd().EndsWith(".xml");

            try
            {
                // A missing file skips everything below and reaches the Create fallback without
                // logging an error.
                if (File.Exists(fileName))
                {
                    SetupConfiguration configuration = isBinary
                        ? BinarySerializerHelper.OpenBinary<SetupConfiguration>(fileName)
                        : XmlSerializerHelper.OpenXml<SetupConfiguration>(fileName);

                    // A path stored in the file wins; the argument is used only when the stored
                    // path is empty. With the default "" and no stored path, LoadConfigurationFile
                    // returns an empty ConfigurationFile.
                    if (String.IsNullOrEmpty(configuration.Context.ConfigurationFilePath))
                    {
                        configuration.Context.ConfigurationFilePath = setupConfigurationFilePath;
                    }

                    configuration.ConfigurationFile = LoadConfigurationFile(configuration.Context.ConfigurationFilePath);
                    configuration.Context.SetupConfigurationFileName = fileName;

                    // Only the first storage is dropped, and only when at least two exist; a
                    // single storage is kept.
                    if (configuration.FileServerConfig.Storages.Count > 1)
                    {
                        configuration.FileServerConfig.Storages.RemoveAt(0);
                    }

                    // Расшифровываем пароли
                    try
                    {
                        ToolkitLogger.NLog.Info($@" Пароли зашифрованы:              {configuration.Context.PasswordsEncrypted.AsReadable()}");

                        // All four values are decrypted before any field is assigned. If one
                        // Decrypt call throws, none of the fields change.
                        if (configuration.Context.PasswordsEncrypted)
                        {
                            string plainTextDatabasePassword = SetupConfigurationExtension.Decrypt(configuration.Database.Password);
                            string plainTextDatabaseUserPassword = SetupConfigurationExtension.Decrypt(configuration.Database.DatabasePassword);
                            string plainTextAppServerConfigPassword = SetupConfigurationExtension.Decrypt(configuration.AppServerConfig.Password);
                            string plainTextAdminPassword = SetupConfigurationExtension.Decrypt(configuration.Context.AdminPassword);

                            // The decrypted values replace the stored ones when at least one of
                            // them is non-empty. When all four come back empty, the fields keep
                            // their loaded values.
                            if (!String.IsNullOrEmpty(plainTextDatabasePassword) || !String.IsNullOrEmpty(plainTextDatabaseUserPassword) || !String.IsNullOrEmpty(plainTextAppServerConfigPassword) || !String.IsNullOrEmpty(plainTextAdminPassword))
                            {
                                ToolkitLogger.NLog.Info($@" * пароли успешно расшифрованы");

                                configuration.Database.Password = plainTextDatabasePassword;
                                configuration.Database.DatabasePassword = plainTextDatabaseUserPassword;
                                configuration.AppServerConfig.Password = plainTextAppServerConfigPassword;
                                configuration.Context.AdminPassword = plainTextAdminPassword;
                            }
                        }
                    }
                    catch
                    {
                        ToolkitLogger.NLog.Info($@" ! Ошибка дешифровки паролей");
                    }

                    // The flag is cleared whatever happened above, even after a decryption error,
                    // so Save will treat the current field values as plain text.
                    configuration.Context.PasswordsEncrypted = false;

                    // Установим дефолтные дни бэкапа. 
                    if (configuration.AppServerConfig.Tasks.IsEmptyDays)
                    {
                        configuration.AppServerConfig.Tasks.SetDefaultDays();
                    }

                    // Duplicates are merged by FileReferenceStorage's own equality, so what counts
                    // as a duplicate depends on that type's Equals.
                    if (configuration.FileReferenceStorages.Count > 1)
                    {
                        configuration.FileReferenceStorages = configuration.FileReferenceStorages.Distinct().ToList();
                    }

                    configuration.TraceConfiguration("Загруженные данные");

                    return configuration;
                }
            }
            catch (Exception exception)
            {
                // Any exception in the block is logged and swallowed, including serializer and
                // ConfigurationFile errors. The caller then gets a fresh configuration from Create
                // rather than an exception.
                ToolkitLogger.NLog.Error(exception);
            }

            return Create(fileName, setupConfigurationFilePath);
        }

        /// <summary>
        /// Сохраняет конфигурацию установки в файл.
        /// </summary>
        /// <param name="config">Конфигурация установки.</param>
        /// <param name="fileName">Имя файла для сохранения.</param>
        /// <param name="asBinary">Если имеет значение <b>true</b>, то сохраняет конфигурацию установки в бинарный файл.</param>
        public static void Save(this SetupConfiguration config, string fileName, bool asBinary = false)
        {
            try
            {
                ToolkitLogger.NLog.Info(Environment.NewLine);
                ToolkitLogger.NLog.Info($@"Сохранение настроек:");
                ToolkitLogger.NLog.Info($@" Файл настроек:                   '{GetFullFileName(fileName)}'");
                ToolkitLogger.NLog.Info($@" Файл конфигураций:               '{GetFullFileName(config.Context.ConfigurationFilePath)}'");

                // The name is set before serialization, so the written file records the name it
                // was saved under.
                config.Context.SetupConfigurationFileName = fileName;

                // Encryption runs once, only when the fields are plain and DisableEncryption is
                // off. Setting the flag true makes it part of the saved data, which tells Load to
                // decrypt on the next read.
                if (!config.Context.PasswordsEncrypted && !config.Context.DisableEncryption)
                {
                    config.Database.Password = SetupConfigurationExtension.Encrypt(config.Database.Password);
                    config.Database.DatabasePassword = SetupConfigurationExtension.Encrypt(config.Database.DatabasePassword);
                    config.AppServerConfig.Password = SetupConfigurationExtension.Encrypt(config.AppServerConfig.Password);
                    config.Context.AdminPassword = SetupConfigurationExtension.Encrypt(config.Context.AdminPassword);

                    config.Context.PasswordsEncrypted = true;
                }

                // Duplicates are merged by the same equality rule as in Load, so the saved list
                // matches what Load would produce.
                if (config.FileReferenceStorages.Count > 1)
                {
                    config.FileReferenceStorages = config.FileReferenceStorages.Distinct().ToList();
                }

                // The format comes only from asBinary, but Load decides by extension. A file saved
                // in binary under a ".xml" name would therefore be read back as XML.
                if (asBinary)
                {
                    BinarySerializerHelper.SaveBinary(fileName, config);
                }
                else
                {
                    XmlSerializerHelper.SaveXml(fileName, config);
                }
            }
            finally
            {
                // Расшифровываем снова, так как иначе плацдарм для следующей установки будет иметь нечитаемые пароли, 
                //  это влечет ошибки при установке, например, серверов файлов и приложений SelroLia.DOCs 

                if (config.Context.PasswordsEncrypted)
                {
                    // The finally block also runs when serialization throws, so the caller's
                    // object gets its plain passwords back before the exception propagates. When
                    // DisableEncryption was set, the flag is still false and nothing is decrypted
                    // here.
                    config.Database.Password = SetupConfigurationExtension.Decrypt(config.Database.Password);
                    config.Database.DatabasePassword = SetupConfigurationExtension.Decrypt(config.Database.DatabasePassword);
                    config.AppServerConfig.Password = SetupConfigurationExtension.Decrypt(config.AppServerConfig.Password);
                    config.Context.AdminPassword = SetupConfigurationExtension.Decrypt(config.Context.AdminPassword);

                    config.Context.PasswordsEncrypted = false;
                }

                // Tracing sits in finally, so it logs the plain-text state after both success and
                // failure.
                config.TraceConfiguration("Сохранённые данные");
            }
        }

        /// <summary>
        /// Загружает данные из конфигурационного файла установки.
        /// </summary>
        /// <param name="сonfigurationFilePath">Путь к файлу конфигурации.</param>
        /// <returns>Конфигурация, загруженная из файла.</returns>
        public static ConfigurationFile LoadConfigurationFile(string сonfigurationFilePath)
        {
            // Null or empty input gives an empty ConfigurationFile, with no file lookup.
            if (String.IsNullOrEmpty(сonfigurationFilePath))
            {
                return new ConfigurationFile();
            }

            FileInfo configurationFile = new FileInfo(сonfigurationFilePath);

            // A path not found from the current directory is tried against the executing
            // assembly's directory. For example, "Configs\a.xml" with the assembly in C:\Tool
            // becomes C:\Tool\Configs\a.xml. An absolute path is returned unchanged by
            // Path.Combine, so it just fails the same check again.
            if (!configurationFile.Exists)
            {
                FileInfo location = new FileInfo(Assembly.GetExecutingAssembly().Location);
                configurationFile = new FileInfo(Path.Combine(location.DirectoryName, сonfigurationFilePath));
            }

            // A path missing in both places also gives an empty ConfigurationFile, not an error.
            if (configurationFile.Exists)
            {
                return ConfigurationFile.Load(configurationFile.FullName);
            }

            return new ConfigurationFile();
        }

        /// <summary>
        /// Заполняет контекст конфигурации.
        /// </summary>
        /// <param name="configuration">Конфигурация установки.</param>
        /// <param name="databaseInfo">Данные о базе данных.</param>
        internal static void FillContext(this SetupConfiguration configuration, DatabaseInfo databaseInfo)
        {
            // A null configuration or Context leaves the call without effect.
            if (configuration?.Context != null)
            {
                // DropDatabase forces version 0. Otherwise the version comes from databaseInfo, or
                // is 0 when databaseInfo is null.
                configuration.Context.DatabaseVersion = configuration.Switches.DropDatabase ? 0 : databaseInfo?.DatabaseVersion ?? 0;
                configuration.Context.SelectedDatabaseExists = databaseInfo?.Exists ?? false;
            }
        }

        /// <summary>
        /// Получает полное имя файла для указанного пути.
        /// </summary>
        /// <param name="fileName">Путь к файлу.</param>
        /// <returns>Полное имя файла.</returns>
        internal static string GetFullFileName(string fileName)
        {
            // Null or empty input is returned unchanged, because the FileInfo constructor throws
            // on an empty string; the log lines then print '' instead.
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }

            return new FileInfo(fileName).FullName;
        }

        /// <summary>
        /// Получает список конфигураций для установки.
        /// </summary>
        /// <param name="configurationFilePath">Путь к файлу с конфигурациями.</param>
        /// <param name="databaseInfo">Данные о базе данных.</param>
        /// <param name="replace">Если данный параметр имеет значение <b>true</b>, то указывается при замене базы.</param>
        /// <returns>Список конфигураций для установки.</returns>
        public static List<Configuration> GetSetupConfigurations(string configurationFilePath, DatabaseInfo databaseInfo, bool replace)
        {
            // Unlike LoadConfigurationFile, this has no empty-path check and no assembly-directory
            // fallback.
            ConfigurationFile configurationFile = ConfigurationFile.Load(configurationFilePath);

            // databaseInfo is dereferenced only when replace is false. When replace is true or the
            // version is below 73, the configurations come back exactly as loaded.
            if (!replace && databaseInfo.DatabaseVersion >= 73)
            {
                
                    List<string> installedConfigurations =
                        databaseInfo.GetInstalledConfigurations();

                    // For versions 73 to 97, two extra captions are added when their paired
                    // captions are present. For example, version 90 with "Примеры справочников"
                    // installed also marks "Примеры проектов".
                    if (databaseInfo.DatabaseVersion < 98)
                    {
                        if (installedConfigurations.Contains("Базовые справочники T-FLEX DOCs"))
                        {
                            installedConfigurations.Add("Управление проектами");
                        }

                        if (installedConfigurations.Contains("Примеры справочников"))
                        {
                            installedConfigurations.Add("Примеры проектов");
                        }
                    }

                    // An empty list leaves every flag as loaded from the file.
                    if (installedConfigurations.Count > 0)
                    {
                        foreach (Configuration item in configurationFile.Configurations)
                        {
                            // Included and Installed both get the result of an exact,
                            // case-sensitive caption match, so items not in the list are cleared
                            // as well as set.
                            item.Included = item.Installed = installedConfigurations.Contains(item.Caption);
                        }

                        // This second pass runs only after every Installed flag is final, so a
                        // dependency that is itself installed is left alone. It goes one level
                        // deep: dependencies of a newly required item are not visited unless that
                        // item is installed.
                        foreach (Configuration item in configurationFile.Configurations)
                        {
                            if (item.Installed)
                            {
                                foreach (Configuration dependency in item.Dependencies)
                                {
                                    if (!dependency.Installed)
                                    {
                                        // A missing dependency of an installed configuration is
                                        // forced into the setup and marked Required.
                                        dependency.Included = dependency.Required = true;
                                    }
                                }
                            }
                        }
                    }
                
            }

            // The same list objects from the loaded file are returned with their flags changed in
            // place.
            return configurationFile.Configurations;
        }
    }
}
