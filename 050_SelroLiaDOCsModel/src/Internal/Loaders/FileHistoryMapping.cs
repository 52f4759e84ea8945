/*
 * Exposes each row of a file-history table as typed values. The constructor resolves every needed
 * column by its contract name once, and each getter then reads its column at the given row.
 * GetFile is the only derived value: for rows with a file key it prefers a path parsed from the
 * description XML, falling back to the key, and otherwise it returns the plain file column.
 */
using System;
using System.Xml.Linq;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    sealed class FileHistoryMapping
    {
        private readonly FrozenDynamicDataColumn<long> _eventIdColumn;
        private readonly FrozenDynamicDataColumn<Guid> _fileGuidColumn;
        private readonly FrozenDynamicDataColumn<string> _fileColumn;
        private readonly FrozenDynamicDataColumn<string> _clientViewColumn;
        private readonly FrozenDynamicDataColumn<DateTime> _timestampColumn;
        private readonly FrozenDynamicDataColumn<int> _userIdColumn;
        private readonly FrozenDynamicDataColumn<string> _hostNameColumn;
        private readonly FrozenDynamicDataColumn<string> _filKeyColumn;
        private readonly FrozenDynamicDataColumn<string> _descriptionColumn;
        private readonly FrozenDynamicDataColumn<string> _clientAddressColumn;
        private readonly FrozenDynamicDataColumn<string> _localPathColumn;
        private readonly FrozenDynamicDataColumn<string> _fileNameColumn;

        public FileHistoryMapping(DynamicDataTable table)
        {
            _eventIdColumn = table.Find<long>(FileHistoryContract.EventIdColumn).ToFrozen();
            _fileGuidColumn = table.Find<Guid>(FileHistoryContract.FileGuidColumn).ToFrozen();
            _fileColumn = table.Find<string>(FileHistoryContract.FileColumn).ToFrozen();
            _clientViewColumn = table.Find<string>(FileHistoryContract.ClientViewColumn).ToFrozen();
            _timestampColumn = table.Find<DateTime>(FileHistoryContract.TimestampColumn).ToFrozen();
            _userIdColumn = table.Find<int>(FileHistoryContract.UserIdColumn).ToFrozen();
            _hostNameColumn = table.Find<string>(FileHistoryContract.HostNameColumn).ToFrozen();
            _filKeyColumn = table.Find<string>(FileHistoryContract.FileKeyColumn).ToFrozen();
            _descriptionColumn = table.Find<string>(FileHistoryContract.Description).ToFrozen();
            _clientAddressColumn = table.Find<string>(FileHistoryContract.ClientAddressColumn).ToFrozen();
            _localPathColumn = table.Find<string>(FileHistoryContract.LocalPathColumn).ToFrozen();
            _fileNameColumn = table.Find<string>(FileHistoryContract.FileNameColumn).ToFrozen();
        }

        public long GetEventId(int row)
            => _eventIdColumn.GetValue(ref row);

        public Guid GetFileGuid(int row)
            => _fileGuidColumn.GetValue(ref row);

        public string GetFile(int row)
        {
            // Example: key "k1" with description
            // <DownloadEvent><Path>docs/a.txt</Path></DownloadEvent> returns docs/a.txt; key "k1"
            // with an empty or unparsable description returns "k1"; a null or empty key returns
            // the file column.
            string filKey = _filKeyColumn.GetValue(ref row);
            if (!string.IsNullOrEmpty(filKey))
            {
                // The description column is read only when a file key is present.
                string path = GetPath(_descriptionColumn.GetValue(ref row));
                if (!string.IsNullOrEmpty(path))
                    return path;

                return filKey;
            }

            return _fileColumn.GetValue(ref row);
        }

        public string GetClientView(int row)
            => _clientViewColumn.GetValue(ref row);

        public DateTime GetTimestamp(int row)
            => _timestampColumn.GetValue(ref row);

        public int GetUserId(int row)
            => _userIdColumn.GetValue(ref row);

        public string GetHostName(int row)
            => _hostNameColumn.GetValue(ref row);

        public string GetClientAddress(int row)
            => _clientAddressColumn.GetValue(ref row);

        public string GetLocalPath(int row)
            => _localPathColumn.GetValue(ref row);

        public string GetFileName(int row)
            => _fileNameColumn.GetValue(ref row);

        /// <summary>
        /// Always returns a string, never null: empty for a null or empty description, for XML
        /// whose root is not DownloadEvent or that has no Path child, and for text XDocument.Parse
        /// rejects, since every exception is caught.
        /// </summary>
        private static string GetPath(string description)
        {
            try
            {
                if (string.IsNullOrEmpty(description))
                    return string.Empty;

                // XDocument.Element checks only the root element, so DownloadEvent must be the
                // document root, not a nested element.
                return XDocument.Parse(description).Element("DownloadEvent")?.Element("Path")?.Value ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
