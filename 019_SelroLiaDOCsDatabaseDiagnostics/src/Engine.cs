using System;

using SelroLia.DOCs.DatabaseDiagnostics.Informing;
using SelroLia.DOCs.DatabaseDiagnosticsCommon;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Helpers;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.IoC;
using SelroLia.DOCs.Server.Common;

using Autofac;

using ConsoleCommons.Helpers;
using Microsoft.Extensions.Logging;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Factory;

namespace SelroLia.DOCs.DatabaseDiagnostics
{
    /// <summary>
    /// Движок приложения "SelroLia DOCs Database Diagnostics".
    /// </summary>
    internal class Engine : ConsoleCommons.Helpers.Engine
    {
        /// <summary>
        /// Проведение диагностики базы данных.
        /// </summary>
        /// <param name="targetDatabaseInfo"> Информация о целевой базе данных.</param>
        /// <param name="settings"> Настройки текущей сессии проведения проверки базы данных.</param>
        public static void PerformDiagnosticsDatabase(DatabaseInfo targetDatabaseInfo, DatabaseDiagnosticsSessionSettings settings)
        {
            // The logger and informer come from the global containers, so Program must configure
            // both before this runs.
            var logger = DOCsIoC.GetRequired<ILogger>() ??
                throw new InvalidOperationException(global::SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources.UndefinedLogger);
            #pragma warning disable S1905
            var informer = (IInformer)DI.Container.Resolve<IInformer>() ??
                throw new InvalidOperationException(global::SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources.UndefinedInformer);
            #pragma warning restore S1905

            // Проверка возможности проверки.
            DatabaseDiagnosticsCommon.Helpers.ChecksHelper.CheckDiagnosticsPossibility(targetDatabaseInfo, settings);
            // Вывод информации о способе проверки.
            informer.WriteSettingsInfo(settings);

            // Создание и запуск сессии проверки базы данных.
            using var session = DatabaseDiagnosticsSessionFactory.Create(targetDatabaseInfo, settings, logger, informer);
            session.Execute();
        }

        public override void CreateNewTemplate(string templateFileName)
        {
            // The template is written first, then the base class finishes; the last argument is
            // passed as false.
            DatabaseDiagnosticsSettingsFactory.Save(DatabaseDiagnosticsSettingsFactory.CreateTemplate(), templateFileName, false);
            base.CreateNewTemplate(templateFileName);
        }
    }
}
