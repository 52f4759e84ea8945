/*
 * Holds one read-only entry of the data log, built from a single row of a mapping table; the raw
 * event type number is cast to DataLogEventType and the event time is shifted to local time.
 */
using System;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.Data.Logging.DataLog;

namespace SelroLia.DOCs.Model.Logging
{
    public sealed class DataLog
    {
        internal DataLog(ServerConnection connection, DataLogMapping table, int row)
        {
            // Both arguments are checked before any column is read, so a null argument throws
            // before any property is set.
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }

            EventId = table.GetEventId(row);
            // An enum cast accepts any number, including one that has no named DataLogEventType
            // member, so such a row still produces an entry.
            EventType = (DataLogEventType)table.GetEventType(row);
            EventTime = table.GetEventTime(row).ToLocalTime();
            User = table.GetUser(row);
            UserId = table.GetUserId(row);
            Host = table.GetHost(row);
            ObjectName = table.GetObjectName(row);
            ObjectGuid = table.GetObjectGuid(row);
            LinkGuid = table.GetLinkGuid(row);
        }

        public ServerConnection Connection { get; }

        public long EventId { get; }

        public DataLogEventType EventType { get; }

        public DateTime EventTime { get; }

        public string User { get; }

        public int UserId { get; }

        public string Host { get; }

        public string ObjectName { get; }

        public Guid ObjectGuid { get; }

        public Guid LinkGuid { get; }
    }
}
