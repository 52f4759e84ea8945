/*
 * Reads a reference's change log into an in-memory table, and also loads per-event change
 * descriptions and the list of references with logging data. The three-argument constructor adds
 * the nine result columns and works out once whether the reference is a complex hierarchy.
 * BuildSelectQuery and ReadRow depend on that setup and must agree on the select-list order. The
 * base reader calls them, and they turn each log row into one table row. GetDataChangeEventDetails
 * and GetLoggedReferences build and run their own queries, so they use only the database and
 * session passed to either constructor.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Comparers;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging;
using DataLog = SelroLia.DOCs.Data.Logging.DataLog;
using SelroLia.DOCs.Data.Logging.DataLog;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging;

public sealed class DataLogReadGateway : DynamicDataTableReader
{
	/// <summary>
	/// Alias of the reference's log table. The main query, the details query and every operand in
	/// FillFilterOperandFields use it, so it must stay the same in all three.
	/// </summary>
	private const string _ldtAlias = "ldt";
	private const string _upAlias = "up";
	private const string _hostAlias = "h";
	private const string _usersTableName = "Users";

	private readonly DataLogLoadSettings _settings;

	private readonly Int64DynamicDataColumn _eventIdColumn;
	private readonly Int32DynamicDataColumn _eventTypeColumn;
	private readonly DateTimeDynamicDataColumn _eventTimeColumn;
	private readonly StringDynamicDataColumn _userColumn;
	private readonly Int32DynamicDataColumn _userIdColumn;
	private readonly StringDynamicDataColumn _hostColumn;
	private readonly StringDynamicDataColumn _objectNameColumn;
	private readonly GuidDynamicDataColumn _objectGuidColumn;
	private readonly GuidDynamicDataColumn _linkGuidColumn;

	private readonly bool _isHierarchyReference;

	/// <summary>
	/// Shared by every instance and passed to CommonFilterQuery whenever a filter is applied.
	/// </summary>
	private static readonly List<IReaderFieldFilter> _filters =
	[
		CommonDataLogFilter.Instance,
		DataLogFilter.Instance
	];

	/// <summary>
	/// The parameter group is loaded here only to set _isHierarchyReference. BuildSelectQuery
	/// (LinkGuid field) and ReadRow (ordinal 8) both read that flag, so the query shape and the
	/// reader stay in step for the object's lifetime.
	/// </summary>
	public DataLogReadGateway(DataLogLoadSettings settings, DatabaseGateway database, ClientSessionData session)
		: this(database, session)
	{
		_settings = settings ?? throw new ArgumentNullException(nameof(settings));

		// Columns are found later through these fields, not by position, so the order they are
		// added in need not match the reader ordinals.
		_eventIdColumn   = DataTable.AddInt64Column("PK");
		_eventTypeColumn = DataTable.AddInt32Column("EventType");
		_eventTimeColumn = DataTable.AddDateTimeColumn("EventTime");
		_userColumn      = DataTable.AddStringColumn("User");
		_userIdColumn    = DataTable.AddInt32Column("UserId");
		_hostColumn      = DataTable.AddStringColumn("Host");
		_objectNameColumn = DataTable.AddStringColumn("ObjectName");
		_objectGuidColumn = DataTable.AddGuidColumn("ObjectGuid");
		_linkGuidColumn   = DataTable.AddGuidColumn("LinkGuid");

		ParameterGroupsGateway parameterGroupsGateway = new(database, session);
		ParameterGroup parameterGroup = parameterGroupsGateway.GetParameterGroup(_settings.ReferenceId, true);
		_isHierarchyReference = parameterGroup.HierarchyType is ParameterGroupHierarchyType.Complex;
	}

	/// <summary>
	/// Leaves _settings and the column fields unset. Objects built this way are meant for the
	/// details and logged-reference methods, which use neither.
	/// </summary>
	public DataLogReadGateway(DatabaseGateway database, ClientSessionData session)
		: base(new DynamicDataTable("Logs", 8), database, session)
	{
	}

	protected override SelectQueryBuilder BuildSelectQuery()
	{
		ParameterGroupsGateway parameterGroupsGateway = new(this);
		// The group is looked up again here. A missing reference throws ArgumentException rather
		// than returning an empty result.
		ParameterGroup? parameterGroup = parameterGroupsGateway.GetParameterGroup(_settings.ReferenceId, loadParameterDescriptions: false);

		if (parameterGroup is null)
		{
			throw new ArgumentException(string.Format(SelroLia.DOCs.ServerResources.Strings.Texts.ReferenceNotFoundId, _settings.ReferenceId));
		}

		SelectQueryBuilder selectQuery = SelectQueryBuilder.Create(parameterGroup.LogDataTableName!, _ldtAlias, Database);

		// Left outer joins keep log rows whose user or host row is missing. The joined name and id
		// then arrive as NULL, and ReadRow stores them as empty string or zero.
		selectQuery
			.AddJoin(_usersTableName, _upAlias, JoinType.LeftOuter)
			.JoinWithNoLock()
			.On.AddTerm(_upAlias, SystemFields.ObjectID, "=", _ldtAlias, Fields.DataLog.UserId);

		selectQuery
			.AddJoin(SystemTables.Hosts, _hostAlias, JoinType.LeftOuter)
			.On.AddTerm(_hostAlias, Fields.Hosts.HostID, "=", _ldtAlias, Fields.DataLog.HostId);

		// Reader ordinals in ReadRow follow this order: 0 PK, 1 EventType, 2 EventTime, 3 user
		// FullName, 4 HostName, 5 Name, 6 Guid, 7 user id, then 8 LinkGuid for complex hierarchies
		// only.
		selectQuery
			.AddField(_ldtAlias, Fields.DataLog.PK)
			.AddField(_ldtAlias, Fields.DataLog.EventType)
			.AddField(_ldtAlias, Fields.DataLog.EventTime)
			.AddField(_upAlias,  Fields.Users.FullName)
			.AddField(_hostAlias,    Fields.Hosts.HostName)
			.AddField(_ldtAlias, Fields.DataLog.Name)
			.AddField(_ldtAlias, Fields.DataLog.Guid)
			.AddField(_upAlias,  Fields.Users.s_ObjectID);

		if (_isHierarchyReference)
		{
			selectQuery.AddField(_ldtAlias, Fields.DataLog.LinkGuid);
		}

		// Filter terms go into the main WHERE through the operand map, so they refer to log-table
		// columns under the ldt alias. User and host are filtered by id, not by joined name.
		if (_settings.Filter is { } filter)
		{
			CommonFilterQuery filterQuery = new(
				_filters,
				FillFilterOperandFields());

			filterQuery.AddFilterQuery(selectQuery, filter.Terms, selectQuery.Where);
		}

		// Newest events come first.
		selectQuery.AddOrder(_ldtAlias, Fields.DataLog.EventTime, SortOrder.Descending);
		return selectQuery;
	}

	protected override bool ReadRow(DbDataReader reader, DynamicDataTable objects)
	{
		// AddRow gives the index of the new row, which every SetValue below writes into.
		int objectId = DataTable.AddRow();

		_eventIdColumn.SetValue(ref objectId, reader.GetInt64(0));
		_eventTypeColumn.SetValue(ref objectId, reader.GetInt32(1));
		// The event time is read with the database server type, so the time-zone handling can
		// depend on the server.
		_eventTimeColumn.SetValue(ref objectId, reader.GetDateTimeWithTz(2, DatabaseServer));
		_userColumn.SetValue(ref objectId, reader.GetNullableStringAsEmpty(3));
		_hostColumn.SetValue(ref objectId, reader.GetNullableStringAsEmpty(4));
		_objectNameColumn.SetValue(ref objectId, reader.GetNullableStringAsEmpty(5));
		_objectGuidColumn.SetValue(ref objectId, reader.GetGuid(6));
		_userIdColumn.SetValue(ref objectId, reader.GetInt32NullableAsZero(7));

		// Ordinal 8 exists only when the LinkGuid field was added, so this check must match the
		// one in BuildSelectQuery.
		if (_isHierarchyReference)
		{
			_linkGuidColumn.SetValue(ref objectId, reader.GetGuidNullableAsEmpty(8));
		}

		return true;
	}

	#region Чтение данных детализации

	/// <summary>
	/// An unknown reference gives an empty array, not an exception. Results are collected over all
	/// packs in the order the reader returns them.
	/// </summary>
	public DataLogEventDetails[] GetDataChangeEventDetails(int referenceId, ICollection<long> events)
	{
		List<DataLogEventDetails> result = new(events.Count);
		SelectQueryBuilder? detailsQuery = CreateGetDetailsQuery(referenceId);

		if (detailsQuery == null)
		{
			return Array.Empty<DataLogEventDetails>();
		}

		int maxInListItemsCount = Database.Features.MaxInListItemsCount;
		// Splits ids so that no IN list exceeds the server's limit. For example, 2500 ids with a
		// limit of 1000 run three queries of 1000, 1000 and 500.
		IEnumerable<IReadOnlyList<long>> eventPacks = events.SplitBySegments(maxInListItemsCount);
		foreach (IReadOnlyList<long> eventPack in eventPacks)
		{
			// The one query object is reused, so the previous pack's IN term is cleared first.
			// Without this, terms would build up across packs.
			detailsQuery.Where.Clear();

			detailsQuery.Where.AddOneOfTerm(_ldtAlias, Fields.DataLog.PK, eventPack);

			using DbDataReader reader = detailsQuery.ExecuteReader();

			while (reader.Read())
			{
				DataLogEventDetails detailsItem = new DataLogEventDetails()
				{
					EventId = reader.GetInt64(0),
					Description = reader.GetString(1)
				};

				result.Add(detailsItem);
			}
		}
		
		return result.ToArray();
	}

	/// <summary>
	/// Returns null when the reference is not found. The caller treats that as "no details".
	/// </summary>
	private SelectQueryBuilder? CreateGetDetailsQuery(int referenceId)
	{
		ParameterGroupsGateway parameterGroupsGateway = new(this);
		ParameterGroup? parameterGroup = parameterGroupsGateway.GetParameterGroup(referenceId, loadParameterDescriptions: false);
		if (parameterGroup == null)
		{
			return null;
		}

		return SelectQueryBuilder.Create(parameterGroup.LogDataTableName!, _ldtAlias, Database)
			.AddField(_ldtAlias, Fields.DataLog.PK)
			.AddField(_ldtAlias, Fields.DataLog.Description);
	}

	#endregion Чтение данных детализации

	#region Чтение логируемых справочников

	public DataLogReference[] GetLoggedReferences()
	{
		SelectQueryBuilder selectLoggedReferences = GetLoggedReferencesQuery();
		return ReadReferencesFromQuery(selectLoggedReferences);
	}

	/// <summary>
	/// Both branches of the union select the same five columns, so ReadReferencesFromQuery reads
	/// them by the same ordinals.
	/// </summary>
	private SelectQueryBuilder GetLoggedReferencesQuery()
	{
		const string rowsCountAlias = "logDataRecordsCount";
		string rowsCountField = Field(rowsCountAlias);
		string logTableField = Field<Fields.ParameterGroups>(Fields.ParameterGroups.LogDataTableName);

		// SQL Server gets a row-count function on each group's log table name. Other servers get
		// the row-existence function, so DataLogRecordsCount there holds that function's result.
		string tableRowsCountValue = Database.DatabaseServer == DatabaseServerType.SqlServer
			? Database.Naming.GetFunction(Functions.GetTableRowsCount, logTableField)
			: Database.Naming.GetFunction(Functions.GetTableRowsExists, logTableField);
		// First branch: groups with LogData equal to 1, each with the computed value for its log
		// table.
		SelectQueryBuilder selectLoggedReferences = SelectQueryBuilder.Create<SystemTables>(SystemTables.ParameterGroups, Database)
			.UnionAll(true)
			.AddField(Fields.ParameterGroups.PK)
			.AddField(Fields.ParameterGroups.Guid)
			.AddField(Fields.ParameterGroups.Caption)
			.AddField(Fields.ParameterGroups.LogData)
			.AddValueField(tableRowsCountValue, rowsCountField, false)
			.WithTerm(Fields.ParameterGroups.LogData, OperationType.Equal, 1);

		// Second branch: groups that do not log and have no log table name, given a constant -1
		// count.
		SelectQueryBuilder negativeRowsCounts = SelectQueryBuilder.Create<SystemTables>(SystemTables.ParameterGroups, Database)
			.AddField(Fields.ParameterGroups.PK)
			.AddField(Fields.ParameterGroups.Guid)
			.AddField(Fields.ParameterGroups.Caption)
			.AddField(Fields.ParameterGroups.LogData)
			.AddValueField(-1, rowsCountField, true)
			.WithTerm(Fields.ParameterGroups.LogData, OperationType.NotEqual, 1)
			.WithTerm(Fields.ParameterGroups.LogDataTableName, OperationType.Is, Database.ValuesManager.NullValueString);

		selectLoggedReferences.AddUnion(true)
			.AddSelectQuery(negativeRowsCounts);

		return selectLoggedReferences;
	}

	private static DataLogReference[] ReadReferencesFromQuery(SelectQueryBuilder selectLoggedReferences)
	{
		List<DataLogReference> loggedReferences = new(1000);
		using (DbDataReader reader = selectLoggedReferences.ExecuteReader())
		{
			while (reader.Read())
			{
				// Ordinal 4 is the count or value column from either branch of the union.
				int rowsCount = reader.GetInt32(4);
				// Rows with a negative count are not returned.
				if (rowsCount < 0)
				{
					continue;
				}

				DataLogReference reference = new()
				{
					Key = new GuidKey(reader.GetInt32(0), reader.GetGuid(1)),
					Name = reader.GetString(2),
					DataLogEnabled = Convert.ToBoolean(reader.GetInt32(3)),
					DataLogRecordsCount = rowsCount,
				};

				loggedReferences.Add(reference);
			}
		}
		
		// Sorting is done in memory by name with NaturalStringComparer, so the query needs no
		// ORDER BY.
		return loggedReferences
			.OrderBy(reference => reference.Name, new NaturalStringComparer())
			.ToArray();
	}

	#endregion Чтение логируемых справочников

	/// <summary>
	/// Maps filter field names to log-table columns and their parameter types. A filter can only
	/// refer to the names given here.
	/// </summary>
	private Dictionary<string, OperandField> FillFilterOperandFields() => new()
	{
		{ "PK", new OperandField(Field<Fields.DataLog>(_ldtAlias, Fields.DataLog.PK), _ldtAlias, ParameterTypeId.BigInt) },
		{ "EventType", new OperandField(Field<Fields.DataLog>(_ldtAlias, Fields.DataLog.EventType), _ldtAlias, ParameterTypeId.Int) },
		{ "EventTime", new OperandField(Field<Fields.DataLog>(_ldtAlias, Fields.DataLog.EventTime), _ldtAlias, ParameterTypeId.DateTime) },
		{ "UserId", new OperandField(Field<Fields.DataLog>(_ldtAlias, Fields.DataLog.UserId), _ldtAlias, ParameterTypeId.Int) },
		{ "HostId", new OperandField(Field<Fields.DataLog>(_ldtAlias, Fields.DataLog.HostId), _ldtAlias, ParameterTypeId.Int) },
		{ "ObjectName", new OperandField(Field<Fields.DataLog>(_ldtAlias, Fields.DataLog.Name), _ldtAlias, ParameterTypeId.NVarChar) },
		{ "ObjectGuid", new OperandField(Field<Fields.DataLog>(_ldtAlias, Fields.DataLog.Guid), _ldtAlias, ParameterTypeId.UniqueIdentifier) },
	};
}
