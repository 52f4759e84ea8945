/*
 * Holds one accesses-log event: its type, user, host, reference Guid and an optional object id.
 * All are set through the constructor and can be changed afterwards.
 */
using System;
using SelroLia.DOCs.Data.Logging.AccessesLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    public class AccessesLogRecord
    {
        /// <summary>
        /// Arguments come in the order userId then hostId; both are plain ints, so swapping them
        /// still compiles. A null objectId is allowed.
        /// </summary>
        public AccessesLogRecord(AccessesLogEventType eventType, int userId, int hostId, Guid referenceId, int? objectId)
        {
            this.EventType = eventType;
            this.UserId = userId;
            this.HostId = hostId;
            this.ReferenceId = referenceId;
            this.ObjectId = objectId;
        }

        public AccessesLogEventType EventType { get; set; }

        public int HostId { get; set; }

        public int UserId { get; set; }

        public Guid ReferenceId { get; set; }

        public int? ObjectId { get; set; }
    }
}
