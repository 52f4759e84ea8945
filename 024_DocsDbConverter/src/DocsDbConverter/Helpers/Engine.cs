/*
 * Converts a source database into a destination database on the console. ConvertDatabase logs the
 * settings and checks the source version before anything is dropped. It can then drop and recreate
 * the destination, and it turns the settings switches into converter option flags. Finally it runs
 * the converter against a gateway to the destination, filtering out tables that already exist
 * there. Progress from the converter returns through two static callbacks, which resolve the
 * console output helper and the logger from the DI container on every call. CreateNewTemplate
 * writes a DbcSettingsFactory template to the file before the base class handles the same file
 * name.
 */
namespace DocsDbConverter.Helpers
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Threading;
	using Autofac;
	using ConsoleCommons.Helpers;
	using NLog;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Helpers;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.DatabaseObjects;
	using SelroLia.DOCs.DatabaseToolkit;
	using SelroLia.DOCs.DatabaseToolkit.Enums;
	using SelroLia.DOCs.DbConverter.Commons;
	using SelroLia.DOCs.Server.Common;
	using Path = System.IO.Path;

	/// <summary>
	/// Обеспечивает функциональность, аналогичную <seealso cref="SelroLia.DOCs.Application.ApplicationEngine"/>
	/// </summary>
	/// <remarks>
	/// Использовался при переносе логики в кроссплатформенное "ядро" (проект DocsDbConverter)
	/// </remarks>
	internal class Engine : ConsoleCommons.Helpers.Engine
	{
		#region Public methods

		public override void CreateNewTemplate(string templateFileName)
		{
			DbcSettingsFactory.Save(DbcSettingsFactory.CreateTemplate(), templateFileName, false);

			base.CreateNewTemplate(templateFileName);
		}

		/// <summary>
		/// Конвертация базы данных
		/// </summary>
		/// <param name="sourceDatabaseInfo"></param>
		/// <param name="settings"></param>
		public virtual void ConvertDatabase(
			DatabaseInfo      sourceDatabaseInfo,
			DbcSettings     settings)
		{
			// Two different output helpers are resolved here. The console base type handles
			// progress and taskbar state, and this project's subclass is used only for
			// WriteSettingsInfo.
			ConsoleCommons.Helpers.OutputHelper outputHelper = DI.Container.Resolve<ConsoleCommons.Helpers.OutputHelper>();
			OutputHelper             settingsOutputHelper = DI.Container.Resolve<OutputHelper>();
			ILogger                  logger       = DI.Container.Resolve<ILogger>();

			// The flags start empty and are only ever added with |=. CreateObligatoryLogic is
			// added only on the drop-and-create path, and each other flag comes from its matching
			// settings switch.
			DatabaseConverterOptions databaseConverterOptions =
				DatabaseConverterOptions.Empty;


			settingsOutputHelper.WriteSettingsInfo(settings);

			// The version check runs before FitSettings and before any drop. A mismatch throws
			// InvalidOperationException while the destination is still untouched.
			CheckConvertPossibility(sourceDatabaseInfo, settings);

			FitSettings(settings);

			if (settings.DropDestinationDatabaseIfExists)
			{
				outputHelper.Write("Удаление базы-приёмника ", ConsoleColor.Gray);
				outputHelper.WriteLn(
					string.Format(
						"{0}:{1}/{2}",
						settings.DestinationDatabase.Server,
						settings.DestinationDatabase.Port,
						settings.DestinationDatabase.DatabaseName),
					ConsoleColor.Yellow);

				// The taskbar is shown in the Error state at 1 of 3 while the drop runs. It
				// returns to Normal at 2 of 3 before creation and reaches 3 of 3 once the new
				// database exists.
				outputHelper.SetState(TaskbarProgress.TaskbarStates.Error);

				outputHelper.SetValue(1, 3);

				logger.Info(
					string.Concat(
						"Удаление базы-приёмника ",
						settings.DestinationDatabase.Server,
						":",
						settings.DestinationDatabase.Port,
						"/",
						settings.DestinationDatabase.DatabaseName));

				DatabaseToolkit.DropDatabase(
					settings.DestinationDatabase.Platform,
					settings.DestinationDatabase.Server,
					settings.DestinationDatabase.User,
					settings.DestinationDatabase.Password,
					settings.DestinationDatabase.Port,
					settings.DestinationDatabase.DatabaseName);

				outputHelper.SetState(TaskbarProgress.TaskbarStates.Normal);
				outputHelper.SetValue(2, 3);

				outputHelper.Write("Создание новой базы-приёмника ", ConsoleColor.Gray);
				outputHelper.WriteLn(
					string.Format(
						"{0}:{1}/{2}",
						settings.DestinationDatabase.Server,
						settings.DestinationDatabase.Port,
						settings.DestinationDatabase.DatabaseName),
					ConsoleColor.Green);

				logger.Info(
					string.Concat(
						"Создание новой базы-приёмника ",
						settings.DestinationDatabase.Server,
						":",
						settings.DestinationDatabase.Port,
						"/",
						settings.DestinationDatabase.DatabaseName));

				DatabaseToolkit.CreateDatabase(
					settings.DestinationDatabase.Platform,
					settings.DestinationDatabase.Server,
					settings.DestinationDatabase.User,
					settings.DestinationDatabase.Password,
					settings.DestinationDatabase.Port,
					settings.DestinationDatabase.DatabaseName,
					settings.DestinationDatabase.Password,
					settings.DestinationDatabase.DatabaseFolder);

				databaseConverterOptions |= DatabaseConverterOptions.CreateObligatoryLogic;

				outputHelper.SetValue(3, 3);
			}

			// The gateway user is null when Windows identity is on, and the configured user
			// otherwise. For an Oracle destination the database name replaces it in either case.
			var user = settings.DestinationDatabase.UseWindowsIdentity ? null : settings.DestinationDatabase.User;
			if (settings.DestinationDatabase.Platform == DatabaseServerType.Oracle)
				user = settings.DestinationDatabase.DatabaseName;
			using (var destinationDatabaseGateway = DatabaseGateway.Create(
				       settings.DestinationDatabase.Platform,
				       settings.DestinationDatabase.Server,
				       user,
				       settings.DestinationDatabase.Password,
				       settings.DestinationDatabase.DatabaseName,
				       settings.DestinationDatabase.Port,
				       600))
			{
				// The session is opened only for ReloadDatabaseVariables and is disposed before
				// the table lists are read.
				using (destinationDatabaseGateway.CreateSession())
				{
					destinationDatabaseGateway.Features.ReloadDatabaseVariables(settings.DestinationDatabase.DatabaseName);
				}

				logger.Info(
					string.Concat(
						"Подключение к базе-приёмнику ",
						settings.DestinationDatabase.Server,
						":",
						settings.DestinationDatabase.Port,
						"/",
						settings.DestinationDatabase.DatabaseName));

				// The tables each database holds (the system tables' names are listed only where
				// they exist, so the ones still to copy are found).
				List<string> fromTableNames = DatabaseTablesToolkit.ReadTablesList(sourceDatabaseInfo.Database, ReadTablesOptions.DocsTables | ReadTablesOptions.UserTables);
				List<string> toTableNames   = DatabaseTablesToolkit.ReadTablesList(destinationDatabaseGateway, ReadTablesOptions.DocsTables | ReadTablesOptions.UserTables);

				// отфильтровать уже сконвертированные
				List<string> missingTableNames = fromTableNames.Except(toTableNames, StringComparer.OrdinalIgnoreCase).ToList();
				logger.Info("Найдено таблиц в исходной базе:  " + fromTableNames.Count);
				logger.Info("Найдено таблиц в базе-приёмнике: " + toTableNames.Count);
				logger.Info("Разница в количестве:            " + missingTableNames.Count);

				outputHelper.WriteLn("Копирование информации в базу-приёмник", ConsoleColor.White);
				logger.Info("Копирование информации в базу-приёмник");

				// Each switch adds its own flag independently, so any combination can reach the
				// converter, on top of CreateObligatoryLogic from the drop step.
				if (settings.CreateStoredProcs)
				{
					databaseConverterOptions |= DatabaseConverterOptions.CreateStoredProcs;
				}

				if (settings.PerformMaintenanceActions)
				{
					databaseConverterOptions |= DatabaseConverterOptions.PerformMaintenanceActions;
				}

				if (settings.ResetSequences)
				{
					databaseConverterOptions |= DatabaseConverterOptions.ResetSequences;
				}

				if (settings.CopyTableData)
				{
					databaseConverterOptions |= DatabaseConverterOptions.ConvertTables;
				}

				if (settings.UseBulkCopy)
				{
					databaseConverterOptions |= DatabaseConverterOptions.UseBulkCopy;
				}

				using (var cancellationTokenSource = new CancellationTokenSource())
				{
					// The converter gets a clone of the source database. The filter passes every
					// table when nothing is missing, for instance when the destination already
					// holds all source tables. Otherwise it passes only names in
					// missingTableNames, and List.Contains there is case-sensitive, so "files"
					// would not match "Files". The converter is disposed before the gateway and
					// the token source.
					using (var dbConverter = ConvertersFactory.CreateDatabaseConverter(
						sourceDatabaseInfo.Database.Clone(),
						cancellationTokenSource.Token,
						settings.MaxDegreeOfParallelism,
						databaseConverterOptions,
						OnTotalProgress,
						OnLocalProgress,
						tableName => missingTableNames.Count == 0 ||
									 missingTableNames.Contains(tableName),
						settings.DdxTablesInfoCache,
						settings.ResumeFromTable,
						settings.SkipFirstRows,
						settings.PreserveSourceDatabaseTablesStructure))
					{
						// Both versions are handed over as strings before Convert starts.
						dbConverter.DatabaseVersion = sourceDatabaseInfo.DatabaseVersion.ToString();
						dbConverter.ProgramVersion = sourceDatabaseInfo.ProgramVersion.ToString();
						dbConverter.Convert(destinationDatabaseGateway);
					}

					// After the converter is disposed, the taskbar leaves progress mode, whatever
					// state the callbacks left it in.
					outputHelper.SetState(TaskbarProgress.TaskbarStates.NoProgress);

					outputHelper.WriteLn(
						"Копирование информации в базу-приёмник завершено",
						ConsoleColor.White);
					logger.Info("Копирование информации в базу-приёмник завершено");
				}
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Обработчик события <see cref="DatabaseConverter.TotalProgressChanged"/>.
		/// </summary>
		/// <param name="progressChangedInfo"></param>
		private static void OnTotalProgress(ProgressChangedInfo progressChangedInfo)
		{
			// When TotalSteps is above zero, the action name is shown in white and logged, with
			// null turned into an empty string, and the taskbar moves to CurrentStep of
			// TotalSteps. Otherwise the event is a plain message shown in gray, and the progress
			// value is left as it was.
			ConsoleCommons.Helpers.OutputHelper outputHelper = DI.Container.Resolve<ConsoleCommons.Helpers.OutputHelper>();
			ILogger      logger       = DI.Container.Resolve<ILogger>();

			// Прогресс выполнения
			if (progressChangedInfo.TotalSteps > 0)
			{
				outputHelper.WriteInfo((progressChangedInfo.ActionName ?? ""), ConsoleColor.White);

				outputHelper.SetValue(progressChangedInfo.CurrentStep, progressChangedInfo.TotalSteps);
				
				logger.Info(progressChangedInfo.ActionName ?? "");

				return;
			}

			// Информационное сообщение
			outputHelper.WriteInfo(progressChangedInfo.ActionName, ConsoleColor.Gray);

			logger.Info(progressChangedInfo.ActionName);
		}

		/// <summary>
		/// Обработчик события <see cref="ITempTableCreator.LocalProgressChanged"/>.
		/// </summary>
		/// <param name="progressChangedInfo"></param>
		private static void OnLocalProgress(ProgressChangedInfo progressChangedInfo)
		{
			// Local progress only prints and logs the action name and never changes the taskbar
			// value.
			var outputHelper = DI.Container.Resolve<ConsoleCommons.Helpers.OutputHelper>();
			var logger       = DI.Container.Resolve<ILogger>();

			outputHelper.WriteInfo(progressChangedInfo.ActionName, ConsoleColor.White);

			logger.Info(progressChangedInfo.ActionName);
		}

		/// <summary>
		/// Проводит различные проверки на возможность конвертации БД
		/// </summary>
		/// <param name="sourceDatabaseInfo">Информация о конвертируемой БД</param>
		/// <param name="settings">Настройки конвертации</param>
		private static void CheckConvertPossibility(
			DatabaseInfo  sourceDatabaseInfo,
			DbcSettings settings)
		{
			// The version check is the only check made here.
			CheckSupportedDBVersion(sourceDatabaseInfo, settings);
		}


		/// <summary>
		/// Проверяет версию конвертируемой БД на применимость
		/// </summary>
		/// <param name="sourceDatabaseInfo">Информация о конвертируемой БД</param>
		/// <param name="settings"></param>
		private static void CheckSupportedDBVersion(
			DatabaseInfo  sourceDatabaseInfo,
			DbcSettings settings)
		{
			// The check passes when AllowVersionMismatch is set or the source version equals this
			// constant exactly. Any other version, higher or lower, throws with both numbers in
			// the message.
			const uint supportedDatabaseVersion = 180003000;

			if (settings.AllowVersionMismatch ||
				sourceDatabaseInfo.DatabaseVersion == supportedDatabaseVersion)
			{
				return;
			}

			throw new InvalidOperationException(
				$"Поддерживаемая версия БД для конвертации = {supportedDatabaseVersion}; " +
					$"Версия конвертируемой БД = {sourceDatabaseInfo.DatabaseVersion}.");
		}


		/// <summary>
		/// Исправляет настройки конвертации исходя из ограничений различных СУБД
		/// </summary>
		/// <param name="settings">Настройки конвертации</param>
		private static void FitSettings(DbcSettings settings)
		{
			// A null settings object throws ArgumentNullException. For an Oracle destination the
			// method only logs a warning with MaxDegreeOfParallelism and changes no setting.
			if (settings is null)
			{
				throw new ArgumentNullException(nameof(settings));
			}

			var logger = DI.Container.Resolve<ILogger>();

			if (settings.DestinationDatabase.Platform == DatabaseServerType.Oracle)
			{
				string message = $"Oracle: MaxDegreeOfParallelism = {settings.MaxDegreeOfParallelism}";
				logger?.Warn(message);
			}
		}

		#endregion
	}
}
