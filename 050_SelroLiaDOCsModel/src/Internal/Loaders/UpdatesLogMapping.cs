/*
 * Looks up the update-log columns once by name and type, then returns typed values for a given row
 * index. Each row holds version strings before and after an update, plus a comment and an integer
 * result. Only the event time is converted, to local time.
 */
using System;

using SelroLia.DOCs.Model.Logging;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
	internal sealed class UpdatesLogMapping
	{
		private readonly FrozenDynamicDataColumn<int> _idColumn;
		private readonly FrozenDynamicDataColumn<int> _eventTypeColumn;
		private readonly FrozenDynamicDataColumn<DateTime> _eventTimeColumn;
		private readonly FrozenDynamicDataColumn<string> _appVersionColumn;
		private readonly FrozenDynamicDataColumn<string> _prevDbVersionColumn;
		private readonly FrozenDynamicDataColumn<string> _dbVersionColumn;
		private readonly FrozenDynamicDataColumn<string> _contractVersionColumn;
		private readonly FrozenDynamicDataColumn<string> _commentColumn;
		private readonly FrozenDynamicDataColumn<int> _resultColumn;

		public UpdatesLogMapping(DynamicDataTable table)
		{
			// The other log mappings here read PK as a long; this one reads it as an int, so GetId
			// returns an int.
			_idColumn = table.Find<int>("PK").ToFrozen();
			_eventTypeColumn = table.Find<int>("EventType").ToFrozen();
			_eventTimeColumn = table.Find<DateTime>("EventTime").ToFrozen();
			_appVersionColumn = table.Find<string>("AppVersion").ToFrozen();
			// PrevDBVersion holds the database version before the update and DBVersion the version
			// after it. Every version field is returned as a plain string with no parsing.
			_prevDbVersionColumn = table.Find<string>("PrevDBVersion").ToFrozen();
			_dbVersionColumn = table.Find<string>("DBVersion").ToFrozen();
			_contractVersionColumn = table.Find<string>("ContractVersion").ToFrozen();
			_commentColumn = table.Find<string>("Comment").ToFrozen();
			_resultColumn = table.Find<int>("Result").ToFrozen();
		}

		public int GetId(int row) => _idColumn.GetValue(ref row);

		public int GetEventType(int row) => _eventTypeColumn.GetValue(ref row);

		/// <summary>
		/// A value not marked Local is treated as UTC, so a stored 06:00 comes back as 08:00 at
		/// UTC+2.
		/// </summary>
		public DateTime GetEventTime(int row) => _eventTimeColumn.GetValue(ref row).ToLocalTime();

		public string GetAppVersion(int row) => _appVersionColumn.GetValue(ref row);

		public string GetPrevDbVersion(int row) => _prevDbVersionColumn.GetValue(ref row);

		public string GetDbVersion(int row) => _dbVersionColumn.GetValue(ref row);

		public string GetContractVersion(int row) => _contractVersionColumn.GetValue(ref row);

		public string GetComment(int row) => _commentColumn.GetValue(ref row);

		/// <summary>
		/// The result is returned as the stored int, and no meaning is given to its values here.
		/// </summary>
		public int GetResult(int row) => _resultColumn.GetValue(ref row);
	}
}
