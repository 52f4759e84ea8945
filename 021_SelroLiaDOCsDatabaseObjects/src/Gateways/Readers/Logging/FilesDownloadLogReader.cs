/*
 * Reads the files-history download log into a dynamic data table and answers two side queries on
 * the same table. BuildSelectQuery assembles one SELECT over files history joined to file
 * references, client views, users and hosts. In that SELECT, CASE fields switch between file
 * values and history values depending on the file key, and the caller's filter terms are appended.
 * ReadRow then copies each result row into typed columns by ordinal, so the field order in the
 * query and the ordinals in ReadRow must stay in step. GetDownloadsEventDetail fetches
 * descriptions for given event ids in batches, and GetDownloadsEventFilterParameters collects the
 * distinct client addresses and local paths.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Terms;
using DownloadsLog = SelroLia.DOCs.Data.Logging.DownloadsLog;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging
{
	public sealed class FilesDownloadLogReader : DynamicDataTableReader
	{
        /// <summary>
        /// Delegates to the database/session constructor, which creates the table, and then adds
        /// thirteen columns. The order they are added here need not match the reader ordinals,
        /// because ReadRow writes each value through its column object rather than by position.
        /// </summary>
        public FilesDownloadLogReader(LogLoadSettings settings, FileReferenceGateway fileReferenceGateway)
            : this(fileReferenceGateway.Database, fileReferenceGateway.Session)
        {
            _fileReferenceGateway = fileReferenceGateway;
            _settings = settings;

            _fileGuidColumn = DataTable.AddGuidColumn(FileHistoryContract.FileGuidColumn);
            _fileColumn = DataTable.AddStringColumn(FileHistoryContract.FileColumn);
            _clientViewColumn = DataTable.AddStringColumn(FileHistoryContract.ClientViewColumn);
            _timestampColumn = DataTable.AddDateTimeColumn(FileHistoryContract.TimestampColumn);
            _userIdColumn = DataTable.AddInt32Column(FileHistoryContract.UserIdColumn);
            // Host name, client address, local path and file name use nullable string columns
            // because ReadRow stores null for them when the database value is null.
            _hostNameColumn = DataTable.AddNullableStringColumn(FileHistoryContract.HostNameColumn);
            _userNameColumn = DataTable.AddStringColumn(FileHistoryContract.UserNameColumn);
            _eventIdColumn = DataTable.AddInt64Column(FileHistoryContract.EventIdColumn);
            _clientAddressColumn = DataTable.AddNullableStringColumn(FileHistoryContract.ClientAddressColumn);
            _localPathColumn = DataTable.AddNullableStringColumn(FileHistoryContract.LocalPathColumn);
            _fileNameColumn = DataTable.AddNullableStringColumn(FileHistoryContract.FileNameColumn);
            _fileKeyColumn = DataTable.AddStringColumn(FileHistoryContract.FileKeyColumn);
            _descriptionColumn = DataTable.AddStringColumn(FileHistoryContract.Description);
        }

        /// <summary>
        /// Only creates the named DynamicDataTable and hands database and session to the base;
        /// columns, settings and the file gateway are set by the other constructor.
        /// </summary>
        public FilesDownloadLogReader(DatabaseGateway database, ClientSessionData session)
            : base(new DynamicDataTable(FileHistoryContract.TableName, 6), database, session)
        {
        }

        protected override SelectQueryBuilder BuildSelectQuery()
        {
            // The database-specific empty-string value serves both as the operand of the file-key
            // test and, cast, as a CASE result, so the SQL compares against and returns the same
            // representation.
            var emptyString = Database.ValuesManager.EmptyStringValue;
            SystemFunctions systemFunctions = Database.SystemFunctions;

            var query = SelectQueryBuilder.Create(SystemTables.FilesHistory, _filesHistoryAlias, Database);

            // Condition shared by all four CASE fields: true when the history row's file key
            // differs from the empty-string value.
            var filesHistoryTrashBinFilter = new Term(Field(_fileKeyColumn.Name), OperationType.NotEqual, emptyString);

            // Path: when the condition holds the CASE yields an empty string, otherwise the path
            // of the joined file reference; an unmatched left join gives null, which ReadRow keeps
            // as null.
            CaseField CaseField_AddCaseFieldPath = FluentApiFieldConditions.ElseField(FluentApiFieldConditions.Then(
                FluentApiFieldConditions.When(CaseFieldBuilder.BuildTemplate(query,
                    Fields.Files.Path.EnumToString()), filesHistoryTrashBinFilter),
                    systemFunctions.CastToString(emptyString), false),
                Field(_fileReferenceGateway.PathField.FieldName));

            // File GUID: Guid.Empty when the condition holds, otherwise the GUID of the joined
            // file.
            CaseField CaseField_AddCaseFieldFileGuid = FluentApiFieldConditions.ElseField(FluentApiFieldConditions.Then
                (FluentApiFieldConditions.When(CaseFieldBuilder.BuildTemplate(query, SystemFields.Guid.EnumToString()),
                filesHistoryTrashBinFilter), Guid.Empty, true), Field(_filesAlias, SystemFields.Guid.EnumToString()));

            // File key: the history row's own key when the condition holds, otherwise the empty
            // string.
            CaseField CaseField_AddCaseFileKeyPath = FluentApiFieldConditions.Else(FluentApiFieldConditions.ThenField(
                FluentApiFieldConditions.When(CaseFieldBuilder.BuildTemplate(query, Fields.FilesHistory.FileKey.EnumToString()),
                filesHistoryTrashBinFilter), Field(_filesHistoryAlias, Fields.FilesHistory.FileKey.EnumToString())),
                systemFunctions.CastToString(emptyString));

            // Description follows the same rule, with the fallback cast to NClob instead of
            // string.
            CaseField CaseField_AddCaseFieldDescription = FluentApiFieldConditions.Else(FluentApiFieldConditions.ThenField(
                FluentApiFieldConditions.When(CaseFieldBuilder.BuildTemplate(query, Fields.FilesHistory.Description.EnumToString()),
                filesHistoryTrashBinFilter), Field(_filesHistoryAlias, Fields.FilesHistory.Description.EnumToString())),
                systemFunctions.CastToNClob(emptyString));

            // The order of these thirteen fields fixes the ordinals 0 to 12 read in ReadRow: for
            // example the event PK is 0, the file-GUID CASE is 4 and the description CASE is 12.
            // Inserting or moving a field shifts every later ordinal.
            query.AddField(_filesHistoryAlias, Fields.FilesHistory.PK)
                .AddCaseField(CaseField_AddCaseFieldPath)
                .AddField(_clientViewsAlias, Fields.ClientViews.s_Name)
                .AddField(_filesHistoryAlias, Fields.FilesHistory.Timestamp)
                .AddCaseField(CaseField_AddCaseFieldFileGuid)
                .AddField(_usersAlias, SystemFields.ObjectID)
                .AddField(_hostsAlias, Fields.Hosts.HostName)
                .AddField(_usersAlias, Fields.Users.FullName)
                .AddField(_filesHistoryAlias, Fields.FilesHistory.ClientAddress)
                .AddField(_filesHistoryAlias, Fields.FilesHistory.LocalPath)
                .AddField(_filesHistoryAlias, Fields.FilesHistory.FileName)
                .AddCaseField(CaseField_AddCaseFileKeyPath)
                .AddCaseField(CaseField_AddCaseFieldDescription);

            // Left outer join, so history rows without a matching file still appear; the version
            // term limits the match to version 1 of each file.
            Join join = query.AddJoin(_fileReferenceGateway.FileReference, _filesAlias, JoinType.LeftOuter);
            join.On.AddTerm(_filesHistoryAlias, Fields.FilesHistory.FileID, "=", _filesAlias, SystemFields.ObjectID.ToString());
            join.On.AddTerm(_filesAlias, SystemFields.Version, "=", 1);
            // Client views and users are inner joins, so a history row without a matching client
            // view, or whose client view has no matching user, is left out of the result.
            query.AddJoin(SystemTables.ClientViews, _clientViewsAlias, JoinType.Inner)
                .On.AddTerm(_filesHistoryAlias, Fields.FilesHistory.ClientViewID, "=", _clientViewsAlias, Fields.ClientViews.s_ClientViewID);
            query.AddJoin(_usersTableName, _usersAlias, JoinType.Inner)
                .On.AddTerm(_usersAlias, SystemFields.ObjectID, "=", _clientViewsAlias, Fields.ClientViews.UserID);

            // Hosts is a left outer join, so a missing host gives a null host name instead of
            // dropping the row.
            query.AddJoin(SystemTables.Hosts, _hostsAlias, JoinType.LeftOuter)
                .On.AddTerm(_hostsAlias, Fields.Hosts.HostID, "=", _filesHistoryAlias, Fields.FilesHistory.HostID);

            // Without a filter the query returns every joined history row; with one,
            // CommonFilterQuery turns its terms into WHERE conditions using the static filter list
            // and the operand map.
            if (_settings.Filter != null)
            {
                var commonFilterQuery = new CommonFilterQuery(_filters, FillFilterOperandFields());
                commonFilterQuery.AddFilterQuery(query, _settings.Filter.Terms, query.Where);
            }

            return query;
        }

        /// <summary>
        /// Adds one row to DataTable and fills it from the reader using the ordinals fixed in
        /// BuildSelectQuery; it always returns true.
        /// </summary>
        protected override bool ReadRow(DbDataReader reader, DynamicDataTable objects)
        {
            int row = DataTable.AddRow();
            _eventIdColumn.SetValue(ref row, reader.GetInt64(0));
            _fileColumn.SetValue(ref row, reader.GetNullableStringAsNull(1));
            _clientViewColumn.SetValue(ref row, reader.GetString(2));
            _timestampColumn.SetValue(ref row, reader.GetDateTime(3));
            // The GUID CASE is null when the file join found no row; that null becomes Guid.Empty.
            _fileGuidColumn.SetValue(ref row, reader.GetGuidNullableAsEmpty(4));
            _userIdColumn.SetValue(ref row, reader.GetInt32(5));
            _hostNameColumn.SetValue(ref row, reader.GetNullableStringAsNull(6));
            _userNameColumn.SetValue(ref row, reader.GetString(7));
            _clientAddressColumn.SetValue(ref row, reader.GetNullableStringAsNull(8));
            _localPathColumn.SetValue(ref row, reader.GetNullableStringAsNull(9));
            _fileNameColumn.SetValue(ref row, reader.GetNullableStringAsNull(10));
            // Null file key and description become string.Empty, matching their non-nullable
            // columns.
            _fileKeyColumn.SetValue(ref row, reader.IsDBNull(11) ? string.Empty : reader.GetString(11));
            _descriptionColumn.SetValue(ref row, reader.IsDBNull(12) ? string.Empty : reader.GetString(12));

            return true;
        }

        /// <summary>
        /// Looks up the stored description for each event id. Ids with no history row produce no
        /// entry, so the array can be shorter than the input, and its order follows the database
        /// results.
        /// </summary>
        public DownloadsLog.DownloadsLogEventDetails[] GetDownloadsEventDetail(IReadOnlyCollection<long> events)
        {
            var selectEventDetails = CreateGetDetailsQuery();
            return ReadDetailsFromQuery(selectEventDetails, events).ToArray();
        }

        /// <summary>
        /// Builds a two-field query, PK then description, whose WHERE is filled per batch by
        /// ReadDetailsFromQuery.
        /// </summary>
        private SelectQueryBuilder CreateGetDetailsQuery()
        {
            var selectEventDetails = SelectQueryBuilder.Create(SystemTables.FilesHistory, _filesHistoryAlias, Database);
            selectEventDetails.AddField(_filesHistoryAlias, Fields.FilesHistory.PK);
            selectEventDetails.AddField(_filesHistoryAlias, Fields.FilesHistory.Description);

            return selectEventDetails;
        }

        private List<DownloadsLog.DownloadsLogEventDetails> ReadDetailsFromQuery(
            SelectQueryBuilder selectEventDetails, IReadOnlyCollection<long> events)
        {
            var result = new List<DownloadsLog.DownloadsLogEventDetails>(events.Count);

            // The database's limit on IN-list items caps each batch: with a limit of 1000, for
            // example, 2500 ids would run as three queries of 1000, 1000 and 500 ids.
            int inListMax = Database.Features.MaxInListItemsCount;

            foreach (IReadOnlyList<long> pkSegment in events.SplitBySegments(inListMax))
            {
                // The same builder serves every batch, so the previous batch's IN term is cleared
                // before the new one is added; otherwise it would remain in the WHERE.
                selectEventDetails.Where.Clear();
                selectEventDetails.Where.AddOneOfTerm(
                    _filesHistoryAlias, Fields.FilesHistory.PK, pkSegment);

                using (var reader = selectEventDetails.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var details = new DownloadsLog.DownloadsLogEventDetails
                        {
                            EventId = reader.GetInt64(0),
                            Description = reader.GetNullableStringAsNull(1)
                        };

                        result.Add(details);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Scans the whole files-history table with no WHERE and keeps distinct client addresses
        /// and local paths. A null value is kept once in each set, and the array order is whatever
        /// the hash set yields.
        /// </summary>
        public DownloadsLog.DownloadsLogFilterParameters GetDownloadsEventFilterParameters()
        {
            var clientAddresses = new HashSet<string>();
            var localPaths = new HashSet<string>();

            var query = SelectQueryBuilder.Create(SystemTables.FilesHistory, _filesHistoryAlias, Database);
            query.AddField(_filesHistoryAlias, Fields.FilesHistory.ClientAddress);
            query.AddField(_filesHistoryAlias, Fields.FilesHistory.LocalPath);

            using (DbDataReader reader = query.ExecuteReader())
            {
                while (reader.Read())
                {
                    string clientAddress = reader.GetNullableStringAsNull(0);
                    string localPath = reader.GetNullableStringAsNull(1);
                    clientAddresses.Add(clientAddress);
                    localPaths.Add(localPath);
                }

                // The arrays are built inside the using block, so the reader is disposed only
                // after every row has been read.
                return new DownloadsLog.DownloadsLogFilterParameters()
                {
                    ClientAddresses = clientAddresses.ToArray(),
                    LocalPaths = localPaths.ToArray()
                };
            }
        }

        /// <summary>
        /// Maps filter operand names to SQL expressions, aliases and parameter types for
        /// CommonFilterQuery. HostId wraps the host id in IsNull with -1 and carries no alias, so
        /// rows whose host join failed match a filter on host id -1.
        /// </summary>
        private Dictionary<string, OperandField> FillFilterOperandFields()
        {
            return new Dictionary<string, OperandField>
            {
                { "FileId",
                    new OperandField(Field<Fields.FilesHistory>(_filesHistoryAlias, Fields.FilesHistory.FileID), _filesHistoryAlias, ParameterTypeId.Int)},
                { "Timestamp",
                    new OperandField(Field<Fields.FilesHistory>(_filesHistoryAlias, Fields.FilesHistory.Timestamp), _filesHistoryAlias, ParameterTypeId.DateTime)},
                { "UserId",
                    new OperandField(Field<Fields.Users>(_usersAlias, Fields.Users.s_ObjectID), _usersAlias, ParameterTypeId.Int)},
                { "HostId",
                    new OperandField(Database.SystemFunctions.IsNull(Field<Fields.Hosts>(_hostsAlias, Fields.Hosts.HostID), _unknownHostId), string.Empty, ParameterTypeId.Int)},
                { "ClientAddress",
                    new OperandField(Field<Fields.FilesHistory>(_filesHistoryAlias, Fields.FilesHistory.ClientAddress), _filesHistoryAlias, ParameterTypeId.NVarChar)},
                { "LocalPath",
                    new OperandField(Field<Fields.FilesHistory>(_filesHistoryAlias, Fields.FilesHistory.LocalPath), _filesHistoryAlias, ParameterTypeId.NVarChar)},
            };
        }

        /// <summary>
        /// Shared by every instance: the common data-log filter followed by the downloads-specific
        /// one, handed to CommonFilterQuery in this order.
        /// </summary>
        private static readonly List<IReaderFieldFilter> _filters = new List<IReaderFieldFilter>(2)
        {
            CommonDataLogFilter.Instance,
            FilesDownloadLogFilter.Instance,
        };

        /// <summary>
        /// Aliases used by the joins, CASE fields, detail queries and operand map alike, so
        /// renaming one must be done everywhere in this class.
        /// </summary>
        private const string _filesHistoryAlias = "fh";
        private const string _filesAlias = "f";
        private const string _clientViewsAlias = "cv", _usersAlias = "u", _hostsAlias = "h";
        /// <summary>
        /// Users is joined by table name rather than through SystemTables; -1 is the host id
        /// substituted for a null host in the HostId operand.
        /// </summary>
        private const string _usersTableName = "Users", _unknownHostId = "-1";
        private readonly LogLoadSettings _settings;
        private readonly FileReferenceGateway _fileReferenceGateway;
        private readonly Int64DynamicDataColumn _eventIdColumn;
        private readonly GuidDynamicDataColumn _fileGuidColumn;
        private readonly StringDynamicDataColumn _fileColumn;
        private readonly StringDynamicDataColumn _clientViewColumn;
        private readonly DateTimeDynamicDataColumn _timestampColumn;
        private readonly Int32DynamicDataColumn _userIdColumn;
        private readonly NullableStringDynamicDataColumn _hostNameColumn;
        private readonly StringDynamicDataColumn _userNameColumn;
        private readonly NullableStringDynamicDataColumn _clientAddressColumn;
        private readonly NullableStringDynamicDataColumn _localPathColumn;
        private readonly NullableStringDynamicDataColumn _fileNameColumn;
        private readonly StringDynamicDataColumn _fileKeyColumn;
        private readonly StringDynamicDataColumn _descriptionColumn;
    }
}
