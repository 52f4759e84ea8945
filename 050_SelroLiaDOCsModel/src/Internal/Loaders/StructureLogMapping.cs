/*
 * Looks up the structure-log columns once by name and type, then serves typed values for a given
 * row index. The event time is converted to local time, and the other fields are returned as read.
 */
using System;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
	internal sealed class StructureLogMapping
	{
		private readonly FrozenDynamicDataColumn<long> _eventIdColumn;
		private readonly FrozenDynamicDataColumn<int> _eventTypeColumn;
		private readonly FrozenDynamicDataColumn<DateTime> _eventTimeColumn;
		private readonly FrozenDynamicDataColumn<string> _userColumn;
		private readonly FrozenDynamicDataColumn<int> _userIdColumn;
		private readonly FrozenDynamicDataColumn<string> _hostColumn;
		private readonly FrozenDynamicDataColumn<string> _referenceCaptionColumn;
		private readonly FrozenDynamicDataColumn<Guid> _referenceGuidColumn;

		public StructureLogMapping(DynamicDataTable table)
		{
			_eventIdColumn = table.Find<long>("PK").ToFrozen();
			_eventTypeColumn = table.Find<int>("EventType").ToFrozen();
			_eventTimeColumn = table.Find<DateTime>("EventTime").ToFrozen();
			_userColumn = table.Find<string>("User").ToFrozen();
			_userIdColumn = table.Find<int>("UserId").ToFrozen();
			_hostColumn = table.Find<string>("Host").ToFrozen();
			// The caption returned by GetReferenceCaption is read from ReferenceName; the matching
			// reference Guid is in ReferenceGuid.
			_referenceCaptionColumn = table.Find<string>("ReferenceName").ToFrozen();
			_referenceGuidColumn = table.Find<Guid>("ReferenceGuid").ToFrozen();
		}

		public long GetEventId(int row) => _eventIdColumn.GetValue(ref row);

		public int GetEventType(int row) => _eventTypeColumn.GetValue(ref row);

		/// <summary>
		/// A stored 14:00 not marked Local is treated as UTC and comes back as 15:00 at UTC+1.
		/// </summary>
		public DateTime GetEventTime(int row) => _eventTimeColumn.GetValue(ref row).ToLocalTime();

		public string GetUser(int row) => _userColumn.GetValue(ref row);

		public int GetUserId(int row) => _userIdColumn.GetValue(ref row);

		public string GetHost(int row) => _hostColumn.GetValue(ref row);

		public string GetReferenceCaption(int row) => _referenceCaptionColumn.GetValue(ref row);

		/// <summary>
		/// The reference Guid is returned unchanged.
		/// </summary>
		public Guid GetReferenceGuid(int row) => _referenceGuidColumn.GetValue(ref row);
	}
}
