/*
 * Program is the console entry point for database diagnostics. Main first installs the crash
 * handler, then builds the Autofac container through RegisterServices and a Microsoft service
 * provider holding the NLogger singleton, and resolves its helpers from them. It then runs version
 * checks and parses the arguments into a configuration path and a switch list, which drive the
 * rest of the run. Settings are loaded from that file, the target database is connected, and the
 * "info" and "go" switches act on it. The closing output and the key wait sit in a finally block,
 * so they also run when a step fails.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseDiagnostics.Helpers;
using SelroLia.DOCs.DatabaseDiagnostics.Informing;
using SelroLia.DOCs.DatabaseDiagnosticsCommon;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Factory;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Helpers;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.IoC;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.Server.Common;

using Autofac;

using ConsoleCommons;
using ConsoleCommons.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Consts = ConsoleCommons.Consts;

namespace SelroLia.DOCs.DatabaseDiagnostics
{
    // Properties.Resources of 020, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
    using Resources = SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources;

    /// <summary>
    /// Класс головного класса приложения.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Stays null until Main loads it from the configuration file; RegisterServices hands it
        /// out through a lambda that reads it when resolved.
        /// </summary>
        public static DatabaseDiagnosticsSessionSettings Settings { get; set; }

        /// <summary>
        /// Основная точка входа для приложения.
        /// </summary>
        /// <param name="args"> Аргументы запуска.</param>
        private static void Main(string[] args)
        {
            // Installed before anything else so that failures during container and logger setup
            // also reach UnhandledExceptionHandler.
            ConsoleExceptionsHelper.SetUnhandledExceptionHandler(UnhandledExceptionHandler);

            DI.BuildContainer(RegisterServices);

            DOCsIoC.ConfigureServices(ConfigureServices());
            // The cast holds because ConfigureServices maps ILogger to NLogger; as a singleton it
            // is the same logger the crash handler later writes to.
            var logger = (NLogger)DOCsIoC.GetRequired<ILogger>();
            logger.ConfigureLogging(appName: "SelroLia DOCs Database Diagnostics", "DatabaseDiagnostics", typeof(DatabaseDiagnosticsCommon.Core.DatabaseDiagnostics));
            logger.TraceAppStart();

            // Each resolve returns the instance created in RegisterServices, since every
            // registration returns a captured object.
            var informer = DI.Container.Resolve<ConsoleInformer>();
            var checksHelper = DI.Container.Resolve<DatabaseDiagnosticsCommon.Helpers.ChecksHelper>();
            var engine = DI.Container.Resolve<Engine>();
            var connectionHelper = DI.Container.Resolve<ConnectionHepler>();
            var appTerminateHelper = DI.Container.Resolve<AppTerminateHelper>();

            // Информационный блок.
            ConsoleCommons.Helpers.ChecksHelper.CheckNetFrameworkVersion();
            FormatVersionValidator.ThrowIfDatabaseVersionWrong(FormatVersion.Database, "18.0.3.0");

            // Инициализация списка параметров запуска.
            var switches = new List<string>();

            // Парсинг аргументов.
            var configurationFilePath = StartupArgumentsParser.Parse(args, Consts.AllowedSwitches, ref switches);

            // Silent mode is handled before WriteAboutInfo, so the flag is already set when the
            // about block is written.
            engine.ProcessSwitch(switches, "silent", () => informer.SilentMode = true);

            // Информирование о сборке.
            informer.WriteAboutInfo();

            // Диагностика на валидность переданных аргументов.
            ConsoleCommons.Helpers.ChecksHelper.CheckSwitches(switches);

            // Информация о параметрах запуска.
            engine.ProcessSwitch(switches, "?",
                () => informer.WriteArgumentsInfo(closeApp: true));

            // Проверка аргументов на создание нового шаблона.
            engine.ProcessSwitch(switches, "new",
                () => engine.CreateNewTemplate(configurationFilePath));

            // Проверка конфигурационного файла не только по аргументам, но и просто так (если ключи "?" и "new" переданы не были)
            ConsoleCommons.Helpers.ChecksHelper.CheckConfigurationFilePath(configurationFilePath, switches);

            // Loaded only after the path check above, and before the try block, so a load failure
            // skips the finally output.
            Settings = DatabaseDiagnosticsSettingsFactory.Load(configurationFilePath);

            // Starts as null so the finally block can skip disposal when Connect was never reached
            // or threw.
            DatabaseInfo targetDatabaseInfo = null;
            try
            {
                // Validation runs inside the try, so a rejected configuration still gets the
                // completion message and key wait.
                checksHelper.CheckSettings(Settings);

                // The setting is inverted: AllowCtrlCAppBreaking false gives DisableAppBreaking
                // true.
                appTerminateHelper.DisableAppBreaking = !Settings.AllowCtrlCAppBreaking;

                // The console title changes only when the configuration gives a name.
                if (Settings.Name != null)
                {
                    Console.Title = Settings.Name;
                }

                // Парсинг и информирование о переданных аргументах.
                informer.WriteParsedArgumentsInfo(switches, configurationFilePath);

                // The connection is kept in targetDatabaseInfo so that both the "info" and "go"
                // actions below use the same database.
                targetDatabaseInfo = connectionHelper.Connect(Settings.TargetDatabase);

                // Вывод информации о подключении к БД текущего пользователя.
                engine.ProcessSwitch(switches, "info", () => engine.WriteDatabaseInfo(targetDatabaseInfo));

                // Диагностика баз данных.
                engine.ProcessSwitch(
                    switches,
                    "go",
                    () => Engine.PerformDiagnosticsDatabase(targetDatabaseInfo, Settings));
            }
            finally
            {
                targetDatabaseInfo?.Dispose();

                // This block runs after errors too. An exception from the try then leaves Main and
                // reaches UnhandledExceptionHandler.
                informer
                    .WriteLine()
                    .WriteLine(Resources.AppIsCompleted, Color.White);

                logger.TraceAppFinished();

                informer.PressAnyKey();
            }
        }

        /// <summary>
        /// Регистрация всех необходимых объектов.
        /// </summary>
        /// <returns> Билдер контейнера.</returns>
        private static Autofac.ContainerBuilder RegisterServices()
        {
            // Set while the container is being configured, before Main resolves any service.
            Consts.AppName = "SelroLia.DOCs.DatabaseDiagnostics";

            var outputHelper = new Helpers.OutputHelper();
            var informer = ConsoleInformer.Create(outputHelper);
            var checksHelper = new DatabaseDiagnosticsCommon.Helpers.ChecksHelper();
            var connectionHelper = new ConnectionHepler();
            var engine = new Engine();

            var builder = new Autofac.ContainerBuilder();

            builder.Register(_ => connectionHelper);
            builder.Register(_ => new AppTerminateHelper());

            // The lambda reads Settings at resolve time, so a resolve before Main loads the file
            // returns null.
            builder.Register(_ => Settings);
            builder.Register(_ => engine);
            builder.Register(_ => informer);
            builder.Register(_ => outputHelper);
            builder.Register(_ => checksHelper);
            // IInformer resolves to the same ConsoleInformer instance as the registration above.
            builder.Register<IInformer>(resolver => informer);
            // The same helper instances are also registered under the ConsoleCommons types, so
            // requests for either type share one object.
            builder.Register<ConsoleCommons.Helpers.OutputHelper>(_ => outputHelper);
            builder.Register<ConsoleCommons.Helpers.ChecksHelper>(_ => checksHelper);

            AliasByPlatformHelper.AddAssembly(typeof(SystemObjects).Assembly);

            return builder;
        }

        /// <summary>
        /// Обработчик необработанных исключений.
        /// </summary>
        /// <param name="sender"> Объект-инициатор.</param>
        /// <param name="args"> Аргументы события.</param>
        public static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            // The handler logs first, prints the message in red only when it is non-empty, and
            // then quits with code -255.
            DOCsIoC.GetRequired<ILogger>()
                .LogCritical((Exception)args.ExceptionObject, Resources.FatalError);

            var message = ConsoleExceptionsHelper.GetExceptionMessage(args);
            if (!string.IsNullOrEmpty(message))
            {
                DI.Container.Resolve<ConsoleInformer>().WriteLine(message, Color.Red);
            }

            DI.Container.Resolve<AppTerminateHelper>()
                .Quit(Resources.AppIsInterrupted, -255);
        }

        /// <summary>
        /// Настройка необходимых сервисов.
        /// </summary>
        /// <returns> Провайдер новых сервисов.</returns>
        private static ServiceProvider ConfigureServices()
        {
            // Supplies the provider behind DOCsIoC; ILogger is its only registration.
            var serviceCollection = new ServiceCollection();
            serviceCollection.AddSingleton<ILogger, NLogger>();
            return serviceCollection.BuildServiceProvider();
        }
    }
}
