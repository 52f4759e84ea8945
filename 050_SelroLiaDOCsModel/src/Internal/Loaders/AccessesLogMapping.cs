/*
 * Reads the fields of one access-log entry from a dynamic data table by row index. The constructor
 * looks up all nine columns by name and element type once and stores their frozen forms. After
 * that, each getter only indexes an already-found column at the row it is given. The table must
 * therefore offer every column with the exact name and type used here.
 */
#nullable enable

using System;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    internal sealed class AccessesLogMapping
    {
        private readonly FrozenDynamicDataColumn<long> _eventIdColumn;
        private readonly FrozenDynamicDataColumn<int> _eventTypeColumn;
        private readonly FrozenDynamicDataColumn<DateTime> _eventTimeColumn;
        private readonly FrozenDynamicDataColumn<string> _userColumn;
        private readonly FrozenDynamicDataColumn<int> _userIdColumn;
        private readonly FrozenDynamicDataColumn<string> _hostColumn;
        private readonly FrozenDynamicDataColumn<string> _referenceCaptionColumn;
        private readonly FrozenDynamicDataColumn<Guid> _referenceGuidColumn;
        private readonly FrozenDynamicDataColumn<int> _objectIdColumn;

        public AccessesLogMapping(DynamicDataTable table)
        {
            // The event id is read from the column named "PK", as a long.
            _eventIdColumn = table.Find<long>("PK").ToFrozen();
            _eventTypeColumn = table.Find<int>("EventType").ToFrozen();
            _eventTimeColumn = table.Find<DateTime>("EventTime").ToFrozen();
            _userColumn = table.Find<string>("User").ToFrozen();
            _userIdColumn = table.Find<int>("UserId").ToFrozen();
            _hostColumn = table.Find<string>("Host").ToFrozen();
            // The caption getter reads the column named "ReferenceName"; the field and method
            // names differ from the column name.
            _referenceCaptionColumn = table.Find<string>("ReferenceName").ToFrozen();
            _referenceGuidColumn = table.Find<Guid>("ReferenceGuid").ToFrozen();
            _objectIdColumn = table.Find<int>("ObjectId").ToFrozen();
        }

        public long GetEventId(int row)
        {
            // The row is passed by reference, but row is this method's own by-value parameter, so
            // nothing GetValue does to it reaches the caller's variable; the same holds in every
            // getter.
            return _eventIdColumn.GetValue(ref row);
        }

        public int GetEventType(int row)
        {
            return _eventTypeColumn.GetValue(ref row);
        }

        public DateTime GetEventTime(int row)
        {
            // ToLocalTime treats a value whose Kind is Unspecified as UTC and leaves one already
            // marked Local unchanged.
            return _eventTimeColumn.GetValue(ref row).ToLocalTime();
        }

        public int GetUserId(int row)
        {
            return _userIdColumn.GetValue(ref row);
        }

        public string GetUser(int row)
        {
            return _userColumn.GetValue(ref row);
        }

        public string GetHost(int row)
        {
            return _hostColumn.GetValue(ref row);
        }

        public string GetReferenceCaption(int row)
        {
            return _referenceCaptionColumn.GetValue(ref row);
        }

        public Guid GetReferenceGuid(int row)
        {
            return _referenceGuidColumn.GetValue(ref row);
        }

        public int GetObjectId(int row)
        {
            return _objectIdColumn.GetValue(ref row);
        }
    }
}
