/*
 * Forwards entries from the Windows "System" and "Application" event logs into the server's
 * loggers. StartWatch creates a watcher for a log only when that log's logger is enabled and no
 * watcher exists yet. Each watcher's callback routes entries through WriteEvent, which picks the
 * log level from the entry type. StopWatch disposes both watchers and clears the static fields, so
 * StartWatch can create them again later.
 */
using System.Diagnostics;
using System.ServiceProcess;
using SelroLia.DOCs.Common.Helpers.WinApi;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.DatabaseToolkit
{
    public static class EventLogWatcher
    {
        private static SelroLia.DOCs.Common.Helpers.WinApi.EventLogWatcher _systemEventLogWatcher;

        private static SelroLia.DOCs.Common.Helpers.WinApi.EventLogWatcher _appEventLogWatcher;

        /// <summary>
        /// Включен ли системный логгер событий.
        /// </summary>
        public static bool SystemEventLoggerEnabled => SystemEventLogger?.Enabled ?? false;

        /// <summary>
        /// Включен ли логгер событий приложения DOCsService.
        /// </summary>
        public static bool ApplicationsEventLoggerEnabled => ApplicationsEventLogger?.Enabled ?? false;

        public static void StartWatch()
        {
            // Enabled is read only here, so a logger that becomes enabled later is picked up only
            // by calling StartWatch again. The null check stops repeated calls from creating a
            // second watcher for the same log.
            if (SystemEventLoggerEnabled && _systemEventLogWatcher == null)
            {
                _systemEventLogWatcher = new SelroLia.DOCs.Common.Helpers.WinApi.EventLogWatcher("System", (entry) => { WriteSystemEvent(entry); });
            }

            if (ApplicationsEventLoggerEnabled && _appEventLogWatcher == null)
            {
                _appEventLogWatcher = new SelroLia.DOCs.Common.Helpers.WinApi.EventLogWatcher("Application", (entry) => { WriteApplicationEvent(entry); });
            }
        }

        public static void StopWatch()
        {
            _systemEventLogWatcher?.Dispose();
            // Clearing the field after Dispose lets a later StartWatch build a fresh watcher
            // instead of skipping it.
            _systemEventLogWatcher = null;

            _appEventLogWatcher?.Dispose();
            _appEventLogWatcher = null;
        }

        static void WriteSystemEvent(EventLogEntry entry)
        {
            WriteEvent(SystemEventLogger, entry);
        }

        static void WriteApplicationEvent(EventLogEntry entry)
        {
            WriteEvent(ApplicationsEventLogger, entry);
        }


        /// <summary>
        /// The logger is used without a null check. Watchers exist only after the same property
        /// reported Enabled as true.
        /// </summary>
        private static void WriteEvent(SelroLiaLogger logger, EventLogEntry entry)
        {
            /*
             * EntryType
             * Допустимые значения: 
             * Error, FailureAudit, Information, SuccessAudit, Warning
             */

            switch (entry.EntryType)
            {
                case EventLogEntryType.Information:
                    logger.Logger.Info(EventEntryTextBuilder.BuildEntryString(entry));
                    break;
                case EventLogEntryType.Warning:
                    logger.Logger.Warn(EventEntryTextBuilder.BuildEntryString(entry));
                    break;
                case EventLogEntryType.Error:
                    logger.Logger.Error(EventEntryTextBuilder.BuildEntryString(entry));
                    break;
                // FailureAudit and SuccessAudit entries fall through to here and are not logged.
                default:
                    break;
            }
        }

        /// <summary>
        /// This is read from ServerLoggers on every access instead of being cached.
        /// </summary>
        internal static SelroLiaLogger SystemEventLogger => ServerLoggers.SystemEventLogger;

        internal static SelroLiaLogger ApplicationsEventLogger => ServerLoggers.ApplicationsEventLogger;
    }
}
