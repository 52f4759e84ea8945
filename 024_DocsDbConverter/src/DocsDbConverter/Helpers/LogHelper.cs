/*
 * Sets up NLog for the converter and writes start and finish banners to the log. ConfigureLogging
 * must run before the logger is used. If the settings carry a logging folder, it reconfigures the
 * loggers from those settings. Otherwise it loads an XML configuration file that sits next to the
 * executable, choosing the test variant in integration-test mode. In both branches it names the
 * event-log source of the "systemLog" target. The trace methods resolve the logger from the DI
 * container.
 */
namespace DocsDbConverter.Helpers
{
	using System;
	using System.ComponentModel;
	using System.Reflection;
	using Autofac;
	using NLog;
	using NLog.Config;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.NLog.Extensions;
	using SelroLia.DOCs.Server.Common;

	/// <summary>
	/// Вспомогательный класс для утилиты конвертации БД.
	/// </summary>
	internal static class LogHelper
	{
		internal static void ConfigureLogging(DbcSettings settings)
		{
			NLogConstants.EventLogSources.SourceName = "SelroLia DOCs Database Converter";
			NLogHelper.AppNamelogFolder              = "DocsDbConverter";

			// Null settings, null LoggingSettings or an empty folder all fall through to the
			// file-based branch.
			if (settings?.LoggingSettings != null &&
				!string.IsNullOrEmpty(settings.LoggingSettings.Folder))
			{
				NLogHelper.ReconfigureLoggers(settings.LoggingSettings);
				NLogHelper.SetEventLogTargetSource("systemLog", "SelroLia DOCs Database Converter");
			}
			else
			{
				if (settings != null && settings.IntegrationTests)
				{
					NLogHelper.AppNamelogFolder = Environment.MachineName;
				}

				// The {0} placeholder is filled with ".Tests" in integration-test mode and with an
				// empty string otherwise, so the two modes read different config files from the
				// executable's folder.
				string configFile = System.IO.Path.Combine(
					new System.IO.FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName,
					"NLog.SelroLia.DOCs.DbConverter{0}.config");
				if (settings != null && settings.IntegrationTests)
					configFile = string.Format(configFile, ".Tests");
				else
					configFile = string.Format(configFile, string.Empty);

				// A missing or unreadable file throws here. The exception is swallowed, so the
				// current NLog configuration stays as it was and setup continues.
				try
				{
					LogManager.Configuration = new XmlLoggingConfiguration(configFile);
				}
				catch
				{
					configFile = $"[run-time created] instead '{configFile}'";
				}

				ConfigureNLogServerNameFolder();
				NLogHelper.SetEventLogTargetSource("systemLog", "SelroLia DOCs Database Converter");
			}
		}

		internal static void TraceAppStart(DbcSettings settings)
		{
			// Unlike ConfigureLogging, this method reads settings.IntegrationTests directly, so
			// settings must not be null here.
			var logger = DI.Container.Resolve<ILogger>();

			logger.Info("");
			logger.Info("**********************************************************************************");

			if (settings.IntegrationTests)
			{
				logger.Info("* Integration tests mode *");
			}

			logger.Info("DocsDbConverter: start");
			logger.Info($@"Logs folder:            ""{NLogHelper.ServerLogsFolder}""");
			logger.Info(@"NET installed version : ""{0}""", FrameworkInfoManager.LastInstalledVersion);
			logger.Info(Environment.NewLine);

			logger.Info("Logger mode:");
			logger.Info(" IsFatalEnabled = " + logger.IsFatalEnabled.AsCheckable());
			logger.Info(" IsErrorEnabled = " + logger.IsErrorEnabled.AsCheckable());
			logger.Info(" IsWarnEnabled  = " + logger.IsWarnEnabled.AsCheckable());
			logger.Info(" IsInfoEnabled  = " + logger.IsInfoEnabled.AsCheckable());
			logger.Info(" IsDebugEnabled = " + logger.IsDebugEnabled.AsCheckable());
			logger.Info(" IsTraceEnabled = " + logger.IsTraceEnabled.AsCheckable());

			logger.Info(Environment.NewLine);
		}

		internal static void TraceAppFinished()
		{
			var logger = DI.Container.Resolve<ILogger>() as Logger;

			logger.Debug(Environment.NewLine);
			logger.Info("Finished");
		}

		private static void ConfigureNLogServerNameFolder()
		{
			NLogHelper.ConfigureNLogServerNameFolder(ProductConfiguration.ProductKey);
		}
	}
}
