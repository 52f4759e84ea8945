/*
 * Turns the setup configuration's database settings into a platform-specific DatabaseInfo, uses
 * one to check that the product database is there, tells whether a backup is named, and writes the
 * whole configuration to the actions log. CreateDatabaseInfo(SetupConfiguration) hands its
 * Database settings to the SetupDatabaseInfo overload, which picks the info class by platform.
 * DatabaseExists builds an info that way and disposes it after reading two of its properties.
 * TraceConfiguration only reads the configuration and writes one log line per setting, grouped
 * under headers.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.Setup;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.EventServiceConfig;
using SelroLia.DOCs.FileServerConfig;

namespace SelroLia.DOCs.ServerSetup.Actions.Extensions
{
	using ServerConfiguration = SelroLia.DOCs.ServerConfig.ServerConfiguration;

	/// <summary>
	/// The setup configuration's database: its DatabaseInfo for the configured platform, whether it
	/// exists, and the configuration written to the setup log.
	/// </summary>
	public static class SetupConfigurationExtension
	{
		public static DatabaseInfo CreateDatabaseInfo(this SetupConfiguration configuration)
		{
			// A null configuration passes null on to the overload, which reads the Platform of its
			// argument first.
			return CreateDatabaseInfo(configuration?.Database);
		}

		/// <summary>
		/// SQL Server, Oracle or PostgreSQL info with the settings' server, login and database; any
		/// other platform throws.
		/// </summary>
		public static DatabaseInfo CreateDatabaseInfo(this SetupDatabaseInfo database)
		{
			// Kept in a local so that the default branch can put the unmatched value into its
			// message.
			DatabaseServerType platform = database.Platform;
			switch (platform)
			{
				case DatabaseServerType.SqlServer:
					// SQL Server gets only server, login, password and database name; the port,
					// home path and database password are not passed.
					return new SqlDatabaseInfo(database.Server, database.User, database.Password, database.DatabaseName);

				case DatabaseServerType.Oracle:
					// Oracle also takes the separate DatabasePassword, and the server home path is
					// set after construction.
					return new OracleDatabaseInfo(database.Server, database.User, database.Password, database.DatabaseName, database.DatabasePassword)
					{
						ServerHomePath = database.ServerHomePath,
					};

				case DatabaseServerType.PostgreSql:
					// PostgreSQL takes the port in its constructor and, like Oracle, gets the home
					// path afterwards.
					return new PostgreSqlDatabaseInfo(database.Server, database.User, database.Password, database.DatabaseName, database.Port)
					{
						ServerHomePath = database.ServerHomePath,
					};

				default:
					// Any platform value other than the three above ends here, with a message of
					// the form "Platform = " followed by the value.
					throw new ApplicationException($@"Platform = {platform}");
			}
		}

		/// <summary>
		/// True when the configured database exists and holds the product's schema; false also when
		/// the server cannot be reached.
		/// </summary>
		public static bool DatabaseExists(this SetupConfiguration config)
		{
			try
			{
				// The using block disposes the info both when the check returns and when reading a
				// property throws.
				using (DatabaseInfo databaseInfo = config.Database.CreateDatabaseInfo())
				{
					// Both must hold, so a database that exists but fails IsDOCsDatabase is
					// reported the same as a missing one.
					return databaseInfo.Exists && databaseInfo.IsDOCsDatabase;
				}
			}
			catch
			{
			}

			// Reached only when building the info or reading either property threw; the empty
			// catch drops the exception, so an unsupported platform, bad settings or an
			// unreachable server all come out as false.
			return false;
		}

		/// <summary>
		/// Проверяет, задана ли резервная копия в конфигурации установки.
		/// </summary>
		/// <returns><b>true</b> - если резервная копия не задана, иначе - <b>false</b>.</returns>
		public static bool IsEmptyBackup(this SetupConfiguration config)
		{
			// Both a missing Backup object and a Backup whose Name is null or empty count as no
			// backup; a named backup counts as set whatever its other fields hold.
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
			// One logger serves the whole trace, so the lines come out in the order written here.
			var log = ActionsLogger.NLog;

			// The leading blank line sets this block apart from earlier log output.
			log.Info(Environment.NewLine);
			log.Info($@"{headerText}:");
			log.Info($@" Сервер:                          {configuration.Database.Server}");
			log.Info($@" Платформа:                       {configuration.Database.Platform}");
			log.Info($@" База данных:                     {configuration.Database.DatabaseName}");
			log.Info($@" Порт:                            {configuration.Database.Port}");
			log.Info($@" Каталог базы:                    '{configuration.Database.DatabaseFolder}'");
			log.Info($@" Пользователь/схема:              {configuration.Database.User}");
			log.Info($@" Аутентификация Windows:          {configuration.Database.UseWindowsIdentity.AsReadable()}");

			log.Info("Переключатели:");

			// EditorModeOnly is read from Context although it is logged under the switches header.
			log.Info($@" Режим 'Только редактирование':   {configuration.Context.EditorModeOnly.AsReadable()}");
			log.Info($@" Пользовательская установка:      {configuration.Switches.IsCustomSetup.AsReadable()}");
			log.Info($@" Установить базу данных:          {configuration.Switches.SetupDatabase.AsReadable()}");
			log.Info($@" Установить сервер приложений:    {configuration.Switches.SetupApplicationServer.AsReadable()}");
			log.Info($@" Установить сервер файлов:        {configuration.Switches.SetupFileServer.AsReadable()}");
			log.Info($@" Установить сервер оповещений:    {configuration.Switches.SetupEventService.AsReadable()}");
			log.Info($@" Запустить службы:                {configuration.Switches.StartServices.AsReadable()}");
			log.Info($@" Замена базы:                     {configuration.Switches.DropDatabase.AsReadable()}");
			log.Info($@" Сбросить все настройки:          {configuration.Switches.RestoreSettings.AsReadable()}");
			log.Info($@" Текущий пользователь как админ:  {configuration.Switches.LinkAdmin.AsReadable()}");
			log.Info($@" Обновить права доступа:          {configuration.Switches.RefreshAccesses.AsReadable()}");
			log.Info($@" Настроить запись администратора: {configuration.Switches.SetupAdminAccount.AsReadable()}");
			log.Info($@" Игнорировать отмену изменений:   {configuration.Switches.SkipUndoCheckOutAction.AsReadable()}");

			log.Info("Контекст:");

			log.Info($@" Файл всех настроек (.xml):       {configuration.Context.SetupConfigurationFileName}");
			log.Info($@" Файл конфигураций (.conf):       {configuration.Context.ConfigurationFilePath}");
			log.Info($@" Настройки из реестра:            '{configuration.Context.RegistryKey}'");
			log.Info($@" База существует:                 {configuration.Context.SelectedDatabaseExists.AsReadable()}");
			log.Info($@" Версия базы:                     {configuration.Context.DatabaseVersion}");
			log.Info($@" Игнорировать предупреждения:     {configuration.Context.DisableWarnings.AsReadable()}");
			log.Info($@" Запрет шифрования паролей:       {configuration.Context.DisableEncryption.AsReadable()}");
			log.Info($@" 'Тихий' режим работы:            {configuration.Context.DisableOutput.AsReadable()}");

			log.Info("Сервер приложений:");

			// The instance names are static values of the server configuration classes, not
			// settings held in this configuration object.
			log.Info($@" Имя экземпляра:                  '{ServerConfiguration.InstanceName}'");
			log.Info($@" Устанавливать сервер:            {configuration.AppServerConfig.InstallServer.AsReadable()}");
			log.Info($@" Удалять сервер:                  {configuration.AppServerConfig.UninstallServer.AsReadable()}");
			log.Info($@" Запускать сервер:                {configuration.AppServerConfig.StartServer.AsReadable()}");
			log.Info($@" Режим запуска:                   {configuration.AppServerConfig.StartMode}");
			log.Info($@" Сетевое обнаружение:             {configuration.AppServerConfig.NetworkDiscovery.AsReadable()}");
			log.Info($@" Поддержка HTTP:                  {configuration.AppServerConfig.HttpEnabled.AsReadable()}");
			log.Info($@" Порт HTTP:                       {configuration.AppServerConfig.HttpPort}");
			log.Info($@" Сервер:                          {configuration.AppServerConfig.Server}");
			log.Info($@" Порт сервера:                    {configuration.AppServerConfig.Port}");

			log.Info("Сервер файлов:");

			log.Info($@" Имя экземпляра:                  '{FileServerConfiguration.InstanceName}'");
			log.Info($@" Устанавливать сервер:            {configuration.FileServerConfig.InstallServer.AsReadable()}");
			log.Info($@" Удалять сервер:                  {configuration.FileServerConfig.UninstallServer.AsReadable()}");
			log.Info($@" Запускать сервер:                {configuration.FileServerConfig.StartServer.AsReadable()}");
			log.Info($@" Режим запуска:                   {configuration.FileServerConfig.StartMode}");
			log.Info($@" Поддержка HTTP:                  {configuration.FileServerConfig.HttpEnabled.AsReadable()}");
			log.Info($@" Порт сервера:                    {configuration.FileServerConfig.Port}");
			// The lifted comparison is false when Storages is null, so both a null and an empty
			// list skip the storages header.
			if (configuration.FileServerConfig.Storages?.Count > 0)
			{
				log.Info($@" Хранилища:");
				// One line per storage, with its name in quotes and its path in brackets.
				configuration.FileServerConfig.Storages.ForEach(storage => log.Info($@" * '{storage.Name}' ({storage.Path})"));
			}

			log.Info("Служба уведомлений:");
			log.Info($@" Имя экземпляра:                  '{EventServiceConfiguration.InstanceName}'");
			log.Info($@" Устанавливать сервер:            {configuration.EventServerConfig.InstallServer.AsReadable()}");
			log.Info($@" Удалять сервер:                  {configuration.EventServerConfig.UninstallServer.AsReadable()}");
			log.Info($@" Запускать сервер:                {configuration.EventServerConfig.StartServer.AsReadable()}");
			log.Info($@" Режим запуска:                   {configuration.EventServerConfig.StartMode}");
			log.Info($@" Порт сервера:                    {configuration.EventServerConfig.ServerPort}");

			log.Info(Environment.NewLine);

			// References are listed only on request; the parameter defaults to false.
			if (traceReferences)
			{
				log.Info($@"Справочники:");
				// The header above is written even when there are no configurations to list under
				// it.
				if (configuration.Configurations?.Count > 0)
				{
					// Each row shows two marks, Installed and then Included, followed by the
					// caption.
					configuration.Configurations.ForEach(cfg => log.Info($@" {cfg.Installed.AsCheckable()} {cfg.Included.AsCheckable()} {cfg.Caption}"));
				}
			}
		}
	}
}
