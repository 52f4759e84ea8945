/*
 * Read-only record of one macro run event, filled from a single row of a MacroRunLogMapping table
 * in its internal constructor.
 */
using SelroLia.DOCs.Data.Logging.MacroRunLog;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Internal.Loaders.Logging;

using System;

namespace SelroLia.DOCs.Model.Logging
{
	public sealed class MacroRunLog
    {
		internal MacroRunLog(ServerConnection connection, MacroRunLogMapping table, int row)
		{
			this.Connection = connection ?? throw new ArgumentNullException(nameof(connection));

			if (table == null)
				throw new ArgumentNullException(nameof(table));

			this.EventId = table.GetEventId(row);
			// The raw code is cast to the enum without a range check.
			this.EventType = (MacroRunLogEventType)table.GetEventType(row);
			// Only EventTime goes through ToLocalTime; StartTime and EndTime keep the kind the
			// table returns, so their zone can differ from EventTime's.
			this.EventTime = table.GetEventTime(row).ToLocalTime();
			this.UserId = table.GetUserId(row);
			this.User = table.GetUser(row);
			this.Host = table.GetHost(row);
			this.MacroName = table.GetMacroName(row);
			this.MacroMethod = table.GetMacroMethodName(row);
			this.ErrorText = table.GetErrorText(row);
			this.StartTime = table.GetStartTime(row);
			this.EndTime = table.GetEndTime(row);
			this.Duration = table.GetDuration(row);
		}

		public ServerConnection Connection { get; }

		public long EventId { get; }

		public MacroRunLogEventType EventType { get; }

		public DateTime EventTime { get; }

		public int UserId { get; }

		public string User { get; }

		public string Host { get; }

		public string MacroName { get; }

		public string MacroMethod { get; }

		public string ErrorText { get; }

		public DateTime StartTime { get; }
		
		public DateTime EndTime { get; }
		
		public long Duration { get; }
	}
}
