/*
 * Builds a read-only record of one import-data log event by reading a single row of an
 * ImportDataLogMapping table through its per-column getters. The constructor is internal, so only
 * this assembly creates instances. Every value is read once and never changes afterwards.
 */
using SelroLia.DOCs.Data.Logging.Import;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Internal.Loaders.Logging;

using System;

namespace SelroLia.DOCs.Model.Logging
{
    public sealed class ImportDataLog
    {
		internal ImportDataLog(ServerConnection connection, ImportDataLogMapping table, int row)
		{
			this.Connection = connection ?? throw new ArgumentNullException(nameof(connection));

			// The table check runs after the connection check, so when both are null the
			// connection is the one reported.
			if (table == null)
				throw new ArgumentNullException(nameof(table));

			this.EventId = table.GetEventId(row);
			// The raw event type is cast straight to the enum, so a code with no named member
			// still becomes an enum value.
			this.EventType = (ImportDataLogEventType)table.GetEventType(row);
			// ToLocalTime puts EventTime in the machine's zone; a value of Unspecified kind is
			// treated as UTC during the conversion.
			this.EventTime = table.GetEventTime(row).ToLocalTime();
			this.UserId = table.GetUserId(row);
			this.User = table.GetUser(row);
			this.Host = table.GetHost(row);
			this.FileName = table.GetFileName(row);
			this.GroupId = table.GetGroupId(row);
			this.GroupName = table.GetGroupName(row);
			this.ErrorText = table.GetErrorText(row);
			this.ErrorStack = table.GetErrorStack(row);
			this.ImportedObjects = table.GetImportedObjects(row);
		}

		public ServerConnection Connection { get; }

		public long EventId { get; }

		public ImportDataLogEventType EventType { get; }

		public DateTime EventTime { get; }

		public int UserId { get; }

		public string User { get; }

		public string Host { get; }

		public string FileName { get; }

		public int GroupId { get; }

		public string GroupName { get; }

		public string ImportedObjects { get; }

		public string ErrorText { get; }

		public string ErrorStack { get; }

	}
}
