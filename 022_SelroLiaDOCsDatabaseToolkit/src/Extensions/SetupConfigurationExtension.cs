/*
 * Turns a setup configuration's database section into a platform-specific DatabaseInfo, checks
 * whether that database exists and is a DOCs database, and writes the whole configuration to the
 * log. Encrypt and Decrypt form a symmetric pair that derive the same AES key from an optional key
 * string, so text encrypted with one key only comes back with that same key. The setup factory
 * uses this pair to protect passwords around saving and loading. TraceConfiguration writes every
 * section at Info level and expects Database, Context, Switches and the three server sections to
 * be non-null.
 */
using System;
using System.ServiceProcess;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.DatabaseToolkit.Helpers;
using SelroLia.DOCs.DatabaseToolkit.Setup;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Queries;

namespace SelroLia.DOCs.DatabaseToolkit.Extensions
{
	/// <summary>
	/// Extension and static helpers shared by the setup code; none of them keeps state between
	/// calls.
	/// </summary>
	public static class SetupConfigurationExtension
	{
		public static DatabaseInfo CreateDatabaseInfo(this SetupConfiguration configuration)
		{
			// A null configuration passes null on to the SetupDatabase overload, which reads
			// database.Platform and so needs a non-null argument.
			return CreateDatabaseInfo(configuration?.Database);
		}

		public static DatabaseInfo CreateDatabaseInfo(this SetupDatabase database)
		{
			// Each platform takes a different subset of the settings: SQL Server gets server,
			// user, password and database name only; Oracle also gets DatabasePassword and
			// ServerHomePath; PostgreSQL also gets Port and ServerHomePath. Port is therefore
			// ignored for SQL Server and Oracle here.
			DatabaseServerType platform = database.Platform;
			switch (platform)
			{
				case DatabaseServerType.SqlServer:
				{
					return new SqlDatabaseInfo(database.Server, database.User, database.Password, database.DatabaseName);
				}

				case DatabaseServerType.Oracle:
				{
					return new OracleDatabaseInfo(database.Server, database.User, database.Password, database.DatabaseName, database.DatabasePassword)
						{
							ServerHomePath = database.ServerHomePath,
						};
				}

				case DatabaseServerType.PostgreSql:
				{
					return new PostgreSqlDatabaseInfo(database.Server, database.User, database.Password, database.DatabaseName, database.Port)
						{
							ServerHomePath = database.ServerHomePath,
						};
				}

				default:
				{
					// Any other platform value ends the call with an ApplicationException naming
					// the platform; DatabaseExists below turns that into false.
					throw new ApplicationException($@"Platform = {platform}");
				}
			}
		}

		public static bool DatabaseExists(this SetupConfiguration config)
		{
			try
			{
				// The DatabaseInfo is disposed when the block ends, including when a property read
				// throws.
				using (DatabaseInfo databaseInfo = config.Database.CreateDatabaseInfo())
				{
					// Both checks must pass: an existing database that is not a DOCs database also
					// gives false.
					return databaseInfo.Exists && databaseInfo.IsDOCsDatabase;
				}
			}
			catch
			{
			}

			// Reached only when creation or either check threw. Any such failure, including an
			// unsupported platform or a null Database, is reported as a missing database.
			return false;
		}

		public static string Encrypt(string plainText, string key = "")
		{
			// When key is null or empty, a fixed built-in string is used instead, so calls without
			// a key all share one key. The string is hashed by Encryptor.GetPasswordHash with the
			// argument 15, and the resulting bytes are reinterpreted as UTF-16 text to serve as
			// the AES key string.
			byte[] keyArray = Encryptor.GetPasswordHash(Encoding.Unicode.GetBytes(!string.IsNullOrEmpty(key) ? key : "<encryption-key>"), 15);
			return AESHelper.Encrypt(plainText, Encoding.Unicode.GetString(keyArray));
		}

		public static string Decrypt(string encryptedString, string key = "")
		{
			// Derives the key exactly as Encrypt does; a key argument different from the one used
			// to encrypt cannot recover the text.
			byte[] keyArray = Encryptor.GetPasswordHash(Encoding.Unicode.GetBytes(!string.IsNullOrEmpty(key) ? key : "<encryption-key>"), 15);
			return AESHelper.Decrypt(encryptedString, Encoding.Unicode.GetString(keyArray));
		}

		/// <summary>
		/// Проверяет, является ли указанный конфингурационный файл установки пустым.
		/// </summary>
		/// <param name="config">Конфигурация установки.</param>
		/// <returns><b>true</b> - если конфигурационный файл установки пустой, иначе - <b>false</b>.</returns>
		public static bool IsEmptyBackup(this SetupConfiguration config)
		{
			// Only Name is checked: a Backup object whose Name is null or empty counts as empty
			// whatever its other fields hold.
			return (config.Backup == null) || string.IsNullOrEmpty(config.Backup.Name);
		}

