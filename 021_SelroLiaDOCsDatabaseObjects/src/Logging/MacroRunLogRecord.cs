/*
 * Immutable data for one macro run log entry: the event type, host, user, macro id and version,
 * entry method, error text, name, and start and end times.
 */
using System;

using SelroLia.DOCs.Data.Logging;
using MacroRunLog = SelroLia.DOCs.Data.Logging.MacroRunLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    internal class MacroRunLogRecord
    {
        /// <summary>
        /// Duration is stored as given; it is not computed from startTime and endTime.
        /// </summary>
        public MacroRunLogRecord(
            MacroRunLog.MacroRunLogEventType eventType,
            int hostId,
            int userId,
            int macroId,
            int macroVersion,
            long duration,
            string entryPoint,
            string errorText,
            string macroName,
            DateTime startTime,
            DateTime endTime)
        {
            EventType = eventType;
            HostId = hostId;
            UserId = userId;
            MacroId = macroId;
            MacroVersion = macroVersion;
            Duration = duration;
            // The entryPoint argument is exposed as MethodName.
            MethodName = entryPoint;
            // errorText comes before macroName in the parameter list, but each value is assigned
            // by name, so the two strings are not swapped.
            MacroName = macroName;
            ErrorText = errorText;
            StartTime = startTime;
            EndTime = endTime;
        }

        public MacroRunLog.MacroRunLogEventType EventType { get; }
        public int HostId { get; }
        public int UserId { get; }
        public int MacroId { get; }
        public int MacroVersion { get; }
        public long Duration { get; }
        public string MethodName { get; }
        public string ErrorText { get; }
        public string MacroName { get; }
        public DateTime StartTime { get; }
        public DateTime EndTime { get; }
    }
}
