/*
 * Gives typed per-row access to a macro-run log table. The constructor looks up each named column
 * once by name and type and freezes it. Each getter then reads one cell for a row index. Event,
 * start and end times are converted to local time, while the duration is returned exactly as
 * stored.
 */
using System;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Logging;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
	internal class MacroRunLogMapping
	{
		private readonly FrozenDynamicDataColumn<long> _eventIdColumn;
		private readonly FrozenDynamicDataColumn<int> _eventTypeColumn;
		private readonly FrozenDynamicDataColumn<DateTime> _eventTimeColumn;
		private readonly FrozenDynamicDataColumn<string> _userColumn;
		private readonly FrozenDynamicDataColumn<int> _userIdColumn;
		private readonly FrozenDynamicDataColumn<string> _hostColumn;
		private readonly FrozenDynamicDataColumn<string> _macroNameColumn;
		private readonly FrozenDynamicDataColumn<string> _macroMethodColumn;
		private readonly FrozenDynamicDataColumn<string> _errorTextColumn;
		private readonly FrozenDynamicDataColumn<DateTime> _startTimeColumn;
		private readonly FrozenDynamicDataColumn<DateTime> _endTimeColumn;
		private readonly FrozenDynamicDataColumn<long> _durationColumn;

		/// <summary>
		/// The table is searched for PK, EventType, EventTime, User, UserId, Host, MacroName,
		/// MacroMethod, ErrorText, StartTime, EndTime and Duration, each with the type given to
		/// Find.
		/// </summary>
		public MacroRunLogMapping(DynamicDataTable table)
		{
			_eventIdColumn = table.Find<long>("PK").ToFrozen();
			_eventTypeColumn = table.Find<int>("EventType").ToFrozen();
			_eventTimeColumn = table.Find<DateTime>("EventTime").ToFrozen();
			_userColumn = table.Find<string>("User").ToFrozen();
			_userIdColumn = table.Find<int>("UserId").ToFrozen();
			_hostColumn = table.Find<string>("Host").ToFrozen();
			_macroNameColumn = table.Find<string>("MacroName").ToFrozen();
			_macroMethodColumn = table.Find<string>("MacroMethod").ToFrozen();
			_errorTextColumn = table.Find<string>("ErrorText").ToFrozen();
			_startTimeColumn = table.Find<DateTime>("StartTime").ToFrozen();
			_endTimeColumn = table.Find<DateTime>("EndTime").ToFrozen();
			_durationColumn = table.Find<long>("Duration").ToFrozen();
		}

		/// <summary>
		/// The getter receives the row by value, so GetValue taking it by ref cannot change the
		/// caller's variable; the same holds for every getter below.
		/// </summary>
		public long GetEventId(int row) => _eventIdColumn.GetValue(ref row);

		public int GetEventType(int row) => _eventTypeColumn.GetValue(ref row);

		/// <summary>
		/// ToLocalTime treats a value not marked Local as UTC, so a stored 12:00 becomes 15:00 on a
		/// machine at UTC+3.
		/// </summary>
		public DateTime GetEventTime(int row) => _eventTimeColumn.GetValue(ref row).ToLocalTime();

		public int GetUserId(int row) => _userIdColumn.GetValue(ref row);

		public string GetUser(int row) => _userColumn.GetValue(ref row);

		public string GetHost(int row) => _hostColumn.GetValue(ref row);

		public string GetMacroName(int row) => _macroNameColumn.GetValue(ref row);

		/// <summary>
		/// The method name is read from the column named MacroMethod.
		/// </summary>
		public string GetMacroMethodName(int row) => _macroMethodColumn.GetValue(ref row);

		public string GetErrorText(int row) => _errorTextColumn.GetValue(ref row);

		public DateTime GetStartTime(int row) => _startTimeColumn.GetValue(ref row).ToLocalTime();

		public DateTime GetEndTime(int row) => _endTimeColumn.GetValue(ref row).ToLocalTime();

		/// <summary>
		/// The duration is not converted, unlike the start and end times.
		/// </summary>
		public long GetDuration(int row) => _durationColumn.GetValue(ref row);
	}
}