		/// <summary>
		/// Выводит в лог информацию о конфигурации.
		/// </summary>
		/// <param name="configuration">Конфигурация установки.</param>
		/// <param name="headerText">Заголовок.</param>
		/// <param name="traceReferences">Говорит о том, нужно выводить ли список справочников.</param>
		internal static void TraceConfiguration(this SetupConfiguration configuration, string headerText, bool traceReferences = false)
		{
			// Writes a blank line first so each dump is separated from earlier log output. Every
			// value is read without null guards except the storage and reference lists, so all
			// sections must be set before calling.
			ToolkitLogger.NLog.Info(Environment.NewLine);
			ToolkitLogger.NLog.Info($@"{headerText}:");
			ToolkitLogger.NLog.Info($@" Сервер:                          {configuration.Database.Server}");
			ToolkitLogger.NLog.Info($@" Платформа:                       {configuration.Database.Platform}");
			ToolkitLogger.NLog.Info($@" База данных:                     {configuration.Database.DatabaseName}");
			ToolkitLogger.NLog.Info($@" Порт:                            {configuration.Database.Port}");
			ToolkitLogger.NLog.Info($@" Каталог базы:                    '{configuration.Database.DatabaseFolder}'");
			ToolkitLogger.NLog.Info($@" Пользователь/схема:              {configuration.Database.User}");
			ToolkitLogger.NLog.Info($@" Аутентификация Windows:          {configuration.Database.UseWindowsIdentity.AsReadable()}");

			ToolkitLogger.NLog.Info("Переключатели:");

			ToolkitLogger.NLog.Info($@" Режим 'Только редактирование':   {configuration.Context.EditorModeOnly.AsReadable()}");
			ToolkitLogger.NLog.Info($@" Пользовательская установка:      {configuration.Switches.IsCustomSetup.AsReadable()}");
			ToolkitLogger.NLog.Info($@" Установить базу данных:          {configuration.Switches.SetupDatabase.AsReadable()}");
			ToolkitLogger.NLog.Info($@" Установить сервер приложений:    {configuration.Switches.SetupApplicationServer.AsReadable()}");
			ToolkitLogger.NLog.Info($@" Установить сервер файлов:        {configuration.Switches.SetupFileServer.AsReadable()}");
			ToolkitLogger.NLog.Info($@" Установить сервер оповещений:    {configuration.Switches.SetupEventService.AsReadable()}");
			ToolkitLogger.NLog.Info($@" Запустить службы:                {configuration.Switches.StartServices.AsReadable()}");
			ToolkitLogger.NLog.Info($@" Замена базы:                     {configuration.Switches.DropDatabase.AsReadable()}");
			ToolkitLogger.NLog.Info($@" Сбросить все настройки:          {configuration.Switches.RestoreSettings.AsReadable()}");
			ToolkitLogger.NLog.Info($@" Текущий пользователь как админ:  {configuration.Switches.LinkAdmin.AsReadable()}");
			ToolkitLogger.NLog.Info($@" Обновить права доступа:          {configuration.Switches.RefreshAccesses.AsReadable()}");
			ToolkitLogger.NLog.Info($@" Настроить запись администратора: {configuration.Switches.SetupAdminAccount.AsReadable()}");
			ToolkitLogger.NLog.Info($@" Игнорировать отмену изменений:   {configuration.Switches.SkipUndoCheckOutAction.AsReadable()}");

			ToolkitLogger.NLog.Info("Контекст:");

			ToolkitLogger.NLog.Info($@" Файл всех настроек (.xml):       {configuration.Context.SetupConfigurationFileName}");
			ToolkitLogger.NLog.Info($@" Файл конфигураций (.conf):       {configuration.Context.ConfigurationFilePath}");
			ToolkitLogger.NLog.Info($@" Обновлять из реестра:            '{configuration.Context.UpdateRegistryKey}'");
			ToolkitLogger.NLog.Info($@" База существует:                 {configuration.Context.SelectedDatabaseExists.AsReadable()}");
			ToolkitLogger.NLog.Info($@" Версия базы:                     {configuration.Context.DatabaseVersion}");
			ToolkitLogger.NLog.Info($@" Игнорировать предупреждения:     {configuration.Context.DisableWarnings.AsReadable()}");
			ToolkitLogger.NLog.Info($@" Запрет шифрования паролей:       {configuration.Context.DisableEncryption.AsReadable()}");
			ToolkitLogger.NLog.Info($@" 'Тихий' режим работы:            {configuration.Context.DisableOutput.AsReadable()}");

			ToolkitLogger.NLog.Info("Сервер приложений:");

			// The instance name comes from the static ServerConfig.ServerConfiguration, not from
			// configuration.AppServerConfig, so it reflects that shared object at the time of
			// logging.
			ToolkitLogger.NLog.Info($@" Имя экземпляра:                  '{ServerConfig.ServerConfiguration.InstanceName}'");
			ToolkitLogger.NLog.Info($@" Устанавливать сервер:            {configuration.AppServerConfig.InstallServer.AsReadable()}");
			ToolkitLogger.NLog.Info($@" Удалять сервер:                  {configuration.AppServerConfig.UninstallServer.AsReadable()}");
			ToolkitLogger.NLog.Info($@" Запускать сервер:                {configuration.AppServerConfig.StartServer.AsReadable()}");
			ToolkitLogger.NLog.Info($@" Режим запуска:                   {configuration.AppServerConfig.StartMode}");
			ToolkitLogger.NLog.Info($@" Сетевое обнаружение:             {configuration.AppServerConfig.NetworkDiscovery.AsReadable()}");
			ToolkitLogger.NLog.Info($@" Поддержка HTTP:                  {configuration.AppServerConfig.HttpEnabled.AsReadable()}");
			ToolkitLogger.NLog.Info($@" Порт HTTP:                       {configuration.AppServerConfig.HttpPort}");
			ToolkitLogger.NLog.Info($@" Сервер:                          {configuration.AppServerConfig.Server}");
			ToolkitLogger.NLog.Info($@" Порт сервера:                    {configuration.AppServerConfig.Port}");

			ToolkitLogger.NLog.Info("Сервер файлов:");

			ToolkitLogger.NLog.Info($@" Имя экземпляра:                  '{configuration.FileServerConfig.InstanceName}'");
			ToolkitLogger.NLog.Info($@" Устанавливать сервер:            {configuration.FileServerConfig.InstallServer.AsReadable()}");
			ToolkitLogger.NLog.Info($@" Удалять сервер:                  {configuration.FileServerConfig.UninstallServer.AsReadable()}");
			ToolkitLogger.NLog.Info($@" Запускать сервер:                {configuration.FileServerConfig.StartServer.AsReadable()}");
			ToolkitLogger.NLog.Info($@" Режим запуска:                   {configuration.FileServerConfig.StartMode}");
			ToolkitLogger.NLog.Info($@" Поддержка HTTP:                  {configuration.FileServerConfig.HttpEnabled.AsReadable()}");
			ToolkitLogger.NLog.Info($@" Порт сервера:                    {configuration.FileServerConfig.Port}");
			// The null-conditional Count comparison is false both for a null list and for an empty
			// one, so the heading is skipped in both cases.
			if (configuration.FileServerConfig.Storages?.Count > 0)
			{
				ToolkitLogger.NLog.Info($@" Хранилища:");
				configuration.FileServerConfig.Storages.ForEach(storage => ToolkitLogger.NLog.Info($@" * '{storage.Name}' ({storage.Path})"));
			}

			ToolkitLogger.NLog.Info("Служба уведомлений:");
			ToolkitLogger.NLog.Info($@" Имя экземпляра:                  '{configuration.EventServerConfig.InstanceName}'");
			ToolkitLogger.NLog.Info($@" Устанавливать сервер:            {configuration.EventServerConfig.InstallServer.AsReadable()}");
			ToolkitLogger.NLog.Info($@" Удалять сервер:                  {configuration.EventServerConfig.UninstallServer.AsReadable()}");
			ToolkitLogger.NLog.Info($@" Запускать сервер:                {configuration.EventServerConfig.StartServer.AsReadable()}");
			ToolkitLogger.NLog.Info($@" Режим запуска:                   {configuration.EventServerConfig.StartMode}");
			ToolkitLogger.NLog.Info($@" Порт сервера:                    {configuration.EventServerConfig.ServerPort}");

			ToolkitLogger.NLog.Info(Environment.NewLine);

			// References are logged only on request; the heading is printed even when the list is
			// null or empty.
			if (traceReferences)
			{
				ToolkitLogger.NLog.Info($@"Справочники:");
				if (configuration.Configurations?.Count > 0)
				{
					// Each line shows the Installed mark, then the Included mark, then the
					// caption, so the two states can be compared per reference.
					configuration.Configurations.ForEach(cfg => ToolkitLogger.NLog.Info($@" {cfg.Installed.AsCheckable()} {cfg.Included.AsCheckable()} {cfg.Caption}"));
				}
			}
		}
	}
}
