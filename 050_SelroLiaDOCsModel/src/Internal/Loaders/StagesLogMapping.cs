/*
 * Looks up the stages-log columns once by name and type and freezes them. Each getter then reads
 * one cell for a row index. Only the event time is converted, to local time.
 */
using System;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
	internal sealed class StagesLogMapping
	{
		private readonly FrozenDynamicDataColumn<long> _eventIdColumn;
		private readonly FrozenDynamicDataColumn<int> _eventTypeColumn;
		private readonly FrozenDynamicDataColumn<DateTime> _eventTimeColumn;
		private readonly FrozenDynamicDataColumn<string> _userColumn;
		private readonly FrozenDynamicDataColumn<int> _userIdColumn;
		private readonly FrozenDynamicDataColumn<string> _hostColumn;
		private readonly FrozenDynamicDataColumn<string> _stageColumn;
		private readonly FrozenDynamicDataColumn<string> _schemeColumn;

		public StagesLogMapping(DynamicDataTable table)
		{
			_eventIdColumn = table.Find<long>("PK").ToFrozen();
			_eventTypeColumn = table.Find<int>("EventType").ToFrozen();
			_eventTimeColumn = table.Find<DateTime>("EventTime").ToFrozen();
			_userColumn = table.Find<string>("User").ToFrozen();
			_userIdColumn = table.Find<int>("UserId").ToFrozen();
			_hostColumn = table.Find<string>("Host").ToFrozen();
			// GetStage reads StageName and GetScheme reads SchemeStageName, so both are stage
			// names taken from different columns.
			_stageColumn = table.Find<string>("StageName").ToFrozen();
			_schemeColumn = table.Find<string>("SchemeStageName").ToFrozen();
		}

		public long GetEventId(int row) => _eventIdColumn.GetValue(ref row);

		public int GetEventType(int row) => _eventTypeColumn.GetValue(ref row);

		/// <summary>
		/// A stored 10:00 not marked Local is treated as UTC and comes back as 12:00 at UTC+2.
		/// </summary>
		public DateTime GetEventTime(int row) => _eventTimeColumn.GetValue(ref row).ToLocalTime();

		/// <summary>
		/// The user id is an int, separate from the user name string.
		/// </summary>
		public int GetUserId(int row) => _userIdColumn.GetValue(ref row);

		public string GetUser(int row) => _userColumn.GetValue(ref row);

		public string GetHost(int row) => _hostColumn.GetValue(ref row);

		public string GetStage(int row) => _stageColumn.GetValue(ref row);

		public string GetScheme(int row) => _schemeColumn.GetValue(ref row);
	}
}
