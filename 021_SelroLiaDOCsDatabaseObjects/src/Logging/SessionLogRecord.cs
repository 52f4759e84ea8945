/*
 * Data for one session log entry: the integer event type, session Guid, user, host, configuration
 * id and name, and an XML event description.
 */
using System;

using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.SessionsLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    internal class SessionLogRecord
    {
        public SessionLogRecord(int eventType, Guid sessionGuid, int userId, int hostId, int configurationId, string configurationName, SessionEventBaseXMLDescription eventDescription)
        {
            EventType = eventType;
            SessionGuid = sessionGuid;
            UserId = userId;
            HostId = hostId;
            ConfigurationId = configurationId;
            ConfigurationName = configurationName;
            EventDescription = eventDescription;
        }

        /// <summary>
        /// Every property except EventDescription can still be changed after construction.
        /// </summary>
        public int ConfigurationId { get; set; }
        public string ConfigurationName { get; set; }
        /// <summary>
        /// The description reference is stored as passed; no copy is made.
        /// </summary>
        public SessionEventBaseXMLDescription EventDescription { get; }
        public int EventType { get; set; }
        public int HostId { get; set; }
        public int UserId { get; set; }
        public Guid SessionGuid { get; set; }
    }
}
