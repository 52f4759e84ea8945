/*
 * Gives typed, row-indexed reads over a clean-log history table: event id, event time, user name
 * and id, host, a DateFrom–DateTo range and a reference name. Columns are found by name and
 * element type once in the constructor, so the getters do no lookup per call. All three DateTime
 * getters return local time.
 */
#nullable enable
using System;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    internal sealed class CleanLogHistoryMapping
    {
        #region Fields

        private readonly FrozenDynamicDataColumn<long> _eventIdColumn;
        private readonly FrozenDynamicDataColumn<DateTime> _eventTimeColumn;
        private readonly FrozenDynamicDataColumn<string> _userColumn;
        private readonly FrozenDynamicDataColumn<int> _userIdColumn;
        private readonly FrozenDynamicDataColumn<string> _hostColumn;

        private readonly FrozenDynamicDataColumn<DateTime> _dateToColumn;
        private readonly FrozenDynamicDataColumn<DateTime> _dateFromColumn;
        private readonly FrozenDynamicDataColumn<string> _referenceNameColumn;

        #endregion
        #region Constructor

        public CleanLogHistoryMapping(DynamicDataTable table)
        {
            // The event id comes from the column named "PK"; all eight columns are resolved here,
            // before any row is read.
            _eventIdColumn = table.Find<long>("PK").ToFrozen();
            _eventTimeColumn = table.Find<DateTime>("EventTime").ToFrozen();
            _userColumn = table.Find<string>("User").ToFrozen();
            _userIdColumn = table.Find<int>("UserId").ToFrozen();
            _hostColumn = table.Find<string>("Host").ToFrozen();

            _dateFromColumn = table.Find<DateTime>("DateFrom").ToFrozen();
            _dateToColumn = table.Find<DateTime>("DateTo").ToFrozen();
            _referenceNameColumn = table.Find<string>("ReferenceName").ToFrozen();
        }

        #endregion
        #region Methods

        public long GetEventId(int row)
        {
            return _eventIdColumn.GetValue(ref row);
        }

        public DateTime GetEventTime(int row)
        {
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

        public DateTime GetDateFrom(int row)
        {
            // Example: with a local offset of +2 hours, a stored 22:00 UTC bound comes back as
            // 00:00 on the next day, so a range bound can cross a day boundary after conversion.
            return _dateFromColumn.GetValue(ref row).ToLocalTime();
        }

        public DateTime GetDateTo(int row)
        {
            // DateTo is converted the same way as DateFrom, so both bounds are in the same local
            // frame when compared.
            return _dateToColumn.GetValue(ref row).ToLocalTime();
        }

        public string GetReferenceName(int row)
        {
            // The reference name is returned exactly as stored, with no conversion.
            return _referenceNameColumn.GetValue(ref row);
        }
        #endregion
    }
}
