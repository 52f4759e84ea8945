/*
 * Gives typed, per-row access to an import-data log result set: the constructor looks up each
 * named column of the DynamicDataTable once and freezes it, and every getter then reads its column
 * at the given row index. The mapping keeps no row state of its own, so one instance can serve
 * every row of the table it was built from.
 */
using System;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Internal.Loaders.Logging
{
    internal class ImportDataLogMapping
    {
        private readonly FrozenDynamicDataColumn<long> _eventIdColumn;
        private readonly FrozenDynamicDataColumn<int> _eventTypeColumn;
        private readonly FrozenDynamicDataColumn<DateTime> _eventTimeColumn;
        private readonly FrozenDynamicDataColumn<string> _userColumn;
        private readonly FrozenDynamicDataColumn<int> _userIdColumn;
        private readonly FrozenDynamicDataColumn<string> _hostColumn;
        private readonly FrozenDynamicDataColumn<string> _fileNameColumn;
        private readonly FrozenDynamicDataColumn<int> _groupIdColumn;
        private readonly FrozenDynamicDataColumn<string> _groupNameColumn;
        private readonly FrozenDynamicDataColumn<string> _importedObjectsColumn;
        private readonly FrozenDynamicDataColumn<string> _errorTextColumn;
        private readonly FrozenDynamicDataColumn<string> _errorStackColumn;

        public ImportDataLogMapping(DynamicDataTable table)
        {
            // Columns are resolved by name and element type once, here, rather than on each getter
            // call; the PK column supplies the event id.
            _eventIdColumn = table.Find<long>("PK").ToFrozen();
            _eventTypeColumn = table.Find<int>("EventType").ToFrozen();
            _eventTimeColumn = table.Find<DateTime>("EventTime").ToFrozen();
            _userColumn = table.Find<string>("User").ToFrozen();
            _userIdColumn = table.Find<int>("UserId").ToFrozen();
            _hostColumn = table.Find<string>("Host").ToFrozen();
            _fileNameColumn = table.Find<string>("FileName").ToFrozen();
            _groupIdColumn = table.Find<int>("GroupId").ToFrozen();
            _importedObjectsColumn = table.Find<string>("ImportedObjects").ToFrozen();
            _errorTextColumn = table.Find<string>("ErrorText").ToFrozen();
            _errorStackColumn = table.Find<string>("ErrorStack").ToFrozen();
            // The group name is taken from the column named Caption, not from a column named after
            // the group.
            _groupNameColumn = table.Find<string>("Caption").ToFrozen();
        }

        public long GetEventId(int row) => _eventIdColumn.GetValue(ref row);

        public int GetEventType(int row) => _eventTypeColumn.GetValue(ref row);

        /// <summary>
        /// The stored time is shifted with DateTime.ToLocalTime: a value of Utc or Unspecified kind
        /// is converted from UTC to the local zone, while one already of Local kind is returned
        /// unchanged.
        /// </summary>
        public DateTime GetEventTime(int row) => _eventTimeColumn.GetValue(ref row).ToLocalTime();

        public int GetUserId(int row) => _userIdColumn.GetValue(ref row);

        public string GetUser(int row) => _userColumn.GetValue(ref row);

        public string GetHost(int row) => _hostColumn.GetValue(ref row);

        public string GetFileName(int row) => _fileNameColumn.GetValue(ref row);

        public int GetGroupId(int row) => _groupIdColumn.GetValue(ref row);

        public string GetGroupName(int row) => _groupNameColumn.GetValue(ref row);

        public string GetImportedObjects(int row) => _importedObjectsColumn.GetValue(ref row);

        public string GetErrorText(int row) => _errorTextColumn.GetValue(ref row);

        public string GetErrorStack(int row) => _errorStackColumn.GetValue(ref row);
    }
}
