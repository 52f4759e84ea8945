/*
 * Logs a session event with an XML description. One overload takes the session Guid and the user,
 * host and configuration ids separately, the other takes a client session data object.
 */
using SelroLia.DOCs.Data.Logging.SessionsLog;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.SessionsLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    public interface ISessionsLogger
    {
        void LogEvent(SessionLogEventType eventType, System.Guid sessionGuid, int userId, int hostId, int configurationId, SessionEventBaseXMLDescription eventDescription);
        void LogEvent(SessionLogEventType eventType, ClientSessionData sessionData, SessionEventBaseXMLDescription eventDescription);
    }
}
