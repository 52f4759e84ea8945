using System;
using System.IO;
using System.Linq;
using System.Reflection;
using NLog;
using NLog.Config;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.Server.Common.Logging
{
    /// <summary>
    /// Logging set-up of the server programs (application, file, event, caching file and
    /// conversion servers, setup console): event-log source and log folder of the program, its
    /// "NLog.&lt;appName&gt;.config" (or "NLog.config") next to the program, or the built-in
    /// configuration when there is none.
    /// </summary>
    public static class NLogConfigure
    {
        /// <summary>
        /// Configures NLog for the program.
        /// </summary>
        /// <param name="eventLogSourceName">Event-log source of the program.</param>
        /// <param name="appName">The program's log folder, also the name in its config file name.</param>
        /// <param name="isBackgroundService">A run without a console: the console target gets no
        /// messages.</param>
        public static void Configure(string eventLogSourceName, string appName, bool isBackgroundService = true)
        {
            NLogConstants.EventLogSources.SourceName = eventLogSourceName;
            NLogHelper.AppNamelogFolder = appName;

            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var folder = Path.GetDirectoryName(assembly.Location) ?? string.Empty;
            var configFile = new[] { $"NLog.{appName}.config", "NLog.config" }
                .Select(name => Path.Combine(folder, name))
                .FirstOrDefault(File.Exists);

            if (configFile != null)
            {
                try
                {
                    LogManager.Configuration = new XmlLoggingConfiguration(configFile);
                }
                catch (Exception)
                {
                    // An unreadable file leaves the built-in configuration to the call below.
                    LogManager.Configuration = null;
                }
            }

            NLogHelper.ConfigureNLogServerNameFolder(ProductConfiguration.ProductKey);
            NLogHelper.SetEventLogTargetSource(NLogConstants.LogTargets.System, eventLogSourceName);

            if (isBackgroundService && LogManager.Configuration != null)
            {
                foreach (var rule in LogManager.Configuration.LoggingRules.ToList())
                {
                    rule.Targets.Where(target => target.Name == NLogConstants.LogTargets.Console).ToList()
                        .ForEach(target => rule.Targets.Remove(target));
                }

                LogManager.ReconfigExistingLoggers();
            }
        }
    }
}
