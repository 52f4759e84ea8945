/*
 * Maps a data-log table to typed reads per row: event id, type and time, user name and id, host,
 * an object's name and Guid, and a separate link Guid. The constructor finds each of the nine
 * columns by name and element type once. The getters then read the stored column at the given row
 * with no further lookup.
 */
#nullable enable
using System;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    internal sealed class DataLogMapping
    {
        #region Fields

        private readonly FrozenDynamicDataColumn<long> _eventIdColumn;
        private readonly FrozenDynamicDataColumn<int> _eventTypeColumn;
        private readonly FrozenDynamicDataColumn<DateTime> _eventTimeColumn;
        private readonly FrozenDynamicDataColumn<string> _userColumn;
        private readonly FrozenDynamicDataColumn<int> _userIdColumn;
        private readonly FrozenDynamicDataColumn<string> _hostColumn;
        private readonly FrozenDynamicDataColumn<string> _objectNameColumn;
        private readonly FrozenDynamicDataColumn<Guid> _objectGuidColumn;
        private readonly FrozenDynamicDataColumn<Guid> _linkGuidColumn;

        #endregion
        #region Constructor

        /// <summary>
        /// The table must carry all nine columns under these exact names and types, since each one
        /// is resolved eagerly here rather than on first use.
        /// </summary>
        public DataLogMapping(DynamicDataTable table)
        {
            _eventIdColumn = table.Find<long>("PK").ToFrozen();
            _eventTypeColumn = table.Find<int>("EventType").ToFrozen();
            _eventTimeColumn = table.Find<DateTime>("EventTime").ToFrozen();
            _userColumn = table.Find<string>("User").ToFrozen();
            _userIdColumn = table.Find<int>("UserId").ToFrozen();
            _hostColumn = table.Find<string>("Host").ToFrozen();
            _objectNameColumn = table.Find<string>("ObjectName").ToFrozen();
            _objectGuidColumn = table.Find<Guid>("ObjectGuid").ToFrozen();
            // LinkGuid is its own Guid column, read by GetLinkGuid independently of ObjectGuid, so
            // a row carries both values.
            _linkGuidColumn = table.Find<Guid>("LinkGuid").ToFrozen();
        }

        #endregion
        #region Methods

        public long GetEventId(int row)
        {
            return _eventIdColumn.GetValue(ref row);
        }

        public int GetEventType(int row)
        {
            return _eventTypeColumn.GetValue(ref row);
        }

        public DateTime GetEventTime(int row)
        {
            // Event time is the only DateTime in this mapping and the only value converted; every
            // other getter returns the stored value as is.
            return _eventTimeColumn.GetValue(ref row).ToLocalTime();
        }

        public string GetUser(int row)
        {
            return _userColumn.GetValue(ref row);
        }

        public int GetUserId(int row)
        {
            return _userIdColumn.GetValue(ref row);
        }

        public string GetHost(int row)
        {
            return _hostColumn.GetValue(ref row);
        }

        public string GetObjectName(int row)
        {
            return _objectNameColumn.GetValue(ref row);
        }

        public Guid GetObjectGuid(int row)
        {
            return _objectGuidColumn.GetValue(ref row);
        }

        public Guid GetLinkGuid(int row)
        {
            return _linkGuidColumn.GetValue(ref row);
        }

        #endregion
    }
}
