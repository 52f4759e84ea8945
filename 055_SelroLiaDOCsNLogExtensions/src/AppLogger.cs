/*
 * Configures NLog for one named application and writes start and finish banners through the
 * supplied ILogger. ConfigureLogging sets the shared static event-log source and log-folder name.
 * It then loads an XML configuration named after AppName from the executing assembly's folder,
 * sets the server log folder through the overridable hook, and retargets the event-log source.
 * TraceAppStart and TraceAppFinished only write to Log, so their lines reach the configured
 * targets once ConfigureLogging has run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using NLog;
using NLog.Config;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.NLog.Extensions.Properties;

namespace SelroLia.DOCs.NLog.Extensions
{
    /// <summary>
    /// Класс конфигурирования и работы с протоколом запущенного приложения.
    /// </summary>
    public class AppLogger
    {
        public virtual string AppName { get; private set; }
        public virtual ILogger Log { get; private set; }

        /// <summary>
        /// Both arguments are required; a null one throws ArgumentNullException before any property
        /// is set.
        /// </summary>
        public AppLogger(string appName, ILogger log)
        {
            AppName = appName ?? throw new ArgumentNullException(nameof(appName));
            Log = log ?? throw new ArgumentNullException(nameof(log));
        }

        public virtual void ConfigureLogging()
        {
            NLogConstants.EventLogSources.SourceName = "SelroLia DOCs Server Setup";
            NLogHelper.AppNamelogFolder = "ServerSetup";

            // The config file is looked up beside this assembly, e.g. AppName "Web" gives
            // NLog.Web.config in that folder.
            var appLocation = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
            var configFile  = Path.Combine(appLocation, "NLog." + AppName + ".config");

            // Any failure to read or parse the file is swallowed, so LogManager keeps whatever
            // configuration it already had and startup continues without error.
            try
            {
                LogManager.Configuration = new XmlLoggingConfiguration(configFile);
            }
            catch
            {
                configFile = $"[run-time created] instead '{configFile}'";
            }

            ConfigureNLogServerNameFolder();
            // Runs after the folder setup so the "systemLog" target gets a per-application source,
            // e.g. AppName "Web" gives "SelroLia DOCs Web".
            NLogHelper.SetEventLogTargetSource("systemLog", "SelroLia DOCs " + AppName);
        }

        public virtual void TraceAppStart()
        {
            Log.Info(string.Empty);
            Log.Info("**********************************************************************************");

            // Every line goes out at Info level, so the whole banner, including the level flags
            // below, appears only where Info is enabled for this logger.
            Log.Info(string.Format(Resources.appStarted, AppName));
            Log.Info(string.Format(Resources.logFolder, NLogHelper.ServerLogsFolder));
            Log.Info(string.Format(Resources.netVersion, FrameworkInfoManager.LastInstalledVersion));
            Log.Info(Environment.NewLine);

            Log.Info(Resources.logSettings);
            Log.Info($" IsErrorEnabled = {BoolHelper.AsCheckable(Log.IsErrorEnabled)}");
            Log.Info($" IsFatalEnabled = {BoolHelper.AsCheckable(Log.IsFatalEnabled)}");
            Log.Info($" IsDebugEnabled = {BoolHelper.AsCheckable(Log.IsDebugEnabled)}");
            Log.Info($" IsInfoEnabled  = {BoolHelper.AsCheckable(Log.IsInfoEnabled)}");
            Log.Info($" IsTraceEnabled = {BoolHelper.AsCheckable(Log.IsTraceEnabled)}");
            Log.Info($" IsWarnEnabled  = {BoolHelper.AsCheckable(Log.IsWarnEnabled)}");
            Log.Info(Environment.NewLine);
        }

        public virtual void TraceAppFinished()
        {
            Log.Debug(Environment.NewLine);
            Log.Info(Resources.appFinished);
        }

        /// <summary>
        /// Virtual so a subclass can pick the folder key; the base passes the product key.
        /// </summary>
        protected virtual void ConfigureNLogServerNameFolder()
        {
            NLogHelper.ConfigureNLogServerNameFolder(ProductConfiguration.ProductKey);
        }
    }
}
