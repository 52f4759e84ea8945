/*
 * Runs a console database converter. Main builds an Autofac container through RegisterServices and
 * resolves the shared helpers. It then checks the runtime and the expected database format
 * version, parses the startup arguments and switches, and loads settings from the configuration
 * file. Next it reconfigures logging, connects to the source database and runs the "info" or "go"
 * actions. The finally block disposes the connection and writes and logs a closing message even
 * when a check or the conversion throws.
 */
using System;
using System.Collections.Generic;

using Autofac;

using ConsoleCommons.Helpers;

using DocsDbConverter.Helpers;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.Server.Common;

using ChecksHelper = DocsDbConverter.Helpers.ChecksHelper;
using OutputHelper = DocsDbConverter.Helpers.OutputHelper;
using Engine = DocsDbConverter.Helpers.Engine;

namespace DocsDbConverter
{
	static class Program
	{
		/// <summary>
		/// Старт программы
		/// </summary>
		static void Main(string[] args)
		{
			/// Обработка ошибки
			ConsoleExceptionsHelper.SetUnhandledExceptionHandler(UnhandledExceptionHandler);
			// The container must exist before any Resolve call below and before
			// UnhandledExceptionHandler, which resolves the logger and helpers from it.
			DI.BuildContainer(RegisterServices);

			OutputHelper outputHelper = DI.Container.Resolve<OutputHelper>();
			ChecksHelper checksHelper = DI.Container.Resolve<ChecksHelper>();
			Engine engine = DI.Container.Resolve<Engine>();
			ConnectionHepler connectionHepler = DI.Container.Resolve<ConnectionHepler>();
			NLog.ILogger logger = DI.Container.Resolve<NLog.ILogger>();
			AppTerminateHelper appTerminateHelper = DI.Container.Resolve<AppTerminateHelper>();
			ChecksHelper.CheckNetFrameworkVersion();
			FormatVersionValidator.ThrowIfDatabaseVersionWrong(180003000, "18.0.3.0");
			List<string> allArguments = new List<string>();
			string configurationFilePath = StartupArgumentsParser.Parse(args, ConsoleCommons.Consts.AllowedSwitches, ref allArguments);
			// Handled first, so SilentMode is already set when the about info and all later output
			// are written.
			engine.ProcessSwitch(allArguments, "silent", () => { outputHelper.SilentMode = true; });
			outputHelper.WriteAboutInfo();
			ChecksHelper.CheckSwitches(allArguments);
			engine.ProcessSwitch(allArguments, "?", () => { outputHelper.WriteArgumentsInfo(true); });
			engine.ProcessSwitch(allArguments, "new", () => { engine.CreateNewTemplate(configurationFilePath); });
			ChecksHelper.CheckConfigurationFilePath(configurationFilePath, allArguments);
			// The DbcSettings registration reads this static property each time it is resolved, so
			// resolving DbcSettings before this assignment yields null.
			Settings = DbcSettingsFactory.Load(configurationFilePath);
			ReconfigureLogger(Settings);
			DatabaseInfo sourceDatabaseInfo = null;
			try
			{
				checksHelper.CheckSettings(Settings);
				// The setting is inverted: AllowCtrlCAppBreaking false sets DisableAppBreaking to
				// true.
				appTerminateHelper.DisableAppBreaking = !Settings.AllowCtrlCAppBreaking;
				// When Name is null the console title is left unchanged.
				if (Settings.Name != null)
				{
					Console.Title = Settings.Name;
				}

				/// Подключение к источнику данных
				sourceDatabaseInfo = connectionHepler.Connect(Settings.SourceDatabase, Settings.CheckIsDocsDatabase);
				outputHelper.WriteParsedArgumentsInfo(allArguments, configurationFilePath);
				// If both switches are given, "info" runs before "go", and both use the same open
				// connection.
				engine.ProcessSwitch(allArguments, "info", () => { engine.WriteDatabaseInfo(sourceDatabaseInfo); });
				engine.ProcessSwitch(allArguments, "go", () => { engine.ConvertDatabase(sourceDatabaseInfo, Settings); });
			}
			finally
			{
				// Null-conditional because the settings check or Connect may throw before
				// sourceDatabaseInfo is assigned.
				sourceDatabaseInfo?.Dispose();
				string appEndStr = Environment.NewLine + "Работа приложения завершена";
				outputHelper.WriteLn(appEndStr, ConsoleColor.White);
				// Trim drops the leading newline, so the log entry holds only the text.
				logger.Info(appEndStr.Trim());
				outputHelper.PressAnyKey();
			}
		}

