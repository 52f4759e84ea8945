using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.DbObfuscator.Helpers;
using SelroLia.DOCs.DbObfuscator.Properties;
using NLog;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.Server.Common;
using Autofac;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseToolkit;
using ConsoleCommons.Helpers;
using ConsoleCommons;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DbObfuscatorCore;

namespace SelroLia.DOCs.DbObfuscator
{
	// Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
	using Resources = SelroLia.DOCs.DbObfuscator.Properties.Resources;

	internal class Program
	{
		/// <summary>
		/// Assigned only in Main after DdoSettingsFactory.Load; until then a resolve of DdoSettings
		/// returns null.
		/// </summary>
		public static DdoSettings Settings { get; set; }

		private static void Main(string[] args)
		{
			ConsoleExceptionsHelper.SetUnhandledExceptionHandler(UnhandledExceptionHandler);

			DI.BuildContainer(RegisterServices);

			// создаем помощников
			var outputHelper = DI.Container.Resolve<DdoOutputHelper>();
			var checksHelper = DI.Container.Resolve<DdoConsoleChecksHelper>();
			var engine = DI.Container.Resolve<DdoEngine>();
			var connectionHepler = DI.Container.Resolve<ConnectionHepler>();
			var logger = DI.Container.Resolve<ILogger>();
			var appTerminateHelper = DI.Container.Resolve<AppTerminateHelper>();

			//проверяем версию .Net Framework
			ChecksHelper.CheckNetFrameworkVersion();

			// загружаем настройки приложения
			var allowedSwitches = new List<string>();
			// Returns the configuration file path and fills allowedSwitches through the ref
			// parameter.
			var configurationFilePath = StartupArgumentsParser.Parse(args, ConsoleCommons.Consts.AllowedSwitches, ref allowedSwitches);
			// Silent mode is set before any banner or other output is written.
			engine.ProcessSwitch(allowedSwitches, "silent", () => outputHelper.SilentMode = true);
			outputHelper.WriteAboutInfo("");
			ChecksHelper.CheckSwitches(allowedSwitches);

			// сначала выполняем секции, не требующие настроек
			engine.ProcessSwitch(allowedSwitches, "?", () => outputHelper.WriteArgumentsInfo(true));
			engine.ProcessSwitch(allowedSwitches, "new", () =>
			{
				engine.CreateNewTemplate(configurationFilePath);
			});
			// Placed after "?" and "new" so those switches can run without a valid configuration
			// path.
			ChecksHelper.CheckConfigurationFilePath(configurationFilePath, allowedSwitches);

			Settings = DdoSettingsFactory.Load(configurationFilePath);

			DatabaseInfo databaseInfo = null;
			// The try starts after Load, so a failure while loading settings skips the finally
			// block and its key wait.
			try
			{
				checksHelper.CheckSettings(Settings);

				// устанавливаем поведение при ошибках приложения
				appTerminateHelper.DisableAppBreaking = Settings.DisableAppBreaking;

				if (Settings.Name != null)
				{
					Console.Title = Settings.Name;
				}

				// создаем соединение с сервером
				databaseInfo = connectionHepler.Connect(Settings.Database, !Settings.AllowNoDocsDatabase);
				if (!String.IsNullOrEmpty(Settings.SchemaName))
				{
					databaseInfo.Database.SwitchToSchema(Settings.SchemaName);
				}

				engine.ProcessSwitch(allowedSwitches, "info", () => engine.WriteDatabaseInfo(databaseInfo));
				engine.ProcessSwitch(allowedSwitches, "go", () => engine.ProcessObfuscateDatabase(databaseInfo, Settings));
			}
			finally
			{
				// Null-conditional because Connect may have thrown before databaseInfo was
				// assigned.
				databaseInfo?.Dispose();

				var message = Environment.NewLine + Resources.AppFinished;
				outputHelper.WriteLn(message, ConsoleColor.White);
				// Trim drops the leading newline from the logged text.
				logger.Info(message.Trim());

				outputHelper.PressAnyKey();
			}
		}

		private static ContainerBuilder RegisterServices()
		{
			// Set before the AppLogger below receives it as its name.
			ConsoleCommons.Consts.AppName = typeof(Program).Namespace;
			var logger = new AppLogger(ConsoleCommons.Consts.AppName, NLogHelper.Log);
			logger.ConfigureLogging();
			logger.TraceAppStart();

			// Each helper is created once here, and the registration lambdas return these same
			// objects, so every resolve yields the same instance.
			var outputHelper = new DdoOutputHelper();
			var checksHelper = new DdoConsoleChecksHelper();
			var connectionHepler = new ConnectionHepler();
			var engine = new DdoEngine();
			var appTerminateHelper = new AppTerminateHelper();

			AliasByPlatformHelper.AddAssembly(typeof(SystemObjects).Assembly);
			ChildObjectsCache.Enabled = false;
			ChildObjectsCache.EnabledSaving = false;

			var builder = new ContainerBuilder();
			builder.Register(resolver => logger.Log).As<ILogger>();
			builder.Register(resolver => logger).As<AppLogger>();
			builder.Register(resolver => connectionHepler).As<ConnectionHepler>();
			builder.Register(resolver => appTerminateHelper).As<AppTerminateHelper>();
			builder.Register(resolver => Settings).As<DdoSettings>();
			builder.Register(resolver => engine).As<DdoEngine>();
			builder.Register(resolver => outputHelper).As<DdoOutputHelper>();
			builder.Register(resolver => checksHelper).As<DdoConsoleChecksHelper>();
			// The output and checks helpers are also registered under their base types, so
			// OutputHelper and ChecksHelper resolve to the same objects as the derived
			// registrations.
			builder.Register(resolver => outputHelper).As<OutputHelper>();
			builder.Register(resolver => checksHelper).As<ChecksHelper>();

			return builder;
		}

		public static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
		{
			var log = DI.Container.Resolve<ILogger>();
			log.Fatal(Resources.FatalError + ":");
			log.Fatal(args.ExceptionObject);

			var message = ConsoleExceptionsHelper.GetExceptionMessage(args);
			if (!string.IsNullOrEmpty(message))
			{
				DI.Container.Resolve<OutputHelper>().WriteLn(message, ConsoleColor.Red);
			}

			// A PlatformNotSupportedException yields exit code -20 and any other exception -255.
			var exitCode = args.ExceptionObject is PlatformNotSupportedException
							   ? -20
							   : -255;
			DI.Container.Resolve<AppTerminateHelper>().Quit(Resources.AppStopped, exitCode, true, false);
		}
	}
}
