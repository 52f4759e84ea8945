/*
 * Looks up the sessions-log columns once by name and type, then returns typed values for a given
 * row index. The event time is converted to local time, while the event id, session Guid and text
 * fields are returned as read.
 */
using System;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
	internal sealed class SessionsLogMapping
	{
		private readonly FrozenDynamicDataColumn<long> _eventIdColumn;
		private readonly FrozenDynamicDataColumn<int> _eventTypeColumn;
		private readonly FrozenDynamicDataColumn<DateTime> _eventTimeColumn;
		private readonly FrozenDynamicDataColumn<string> _userColumn;
		private readonly FrozenDynamicDataColumn<string> _hostColumn;
		private readonly FrozenDynamicDataColumn<string> _configurationNameColumn;
		private readonly FrozenDynamicDataColumn<int> _userIdColumn;
		private readonly FrozenDynamicDataColumn<Guid> _sessionGuidColumn;

		public SessionsLogMapping(DynamicDataTable table)
		{
			_eventIdColumn = table.Find<long>("PK").ToFrozen();
			_eventTypeColumn = table.Find<int>("EventType").ToFrozen();
			_eventTimeColumn = table.Find<DateTime>("EventTime").ToFrozen();
			_userColumn = table.Find<string>("User").ToFrozen();
			_hostColumn = table.Find<string>("Host").ToFrozen();
			// GetConfiguration is the one reader of this column, which is named ConfigurationName
			// in the table.
			_configurationNameColumn = table.Find<string>("ConfigurationName").ToFrozen();
			_userIdColumn = table.Find<int>("UserId").ToFrozen();
			_sessionGuidColumn = table.Find<Guid>("SessionGuid").ToFrozen();
		}

		public long GetEventId(int row) => _eventIdColumn.GetValue(ref row);

		public int GetEventType(int row) => _eventTypeColumn.GetValue(ref row);

		/// <summary>
		/// A stored 08:30 not marked Local is taken as UTC and comes back as 09:30 on a machine at
		/// UTC+1.
		/// </summary>
		public DateTime GetEventTime(int row) => _eventTimeColumn.GetValue(ref row).ToLocalTime();

		public Guid GetSessionGuid(int row) => _sessionGuidColumn.GetValue(ref row);

		public string GetUser(int row) => _userColumn.GetValue(ref row);

		public string GetHost(int row) => _hostColumn.GetValue(ref row);

		public string GetConfiguration(int row) => _configurationNameColumn.GetValue(ref row);

		/// <summary>
		/// The numeric user id comes from UserId, separate from the user name that GetUser reads
		/// from User.
		/// </summary>
		public int GetUserId(int row) => _userIdColumn.GetValue(ref row);
	}
}
