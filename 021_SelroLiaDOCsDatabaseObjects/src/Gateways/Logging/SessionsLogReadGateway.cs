/*
 * Reads session log events (logins and the like) from the SessionsLog system table into a dynamic
 * "Logs" table, resolving user full name, host name and client configuration name through left
 * joins. The base reader runs the query built by BuildSelectQuery and calls ReadRow once per
 * result row, so the field order chosen there fixes the ordinals ReadRow reads. Separate public
 * methods fetch event descriptions by id in batches and list the distinct configuration names for
 * filter choices. Both of these build their own queries and do not touch the DataTable.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SessionsLog = SelroLia.DOCs.Data.Logging.SessionsLog;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging
{
	public sealed class SessionsLogReadGateway : DynamicDataTableReader
	{
		/// <summary>
		/// Shown in place of a configuration whose Guid is Guid.Empty, both in event rows and in
		/// the filter list.
		/// </summary>
		private static readonly string _defaultConfigurationName = "T-FLEX DOCs 18 (" + Texts.DefaultText + ")";

		/// <summary>
		/// Static and shared by every instance, it is handed to CommonFilterQuery together with the
		/// operand map from FillFilterOperandFields.
		/// </summary>
		private static readonly List<IReaderFieldFilter> _filters = new List<IReaderFieldFilter>
		{
			CommonDataLogFilter.Instance,
			SessionsLogFilter.Instance
		};

		private const string _sessionLogAlias = "slog";
		private const string _upAlias = "up";
		private const string _hostAlias = "ha";
		private const string _cnfgAlias = "cfg";
		private const string _usersTableName = "Users";
		/// <summary>
		/// Stands in for a missing Hosts row in the HostId filter expression, so sessions without a
		/// host can still be matched.
		/// </summary>
		private const string _unknownHostId = "-1";

		private readonly LogLoadSettings _settings;
		private readonly Int64DynamicDataColumn _eventIdColumn;
		private readonly Int32DynamicDataColumn _eventTypeColumn;
		private readonly DateTimeDynamicDataColumn _eventTimeColumn;
		private readonly GuidDynamicDataColumn _sessionGuidColumn;
		private readonly StringDynamicDataColumn _userColumn;
		private readonly Int32DynamicDataColumn _userIdColumn;
		private readonly StringDynamicDataColumn _hostColumn;
		private readonly StringDynamicDataColumn _configurationColumn;

		/// <summary>
		/// Only this constructor sets _settings and adds the eight columns that ReadRow fills, so a
		/// reader built through the two-argument constructor alone has neither.
		/// </summary>
		public SessionsLogReadGateway(LogLoadSettings settings, DatabaseGateway database, ClientSessionData session) : this(database, session)
		{
			_settings = settings ?? throw new ArgumentNullException(nameof(settings));

			_eventIdColumn = DataTable.AddInt64Column("PK");
			_eventTypeColumn = DataTable.AddInt32Column("EventType");
			_eventTimeColumn = DataTable.AddDateTimeColumn("EventTime");
			_sessionGuidColumn = DataTable.AddGuidColumn("SessionGuid");
			_userColumn = DataTable.AddStringColumn("User");
			_userIdColumn = DataTable.AddInt32Column("UserId");
			_hostColumn = DataTable.AddStringColumn("Host");
			_configurationColumn = DataTable.AddStringColumn("ConfigurationName");
		}

		public SessionsLogReadGateway(DatabaseGateway database, ClientSessionData session) : base(new DynamicDataTable("Logs", 8), database, session)
		{
		}

		protected override SelectQueryBuilder BuildSelectQuery()
		{
			// Field order below fixes the reader ordinals: 0 PK, 1 EventType, 2 EventTime, 3 user
			// FullName, 4 HostName, 5 configuration Name, 6 configuration Guid, 7 stored
			// ConfigurationName, 8 user s_ObjectID, 9 SessionGuid.
			var select = SelectQueryBuilder.Create(SystemTables.SessionsLog, _sessionLogAlias, Database);

			// Left joins keep log rows whose user, host or configuration no longer exists; their
			// joined columns come back null.
			select.AddJoin(_usersTableName, _upAlias, JoinType.LeftOuter)
				.JoinWithNoLock()
				.On.AddTerm(_upAlias, SystemFields.s_ObjectID, "=", _sessionLogAlias, Fields.SessionsLog.UserId);
			select.AddJoin(SystemTables.Hosts, _hostAlias, JoinType.LeftOuter)
				.On.AddTerm(_hostAlias, Fields.Hosts.HostID, "=", _sessionLogAlias, Fields.SessionsLog.HostId);
			select.AddJoin(SystemTables.ClientConfigurations, _cnfgAlias, JoinType.LeftOuter)
				.On.AddTerm(_cnfgAlias, Fields.ClientConfigurations.PK, "=", _sessionLogAlias, Fields.SessionsLog.ConfigurationId);

			select
				.AddField(_sessionLogAlias, Fields.SessionsLog.PK)
				.AddField(_sessionLogAlias, Fields.SessionsLog.EventType)
				.AddField(_sessionLogAlias, Fields.SessionsLog.EventTime)
				.AddField(_upAlias, Fields.Users.FullName)
				.AddField(_hostAlias, Fields.Hosts.HostName)
				.AddField(_cnfgAlias, Fields.ClientConfigurations.Name)
				.AddField(_cnfgAlias, Fields.ClientConfigurations.Guid)
				.AddField(_sessionLogAlias, Fields.SessionsLog.ConfigurationName)
				.AddField(_upAlias, Fields.Users.s_ObjectID)
				.AddField(_sessionLogAlias, Fields.SessionsLog.SessionGuid);

			// Without a filter every session log row is read, newest first.
			if (_settings.Filter is not null)
			{
				var filter = new CommonFilterQuery(_filters, FillFilterOperandFields());
				filter.AddFilterQuery(select, _settings.Filter.Terms, select.Where);
			}

			select.AddOrder(_sessionLogAlias, Fields.SessionsLog.EventTime, SortOrder.Descending, null);

			return select;
		}

		/// <summary>
		/// Always returns true after adding exactly one row, turning null text into an empty
		/// string, a null user id into 0 and a null session Guid into Guid.Empty.
		/// </summary>
		protected override bool ReadRow(DbDataReader reader, DynamicDataTable objects)
		{
			int row = DataTable.AddRow();
			_eventIdColumn.SetValue(ref row, reader.GetInt64(0));
			_eventTypeColumn.SetValue(ref row, reader.GetInt32(1));
			_eventTimeColumn.SetValue(ref row, reader.GetDateTimeWithTz(2, DatabaseServer));
			_userColumn.SetValue(ref row, reader.GetNullableStringAsEmpty(3));
			_hostColumn.SetValue(ref row, reader.GetNullableStringAsEmpty(4));
			_configurationColumn.SetValue(ref row, reader.GetNullableStringAsEmpty(5));

			_userIdColumn.SetValue(ref row, reader.GetInt32NullableAsZero(8));
			_sessionGuidColumn.SetValue(ref row, reader.GetGuidNullableAsEmpty(9));

			// Looked up by column name rather than by position, so both names must stay unique in
			// the select list.
			int configGuidField = reader.GetOrdinal("Guid");
			int configNameField = reader.GetOrdinal("ConfigurationName");
			// Only successful logins get the configuration name corrected; other event types keep
			// the joined name from ordinal 5.
			if (_eventTypeColumn.GetValue(ref row).OneOf((int)SessionsLog.SessionLogEventType.LoginSuccessful))
			{
				// A non-null Guid means the configuration row exists. An empty Guid is shown under
				// the default name, and any other Guid keeps the joined name.
				if (!reader.IsDBNull(configGuidField))
				{
					if (reader.GetGuid(configGuidField) == Guid.Empty)
						_configurationColumn.SetValue(ref row, _defaultConfigurationName);
				}
				else
				{
					// With no configuration row joined, the name stored in the log itself is used
					// if it is non-empty; otherwise the column stays empty.
					string config = reader.GetNullableStringAsEmpty(configNameField);
					if (config != string.Empty)
						_configurationColumn.SetValue(ref row, config);
				}
			}

			return true;
		}

		/// <summary>
		/// Returns details only for ids found in the table, in the order the queries return them,
		/// not the order of events.
		/// </summary>
		public SessionsLog.SessionLogEventDetails[] GetDataChangeEventDetails(IReadOnlyCollection<long> events)
		{
			var selectEventDetails = CreateGetDetailsQuery();
			var result = ReadDetailsFromQuery(selectEventDetails, events);

			return result.ToArray();
		}

		public SessionsLog.SessionLogFilterParameters GetLoggedEventFilterParameters()
		{
			var filterParameters = new SessionsLog.SessionLogFilterParameters();
			GetFilterConfigurations(filterParameters);

			return filterParameters;
		}

		private SelectQueryBuilder CreateGetDetailsQuery()
		{
			var select = SelectQueryBuilder.Create(SystemTables.SessionsLog, _sessionLogAlias, Database)
				.AddField(_sessionLogAlias, Fields.SessionsLog.PK)
				.AddField(_sessionLogAlias, Fields.SessionsLog.Description);

			return select;
		}

		/// <summary>
		/// Splits the ids so that no IN list exceeds the server limit. For example, 2500 ids with a
		/// limit of 1000 run three queries of 1000, 1000 and 500 ids.
		/// </summary>
		private List<SessionsLog.SessionLogEventDetails> ReadDetailsFromQuery(QueryBuilder selectEventDetails, IReadOnlyCollection<long> events)
		{
			var result = new List<SessionsLog.SessionLogEventDetails>(events.Count);
			int maxInListItemsCount = Database.Features.MaxInListItemsCount;
			foreach (var eventsPortion in events.SplitBySegments(maxInListItemsCount))
			{
				// The Where clause is cleared on every pass; otherwise each batch would add its IN
				// term to the earlier ones.
				selectEventDetails.Where.Clear();
				selectEventDetails.Where.AddOneOfTerm(_sessionLogAlias, Fields.SessionsLog.PK, eventsPortion);

				using (var reader = selectEventDetails.ExecuteReader())
				{
					while (reader.Read())
					{
						var eventDetails = new SessionsLog.SessionLogEventDetails
						{
							EventId = reader.GetInt64(0),
							Description = reader.GetString(1)
						};
						result.Add(eventDetails);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Maps the operand names used in filter terms to SQL expressions and parameter types.
		/// These names match the DataTable column names, except HostId, which has no column.
		/// </summary>
		private Dictionary<string, OperandField> FillFilterOperandFields()
		{
			return new Dictionary<string, OperandField>
			{
				{ "PK", new OperandField(Field<Fields.SessionsLog>(_sessionLogAlias, Fields.SessionsLog.PK), _sessionLogAlias, ParameterTypeId.BigInt) },
				{ "EventType", new OperandField(Field<Fields.SessionsLog>(_sessionLogAlias, Fields.SessionsLog.EventType), _sessionLogAlias, ParameterTypeId.Int) },
				{ "EventTime", new OperandField(Field<Fields.SessionsLog>(_sessionLogAlias, Fields.SessionsLog.EventTime), _sessionLogAlias, ParameterTypeId.DateTime) },
				{ "UserId", new OperandField(Field<Fields.SessionsLog>(_sessionLogAlias, Fields.SessionsLog.UserId), _sessionLogAlias, ParameterTypeId.Int) },
				{ "HostId", new OperandField(Database.SystemFunctions.IsNull(Field<Fields.Hosts>(_hostAlias, Fields.Hosts.HostID),_unknownHostId), string.Empty, ParameterTypeId.Int) },
				{ "ConfigurationName", new OperandField(Field<Fields.ClientConfigurations>(_cnfgAlias, Fields.ClientConfigurations.Name), _cnfgAlias, ParameterTypeId.NVarChar) }
			};
		}

		/// <summary>
		/// The inner join limits the list to configurations that are referenced by some log row and
		/// still exist.
		/// </summary>
		private void GetFilterConfigurations(SessionsLog.SessionLogFilterParameters filterParameters)
		{
			var select = SelectQueryBuilder.Create(SystemTables.SessionsLog, _sessionLogAlias, Database)
				.AddField(_cnfgAlias, Fields.ClientConfigurations.Guid)
				.AddField(_cnfgAlias, Fields.ClientConfigurations.Name);
			select.AddJoin(SystemTables.ClientConfigurations, _cnfgAlias, JoinType.Inner)
				.On.AddTerm(_cnfgAlias, Fields.ClientConfigurations.PK, "=", _sessionLogAlias, Fields.SessionsLog.ConfigurationId);

			// Distinct works on (Guid, Name) pairs, so two empty-Guid configurations with
			// different names both map to the default name and appear twice.
			select.Distinct = true;

			var configurations = new List<string>();
			using (var reader = select.ExecuteReader())
			{
				while (reader.Read())
				{
					string configurationName = reader.GetGuid(0) != Guid.Empty ? reader.GetString(1) : _defaultConfigurationName;
					configurations.Add(configurationName);
				}
			}

			filterParameters.Configurations = configurations.ToArray();
		}
	}
}
