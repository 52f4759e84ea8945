/*
 * Loads the stages event log into an eight-column dynamic table and supplies the value lists that
 * a stages-log filter offers. The settings constructor chains to the two-argument one, which
 * creates the table, and then adds the columns. BuildSelectQuery joins the log with users and
 * hosts, adds optional filter terms through CommonFilterQuery using the map from
 * FillFilterOperandFields, and orders the rows newest first. ReadRow then copies each result row
 * into the table by ordinal. GetLoggedEventFilterParameters runs two separate DISTINCT queries
 * over the whole log and does not use the settings.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Logging.StagesLog;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging
{
	public sealed class StagesLogReadGateway : DynamicDataTableReader
	{
		private const string _stagesLogAlias = "slog";
		private const string _upAlias = "up";
		private const string _hostAlias = "ha";
		private const string _usersTableName = "Users";
		/// <summary>
		/// Fallback value for the HostId filter operand when the joined host id is NULL, so such
		/// events can be matched as host -1.
		/// </summary>
		private const string _unknownHostId = "-1";

		private readonly LogLoadSettings _settings;
		private readonly Int64DynamicDataColumn _eventIdColumn;
		private readonly Int32DynamicDataColumn _eventTypeColumn;
		private readonly DateTimeDynamicDataColumn _eventTimeColumn;
		private readonly StringDynamicDataColumn _userColumn;
		private readonly Int32DynamicDataColumn _userIdColumn;
		private readonly StringDynamicDataColumn _hostColumn;
		private readonly StringDynamicDataColumn _stageNameColumn;
		private readonly StringDynamicDataColumn _schemeNameColumn;

		/// <summary>
		/// Static, so every instance shares it; it is handed to CommonFilterQuery together with the
		/// per-call operand map.
		/// </summary>
		private static readonly List<IReaderFieldFilter> _filters = new List<IReaderFieldFilter>
		{
			CommonDataLogFilter.Instance,
			StagesLogFilter.Instance
		};

		public StagesLogReadGateway(LogLoadSettings settings, DatabaseGateway database, ClientSessionData session)
			: this(database, session)
		{
			_settings = settings ?? throw new ArgumentNullException(nameof(settings));
			// These column names are the same strings used as keys in FillFilterOperandFields,
			// except HostId, which exists only as a filter operand and has no column.
			_eventIdColumn = DataTable.AddInt64Column("PK");
			_eventTypeColumn = DataTable.AddInt32Column("EventType");
			_eventTimeColumn = DataTable.AddDateTimeColumn("EventTime");
			_userColumn = DataTable.AddStringColumn("User");
			_userIdColumn = DataTable.AddInt32Column("UserId");
			_hostColumn = DataTable.AddStringColumn("Host");
			_stageNameColumn = DataTable.AddStringColumn("StageName");
			_schemeNameColumn = DataTable.AddStringColumn("SchemeStageName");
		}

		public StagesLogReadGateway(DatabaseGateway database, ClientSessionData session)
			: base(new DynamicDataTable("Logs", 8), database, session)
		{
		}

		protected override SelectQueryBuilder BuildSelectQuery()
		{
			var selectEvents = SelectQueryBuilder.Create(SystemTables.StagesLog, _stagesLogAlias, Database);

			selectEvents.AddJoin(_usersTableName, _upAlias)
				.JoinWithNoLock()
				.On.AddTerm(_upAlias, SystemFields.ObjectID, "=", _stagesLogAlias, Fields.StagesLog.UserId);

			selectEvents.AddJoin(SystemTables.Hosts, _hostAlias)
				.On.AddTerm(_hostAlias, Fields.Hosts.HostID, "=", _stagesLogAlias, Fields.StagesLog.HostId);

			// The order of selection fixes the ordinals that ReadRow reads: 0 PK, 1 EventType, 2
			// EventTime, 3 user full name, 4 host name, 5 user object id, 6 StageName, 7
			// SchemeName. Adding or reordering a field means updating ReadRow as well.
			selectEvents
				.AddField(_stagesLogAlias, Fields.StagesLog.PK)
				.AddField(_stagesLogAlias, Fields.StagesLog.EventType)
				.AddField(_stagesLogAlias, Fields.StagesLog.EventTime)
				.AddField(_upAlias, Fields.Users.FullName)
				.AddField(_hostAlias, Fields.Hosts.HostName)
				.AddField(_upAlias, Fields.Users.s_ObjectID)
				.AddField(_stagesLogAlias, Fields.StagesLog.StageName)
				.AddField(_stagesLogAlias, Fields.StagesLog.SchemeName);

			// Without a filter every log row is selected; filter terms are appended to the
			// existing Where clause of this same builder.
			if (_settings.Filter != null)
			{
				var filter = new CommonFilterQuery(_filters, FillFilterOperandFields());
				filter.AddFilterQuery(selectEvents, _settings.Filter.Terms, selectEvents.Where);
			}

			selectEvents.AddOrder(_stagesLogAlias, Fields.StagesLog.EventTime, SortOrder.Descending);
			return selectEvents;
		}

		protected override bool ReadRow(DbDataReader reader, DynamicDataTable objects)
		{
			// Values are read by position, not by column name, and the table's column order (User,
			// UserId, Host) differs from the query's (user, host, user id) at positions 3 to 5.
			// NULL user, host, stage or scheme values become empty strings, and a NULL user id
			// becomes 0.
			int row = DataTable.AddRow();

			_eventIdColumn.SetValue(row, reader.GetInt64(0));
			_eventTypeColumn.SetValue(row, reader.GetInt32(1));
			_eventTimeColumn.SetValue(row, reader.GetDateTimeWithTz(2, DatabaseServer));
			_userColumn.SetValue(row, reader.GetNullableStringAsEmpty(3));
			_hostColumn.SetValue(row, reader.GetNullableStringAsEmpty(4));
			_userIdColumn.SetValue(row, reader.GetInt32NullableAsZero(5));
			_stageNameColumn.SetValue(row, reader.GetNullableStringAsEmpty(6));
			_schemeNameColumn.SetValue(row, reader.GetNullableStringAsEmpty(7));
			return true;
		}

		public StagesLogFilterParameters GetLoggedEventFilterParameters()
		{
			// The two lists come from separate queries, so a stage name and a scheme name at the
			// same index are unrelated and the arrays can differ in length.
			var filterParameters = new StagesLogFilterParameters();
			GetFilterStages(filterParameters);
			GetFilterSchemesStages(filterParameters);
			return filterParameters;
		}

		private void GetFilterStages(StagesLogFilterParameters filterParameters)
		{
			// ISNULL(StageId, 0) <> 0 drops rows whose StageId is NULL or 0; for example, rows
			// with StageId NULL, 0 and 5 leave only the name from the StageId 5 row. DISTINCT
			// collapses repeated names, and column 0 of each result row becomes one array entry.
			var selectStagesQuery = SelectQueryBuilder.Create(SystemTables.StagesLog, Database)
				.AddField(Fields.StagesLog.StageName)
				.WithTerm(Database.SystemFunctions.IsNull(Database.Naming.GetFieldName("StageId"), "0"),
					"<>",
					"0");
			selectStagesQuery.Distinct = true;

			List<string> stages = selectStagesQuery.ExecuteList<string>(0);
			filterParameters.Stages = stages.ToArray();
		}

		private void GetFilterSchemesStages(StagesLogFilterParameters filterParameters)
		{
			// Same pattern keyed on SchemeId: rows with a NULL or zero SchemeId contribute no
			// scheme name.
			var selectStagesQuery = SelectQueryBuilder.Create(SystemTables.StagesLog, Database)
				.AddField(Fields.StagesLog.SchemeName)
				.WithTerm(Database.SystemFunctions.IsNull(Database.Naming.GetFieldName("SchemeId"), "0"),
					"<>",
					"0");
			selectStagesQuery.Distinct = true;

			List<string> stages = selectStagesQuery.ExecuteList<string>(0);
			filterParameters.SchemesStages = stages.ToArray();
		}

		private Dictionary<string, OperandField> FillFilterOperandFields()
		{
			// Maps each operand name to the SQL expression, table alias and parameter type that
			// CommonFilterQuery uses when it builds terms, so a new filterable field needs an
			// entry here. HostId is the joined host id wrapped in ISNULL with an empty alias, so a
			// row whose joined host id is NULL compares as -1.
			return new Dictionary<string, OperandField>
			{
				{
					"PK",
					new OperandField(Field(_stagesLogAlias, Fields.StagesLog.PK), _stagesLogAlias,
						ParameterTypeId.BigInt)
				},
				{
					"EventType",
					new OperandField(Field(_stagesLogAlias, Fields.StagesLog.EventType), _stagesLogAlias,
						ParameterTypeId.Int)
				},
				{
					"EventTime",
					new OperandField(Field(_stagesLogAlias, Fields.StagesLog.EventTime), _stagesLogAlias,
						ParameterTypeId.DateTime)
				},
				{
					"UserId",
					new OperandField(Field(_stagesLogAlias, Fields.StagesLog.UserId), _stagesLogAlias,
						ParameterTypeId.Int)
				},
				{
					"HostId",
					new OperandField(Database.SystemFunctions.IsNull(Field(_hostAlias, Fields.Hosts.HostID), _unknownHostId),
						string.Empty, ParameterTypeId.Int)
				},
				{
					"StageName",
					new OperandField(Field(_stagesLogAlias, Fields.StagesLog.StageName), _stagesLogAlias,
						ParameterTypeId.NVarChar)
				},
				{
					"SchemeStageName",
					new OperandField(Field(_stagesLogAlias, Fields.StagesLog.SchemeName), _stagesLogAlias,
						ParameterTypeId.NVarChar)
				},
			};
		}
	}
}