		static void ReconfigureLogger(DbcSettings settings)
		{
			// Without logging settings, the logging configured in RegisterServices stays in
			// effect.
			if (settings == null || settings.LoggingSettings == null)
			{
				return;
			}

			LogHelper.ConfigureLogging(settings);
			LogHelper.TraceAppStart(settings);
		}

		/// <summary> Регистрация объектов </summary>
		static ContainerBuilder RegisterServices()
		{
			// Set before AppLogger is constructed, because the logger takes the application name.
			ConsoleCommons.Consts.AppName = "SelroLia.DOCs.DbConverter";

			AppLogger configurator = new AppLogger(ConsoleCommons.Consts.AppName, NLogHelper.Log);
			configurator.ConfigureLogging();
			configurator.TraceAppStart();

			OutputHelper outputHelper = new OutputHelper();
			ChecksHelper checksHelper = new ChecksHelper();
			ConnectionHepler connectionHepler = new ConnectionHepler();
			Engine engine = new Engine();
			AppTerminateHelper appTerminateHelper = new AppTerminateHelper();
			AliasByPlatformHelper.AddAssembly(typeof(SystemObjects).Assembly);
			// These static switches apply to the whole process and are set before the container is
			// built.
			ChildObjectsCache.Enabled = false;
			ChildObjectsCache.EnabledSaving = false;
			AccessGateway.AccessRightsDuplicateChecks = true;

			ContainerBuilder containerBuilder = new ContainerBuilder();
			// Each registration returns an instance created above, so every Resolve yields that
			// same object.
			containerBuilder.Register<NLog.ILogger>(resolver => configurator.Log); /// ILogger
			containerBuilder.Register(resolver => configurator); /// AppLogger
			containerBuilder.Register(resolver => connectionHepler); /// ConnectionHepler
			containerBuilder.Register(resolver => appTerminateHelper); /// AppTerminateHelper
			containerBuilder.Register(resolver => Settings); /// DbcSettings
			containerBuilder.Register(resolver => engine); /// Engine
			containerBuilder.Register(resolver => outputHelper); /// OutputHelper(Docs)
			containerBuilder.Register(resolver => checksHelper); /// ChecksHelper(Docs)
			// The same outputHelper is also registered under the console-common type, so the
			// unhandled-exception handler writes through the instance whose SilentMode Main may
			// have set.
			containerBuilder.Register<ConsoleCommons.Helpers.OutputHelper>(resolver => outputHelper); /// OutputHelper(Console)
			containerBuilder.Register<ConsoleCommons.Helpers.ChecksHelper>(resolver => checksHelper); /// ChecksHelper(Console)

			return containerBuilder;
		}

		public static DbcSettings Settings { get; set; }

		/// <summary>
		/// Обработчик непойманных ошибок
		/// </summary>
		/// <param name="sender">The source of the event</param>
		/// <param name="args">An <see cref="UnhandledExceptionEventArgs"/> that contains the event data.</param>
		public static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
		{
			var logger = DI.Container.Resolve<NLog.ILogger>();
			logger.Fatal("Фатальная ошибка:");
			// Logs the exception object itself, after the heading line.
			logger.Fatal(args.ExceptionObject);
			string message = ConsoleExceptionsHelper.GetExceptionMessage(args);
			if (!string.IsNullOrEmpty(message))
			{
				DI.Container.Resolve<ConsoleCommons.Helpers.OutputHelper>().WriteLn(message, ConsoleColor.Red);
			}

			/// Квит из приложения
			DI.Container.Resolve<AppTerminateHelper>().Quit("Работа приложения прервана", -255, true, false);
		}
	}
}
