/*
 * Builds an NLog configuration in code and installs it as the global one. CreateConfig adds two
 * daily file logs, a console target and a Windows event-log target, each with its own rule, then
 * assigns the whole set to LogManager. The file paths and the event source are read from
 * NLogHelper and NLogConstants while CreateConfig runs, so those values must be set before it is
 * called.
 */
using System.IO;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;

namespace SelroLia.DOCs.NLog.Extensions
{
    internal static class NLogDefaultConfig
    {
        public static void CreateConfig()
        {
            var config = new LoggingConfiguration();

            CreateConfigShortLog(config);
            CreateConfigFullLog(config);
            CreateConfigConsole(config);
            CreatConfigSystemEvents(config);
            
            LogManager.Configuration = config;
        }


        private static void CreateConfigShortLog(LoggingConfiguration config)
        {
            // The path is ServerLogsFolder\AppNamelogFolder\<UTC year-month>\[<UTC date>]
            // short.log, so each UTC month gets a folder and each UTC day a file; CreateDirs
            // creates missing folders on first write.
            var logFolder = Path.Combine(NLogHelper.ServerLogsFolder, NLogHelper.AppNamelogFolder, @"${date:universalTime=true:format=yyyy-MM}",  
                                                 @"[${date:universalTime=true:format=yyyy-MM-dd}] short.log");
            var target = new FileTarget
            {
                Name = @"shortLog",
                CreateDirs = true,
                Layout = @"${date:universalTime=true:format=dd.MM.yyyy HH\:mm\:ss} : ${message}",
                FileName = logFolder
            };
            config.AddTarget(target.Name, target);

            // The name pattern matches only loggers whose name ends in NLogHelper, at Info and
            // above; the same pattern is used by every rule in this class.
            var rule = new LoggingRule("*NLogHelper", LogLevel.Info, target);
            config.LoggingRules.Add(rule);
        }

        private static void CreateConfigFullLog(LoggingConfiguration config)
        {
            var logFolder = Path.Combine(NLogHelper.ServerLogsFolder, NLogHelper.AppNamelogFolder, @"${date:universalTime=true:format=yyyy-MM}",
                                                 @"[${date:universalTime=true:format=yyyy-MM-dd}] full.log");
            // Unlike the short log, entries here carry the upper-case level name and the full text
            // of any exception.
            var target = new FileTarget
            {
                Name = @"fullLog",
                CreateDirs = true,
                Layout = @"${date:universalTime=true:format=dd.MM.yyyy HH\:mm\:ss} (${level:uppercase=true}): ${message} ${exception:format=ToString}",
                FileName = logFolder
            };
            config.AddTarget(target.Name, target);

            var rule = new LoggingRule("*NLogHelper", LogLevel.Info, target);
            config.LoggingRules.Add(rule);
        }

        private static void CreateConfigConsole(LoggingConfiguration config)
        {
            // Console output shows only the UTC time of day and the message.
            var target = new ConsoleTarget
            {
                Name = @"consoleLog",
                Layout = @"${date:universalTime=true:format=HH\:mm\:ss}: ${message}"
            };
            config.AddTarget(target.Name, target);

            var rule = new LoggingRule("*NLogHelper", LogLevel.Info, target);
            config.LoggingRules.Add(rule);
        }

        private static void CreatConfigSystemEvents(LoggingConfiguration config)
        {
            var target = new EventLogTarget
            {
                Name = @"systemLog",
                Source = NLogConstants.EventLogSources.SourceName,
                Layout = @"${date:universalTime=true:format=dd.MM.yyyy HH\:mm\:ss} : ${message} ${exception:format=ToString}",
                Log = @"Application"
            };
            config.AddTarget(target.Name, target);

            // Only Warn and above reach the Application event log, while Info entries stay in the
            // files and the console.
            var rule = new LoggingRule("*NLogHelper", LogLevel.Warn, target);
            config.LoggingRules.Add(rule);
        }
    }
}
