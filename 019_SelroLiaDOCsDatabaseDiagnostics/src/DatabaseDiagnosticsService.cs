using Autofac;

using CommonHelper = SelroLia.DOCs.Common.Helpers;

using System;
using System.Drawing;

using ConsoleCommons;
using ConsoleCommons.Helpers;
using Microsoft.Extensions.Logging;
using SelroLia.DOCs.Common;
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
using SelroLia.DOCs.ServerSetup.Actions.Extensions;
using SelroLia.DOCs.ServerSetup.Actions.Diagnostics;
using Microsoft.Extensions.DependencyInjection;

namespace SelroLia.DOCs.DatabaseDiagnostics
{
    // Properties.Resources of 020, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
    using Resources = SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources;

    /// <summary>
    /// Служба диагностики БД.
    /// </summary>
    [DiagnosticsService]
    public sealed class DatabaseDiagnosticsService : IDiagnosticDatabaseService
    {
        private readonly DiagnosticsServiceParams _serviceParams;

        /// <summary>
        /// Создание экземпляра службы диагностики базы данных.
        /// </summary>
        public DatabaseDiagnosticsService(DiagnosticsServiceParams serviceParams)
        {
            _serviceParams = serviceParams;
        }

        /// <inheritdoc/>
        public void RunDatabaseDiagnostic()
        {
            // The handler is set first so that a failure while building containers or configuring
            // logging is still logged and ends the process with code -255.
            CommonHelper.ConsoleExceptionsHelper.SetUnhandledExceptionHandler(UnhandledExceptionHandler);

            // The Autofac container must exist before anything below resolves IInformer or
            // ConnectionHepler from DI.Container.
            DI.BuildContainer(RegisterServices);

            // The ILogger provider is set here because the lines below and
            // PerformDiagnosticsDatabase take the logger from DOCsIoC.GetRequired.
            DOCsIoC.ConfigureServices(ConfigureServices());

            // Инициализация пакетов вывода, подключения, логирования и подтверждения.
            var informer = DI.Container.Resolve<IInformer>();
            var connectionHelper = DI.Container.Resolve<ConnectionHepler>();
            // The cast assumes ConfigureServices registers NLogger as the ILogger singleton;
            // registering another implementation makes this throw.
            var logger = (NLogger)DOCsIoC.GetRequired<ILogger>();
            logger.ConfigureLogging(appName: "SelroLia DOCs Database Diagnostics", "DatabaseDiagnostics", typeof(DatabaseDiagnosticsCommon.Core.DatabaseDiagnostics));
            logger.TraceAppStart();

            // Информационный блок.
            FormatVersionValidator.ThrowIfDatabaseVersionWrong(FormatVersion.Database, "18.0.3.0");

            // Выделение изначальных аргументов.
            var switches = new System.Collections.Generic.List<string>();

            // Информирование о сборке.
            informer.WriteAboutInfo();

            // Генерация настроек текущей сессии проверки.
            var settings = DatabaseDiagnosticsSettingsFactory.GenerateFromDiagnosticServiceParams(_serviceParams);
            // Service runs always report only errors, whatever the service parameters hold.
            settings.OutputOnlyErrors = true;
            // The database info is disposed when this method returns, so the session must finish
            // inside PerformDiagnosticsDatabase.
            using var databaseInfo = _serviceParams.SetupConfiguration.Database.CreateDatabaseInfo();
            PerformDiagnosticsDatabase(databaseInfo, settings);
        }

        /// <summary>
        /// Проведение диагностики базы данных.
        /// </summary>
        /// <param name="targetDatabaseInfo"> Информация о целевой базе данных.</param>
        /// <param name="settings"> Настройки текущей сессии проведения проверки базы данных.</param>
        private static void PerformDiagnosticsDatabase(DatabaseInfo targetDatabaseInfo, DatabaseDiagnosticsSessionSettings settings)
        {
            var logger = DOCsIoC.GetRequired<ILogger>() ??
                throw new InvalidOperationException(Resources.UndefinedLogger);
            #pragma warning disable S1905
            var informer = (IInformer)DI.Container.Resolve<IInformer>() ??
                throw new InvalidOperationException(Resources.UndefinedInformer);
            #pragma warning restore S1905

            // Проверка возможности проверки.
            DatabaseDiagnosticsCommon.Helpers.ChecksHelper.CheckDiagnosticsPossibility(targetDatabaseInfo, settings);
            // Вывод информации о способе проверки.
            informer.WriteSettingsInfo(settings);

            // Создание и запуск сессии проверки базы данных.
            using var session = DatabaseDiagnosticsSessionFactory.Create(targetDatabaseInfo, settings, logger, informer);
            session.Execute();
        }

        /// <summary>
        /// Регистрация всех необходимых объектов.
        /// </summary>
        /// <returns> Билдер контейнера.</returns>
        private Autofac.ContainerBuilder RegisterServices()
        {
            var connectionHelper = new ConnectionHepler();
            var serviceInformer = new ServiceInformer(_serviceParams.Output);
            var outputHelper = new Helpers.OutputHelper();

            var builder = new Autofac.ContainerBuilder();

            // Each registration returns the same instance built above, so every resolve yields one
            // shared object.
            builder.Register(_ => connectionHelper);
            builder.Register<IInformer>(_ => serviceInformer);
            builder.Register(_ => ConsoleInformer.Create(outputHelper));
            builder.Register(_ => new AppTerminateHelper());
            builder.Register<ConsoleCommons.Helpers.OutputHelper>(_ => outputHelper);

            return builder;
        }

        /// <summary>
        /// Обработчик необработанных исключений.
        /// </summary>
        /// <param name="sender"> Объект-инициатор события.</param>
        /// <param name="args"> Аргументы обработчика события.</param>
        public static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            DOCsIoC.GetRequired<ILogger>()
                .LogCritical((Exception)args.ExceptionObject, Resources.FatalError);

            var message = CommonHelper.ConsoleExceptionsHelper.GetExceptionMessage(args);
            if (!string.IsNullOrEmpty(message))
            {
                // This handler is shared in shape with the console program; the container
                // registers ConsoleInformer, AppTerminateHelper and the OutputHelper that Quit
                // resolves.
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
            var serviceCollection = new ServiceCollection();
            serviceCollection.AddSingleton<ILogger, NLogger>();
            return serviceCollection.BuildServiceProvider();
        }
    }
}
