/*
 * Creates a session-log record from an event type, session, user, host and configuration data, and
 * a prepared event description, keeping no state between calls.
 */
using System;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.SessionsLog;
using EventType = SelroLia.DOCs.Data.Logging.SessionsLog.SessionLogEventType;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.SessionLog
{
    internal static class BuilderSessionLogRecord
    {
        #region Методы

        public static SessionLogRecord Build(EventType eventType, Guid sessionGuid, int userId, int hostId, int configurationId, string configurationName, SessionEventBaseXMLDescription eventDescription)
        {
            // The event type is stored as its integer value, so the record depends on the enum's
            // numbers.
            var logRecord = new SessionLogRecord((int)eventType, sessionGuid, userId, hostId, configurationId, configurationName, eventDescription);
            return logRecord;
        }

        #endregion Методы
    }
}
