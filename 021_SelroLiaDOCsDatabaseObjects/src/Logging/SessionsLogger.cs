/*
 * Writes session events to the session log. Both overloads end in the second one. It looks up the
 * configuration name through a cache using a short-lived default gateway, builds a
 * SessionLogRecord, and hands it to a new WriterSessionLogRecord.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging.SessionsLog;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Logging.Builders.SessionLog;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.SessionsLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    public class SessionsLogger : ISessionsLogger
    {
        public void LogEvent(SessionLogEventType eventType, ClientSessionData clientSessionData, SessionEventBaseXMLDescription eventDescription)
        {
            // Unpacks the session data so both entry points share one implementation; a null
            // clientSessionData throws here.
            LogEvent(eventType, clientSessionData.SessionGuid, clientSessionData.UserId, clientSessionData.HostId, clientSessionData.ConfigurationId, eventDescription);
        }

        public void LogEvent(SessionLogEventType eventType, Guid sessionGuid, int userId, int hostId, int configurationId, SessionEventBaseXMLDescription eventDescription)
        {
            // Starts as an empty string but is always overwritten by the cache lookup before use.
            String config_name = String.Empty;

            // The gateway is disposed before the record is built and written, so it serves only
            // the name lookup.
            using (DatabaseGateway db = DatabaseGateway.CreateDefaultGateway())
            {
                config_name = ConfigurationNamesCache.GetConfigurationName(db, configurationId);
            }

            SessionLogRecord logRecord = BuilderSessionLogRecord.Build(eventType, sessionGuid, userId, hostId, configurationId, config_name, eventDescription);

            WriterSessionLogRecord writer = new WriterSessionLogRecord();
            writer.WriteLogRecord(logRecord);
        }
    }
}
