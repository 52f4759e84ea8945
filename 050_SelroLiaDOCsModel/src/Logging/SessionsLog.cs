/*
 * Read-only record of one session log event built from a row of a SessionsLogMapping table. It
 * holds the event kind, local time, session guid, user, host, configuration and user id.
 */
using SelroLia.DOCs.Data.Logging.SessionsLog;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Internal.Loaders.Logging;

using System;

namespace SelroLia.DOCs.Model.Logging
{
	public sealed class SessionsLog
	{
		internal SessionsLog(ServerConnection connection, SessionsLogMapping table, int row)
		{
			this.Connection = connection ?? throw new ArgumentNullException(nameof(connection));

			if (table == null)
				throw new ArgumentNullException(nameof(table));

			this.EventId = table.GetEventId(row);
			// The raw code is cast to the enum without a range check.
			this.EventType = (SessionLogEventType)table.GetEventType(row);
			// ToLocalTime treats an Unspecified-kind value as UTC when converting.
			this.EventTime = table.GetEventTime(row).ToLocalTime();
			this.SessionGuid = table.GetSessionGuid(row);
			this.User = table.GetUser(row);
			this.Host = table.GetHost(row);
			this.Configuration = table.GetConfiguration(row);
			this.UserId = table.GetUserId(row);
		}

		public ServerConnection Connection { get; }

		public long EventId { get; }

		public SessionLogEventType EventType { get; }

		public DateTime EventTime { get; }

		public Guid SessionGuid { get; }

		public string User { get; }

		public string Host { get; }

		public string Configuration { get; }

		public int UserId { get; }
	}
}
