/*
 * Extends the console output helper with the converter's usage text and a summary of the
 * conversion settings. Every summary line passes through WriteString, which always logs the line
 * and prints it only when SilentMode is off. The logger field is filled lazily by
 * WriteSettingsInfo, so WriteString depends on that method having run first. WriteArgumentsInfo
 * prints usage unless the helper is silent and can then end the process.
 */
namespace DocsDbConverter.Helpers
{
	using System;
	using System.Reflection;
	using ConsoleCommons.Helpers;
	using Autofac;
	using NLog;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Server.Common;

	/// <summary>
	/// Вспомогательный класс для утилиты конвертации БД, предназначенный для работы с выходными потоками приложения.
	/// </summary>
	internal class OutputHelper : ConsoleCommons.Helpers.OutputHelper
	{
		#region Fields

		/// <summary>
		/// Для вывода информации в лог.
		/// </summary>
		private ILogger logger;

		#endregion

		#region Public methods

		/// <summary>
		/// Выводит информацию об аргументах командной строки приложения.
		/// </summary>
		/// <param name="closeApp">true - после вывода информации приложение будет закрыто; false - нет.</param>
		public override void WriteArgumentsInfo(bool closeApp)
		{
			// Silent mode suppresses only the text. A closeApp of true still quits the
			// application.
			if (!SilentMode)
			{
				var assemblyName = System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location);

				WriteLine();

				WriteLn("Аргументы командной строки приложения:", ConsoleColor.White);

				Write("[" + assemblyName + "] ", ConsoleColor.Gray);
				Write("[\"полный путь к файлу настроек\"] ", ConsoleColor.White);

				WriteLn("[/NEW | /INFO | /GO | /SILENT | /?]", ConsoleColor.Cyan);

				WriteArgumentsInfoOption("NEW", "записать в указанный файл новый пустой шаблон настроек");
				WriteArgumentsInfoOption("INFO", "отобразить информацию об исходной базе данных, указанной в " +
													"файле настроек");
				WriteArgumentsInfoOption("GO", "выполнить конвертацию базы данных");
				WriteArgumentsInfoOption("SILENT", "не выводить информацию в консоль во время работы программы");
				WriteArgumentsInfoOption("?", "информация об аргументах командной строки приложения");

				WriteLine();
			}

			if (closeApp)
			{
				// The application ends with exit code 0 through the AppTerminateHelper resolved
				// from the container.
				DI.Container.Resolve<AppTerminateHelper>().Quit(0);
			}
		}

		/// <summary>
		/// Выводит информацию о конфигурации.
		/// </summary>
		/// <param name="settings"></param>
		public void WriteSettingsInfo(
			DbcSettings settings)
		{
			// The logger is resolved once, on the first call, and reused afterwards. WriteString
			// would fail on a null logger if it were reached any other way.
			if (this.logger == null)
			{
				this.logger = DI.Container.Resolve<ILogger>();
			}

			// Concatenating a null name or other null setting yields an empty value between the
			// quotes rather than an exception.
			WriteString("Конфигурация                 '" + settings.Name + "'");

			WriteString("");
			WriteString("База-источник:               '" + settings.SourceDatabase.DatabaseName + "'");
			WriteString(
				$"Сервер:                      "+
				$"'{settings.SourceDatabase.Server}':{settings.SourceDatabase.Port} ({settings.SourceDatabase.Platform})");

			// With Windows identity on, this line takes the place of the user name, so the user
			// name never appears in the output.
			WriteString(
				settings.SourceDatabase.UseWindowsIdentity
					? "Для авторизации используется текущая учётная запись Windows"
					: "Пользователь:                '" + settings.SourceDatabase.User + "'");

			// The database name is shown as the evretro, matching the Oracle rule in Engine
			// where the schema name is the user.
			WriteString("Системный пользователь:      '" + settings.SourceDatabase.DatabaseName + "'");
			WriteString("Папка базы данных:           '" + settings.SourceDatabase.DatabaseFolder + "'");

			WriteString("");
			WriteString("База-приёмник:               '" +
						settings.DestinationDatabase.DatabaseName + "'");
			WriteString(
				$"Сервер:                      "+
					$"'{settings.DestinationDatabase.Server}':{settings.DestinationDatabase.Port} "+
					$"({settings.DestinationDatabase.Platform})");

			WriteString(
				settings.DestinationDatabase.UseWindowsIdentity
					? "Для авторизации используется текущая учётная запись Windows"
					: "Пользователь:                '" +
					  settings.DestinationDatabase.User + "'");
			WriteString("Системный пользователь:      '" +
						settings.DestinationDatabase.DatabaseName + "'");
			WriteString("Папка базы данных:           '" +
						settings.DestinationDatabase.DatabaseFolder + "'");

			WriteString("");
			WriteString("Опции:");
			WriteString(
				"Удалять базу-приёмник:         " +
				settings.DropDestinationDatabaseIfExists.AsCheckable());

			WriteString(
				"Разрешить несовпадение версий: " +
				settings.AllowVersionMismatch.AsCheckable());

			// Each boolean option is formatted through AsCheckable, and the labels are padded with
			// spaces so the values line up in one column.
			WriteString(
				"Копировать данные:             " + settings.CopyTableData.AsCheckable());

			WriteString(
				$"Макс. степень параллелизма:    {settings.MaxDegreeOfParallelism}");

			WriteString(
				"Сохранить исходную структуру:  " + settings.PreserveSourceDatabaseTablesStructure.AsCheckable());
			

			WriteString(
				"Создавать хранимую логику:     " + settings.CreateStoredProcs.AsCheckable());
			WriteString(
				"Выполнять обслуживание базы:   " + settings.PerformMaintenanceActions.AsCheckable());

			// A null ResumeFromTable prints as nothing after the label.
			WriteString("Возобновлять с таблицы:        " + settings.ResumeFromTable);

			WriteString($"Возобновлять со строки:        {settings.SkipFirstRows}");
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Выводит и логгирует информацию о конфигурации.
		/// </summary>
		private void WriteString(string value)
		{
			// The line is logged even in silent mode, so the log always holds the full settings
			// summary.
			this.logger.Info(value);

			if (!SilentMode)
			{
				WriteLn(value);
			}
		}

		/// <summary>
		/// Выводит информацию об аргументе командной строки приложения.
		/// </summary>
		/// <param name="optionName"></param>
		/// <param name="description"></param>
		private void WriteArgumentsInfoOption(string optionName, string description)
		{
			// Option names are padded to 10 characters, so "GO" is followed by 8 spaces and the
			// descriptions line up. Longer names are not cut.
			Write(" " + optionName.PadRight(10), ConsoleColor.Cyan);
			WriteLn(description, ConsoleColor.Gray);
		}

		#endregion
	}
}
