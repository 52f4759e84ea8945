/*
 * Holds one read-only entry of the cleanup-history log, copied column by column from a single row
 * of a mapping table, together with the server connection it was read through.
 */
using System;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.Logging
{
    public sealed class CleanLogHistory
    {
        internal CleanLogHistory(ServerConnection connection, CleanLogHistoryMapping table, int row)
        {
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }

            EventId = table.GetEventId(row);
            // Only the event time is shifted to this computer's local time; DateFrom and DateTo
            // are copied exactly as the table returns them.
            EventTime = table.GetEventTime(row).ToLocalTime();
            UserId = table.GetUserId(row);
            User = table.GetUser(row);
            Host = table.GetHost(row);
            DateFrom = table.GetDateFrom(row);
            DateTo = table.GetDateTo(row);
            ReferenceName = table.GetReferenceName(row);
        }

        public ServerConnection Connection { get; }

        public long EventId { get; }

        public DateTime EventTime { get; }

        public int UserId { get; }

        public string User { get; }

        public string Host { get; }

        public DateTime DateFrom { get; }

        public DateTime DateTo { get; }

        public string ReferenceName { get; }
    }
}
