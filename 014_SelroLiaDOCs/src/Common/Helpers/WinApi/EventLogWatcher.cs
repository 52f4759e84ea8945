/*
 * Subscribes to a named Windows event log when constructed and forwards each new entry of Warning,
 * Error or Information type to the given callback. Entries of other types are skipped, and any
 * exception thrown while handling an entry is swallowed. Dispose releases the event log.
 */
using System;
using System.Diagnostics;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Common.Helpers.WinApi
{
    public class EventLogWatcher : IDisposable
    {
        private EventLog? _eventLog;

        public string LogName { get; }

        public Action<EventLogEntry> EntryWrittenEvent { get; }

        public EventLogWatcher(string logName, Action<EventLogEntry> entryWrittenEvent)
        {
            // Both arguments are required; null throws ArgumentNullException before the log is
            // opened.
            LogName = logName ?? throw new ArgumentNullException(nameof(logName));
            EntryWrittenEvent = entryWrittenEvent ?? throw new ArgumentNullException(nameof(entryWrittenEvent));

            _eventLog = new EventLog(LogName) {EnableRaisingEvents = true};
            _eventLog.EntryWritten += OnEntryWrittenEvent;
            _eventLog.EnableRaisingEvents = true;
        }

        private void OnEntryWrittenEvent(object sender, EntryWrittenEventArgs e)
        {
            try
            {
                // Other types, such as the audit types, are dropped here.
                if (!e.Entry.EntryType.OneOf(
                        EventLogEntryType.Warning,
                        EventLogEntryType.Error,
                        EventLogEntryType.Information)
                    )
                    return;

                // Exceptions from the callback are caught below, so one failing handler call does
                // not stop later notifications.
                EntryWrittenEvent(e.Entry);
            }
            catch
            {
                // ignored
            }
        }

        public void Dispose()
        {
            _eventLog?.Dispose();
            // Clearing the field makes a second Dispose a no-op.
            _eventLog = null;
        }
    }
}
