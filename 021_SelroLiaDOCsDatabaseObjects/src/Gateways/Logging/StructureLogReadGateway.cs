/*
 * Loads the structure (parameter group) event log into an eight-column dynamic table, and also
 * reads per-event descriptions and the distinct reference captions and GUIDs offered for
 * filtering. The settings constructor chains to the two-argument one that creates the table, and
 * then adds the columns. BuildSelectQuery joins the log to users and hosts, adds optional filter
 * terms through CommonFilterQuery and FillFilterOperandFields, and orders newest first; ReadRow
 * copies each row by ordinal. GetEventDetails reuses one details query across batches of event ids
 * and replaces its Where clause for each batch. The filter value lists come from two unfiltered
 * DISTINCT queries.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Logging.StructureLog;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging
{
	public sealed class StructureLogReadGateway : DynamicDataTableReader
	{
		private const string _structLogAlias = "structLog";
		private const string _upAlias = "up";
		private const string _hostAlias = "h";
		private const string _usersTableName = "Users";
		/// <summary>
		/// Output alias given to the users' full name column in the main query.
		/// </summary>
		private const string _userName = "UserName";
		
		private readonly LogLoadSettings _settings;
		private readonly Int64DynamicDataColumn _eventIdColumn;
		private readonly Int32DynamicDataColumn _eventTypeColumn;
		private readonly DateTimeDynamicDataColumn _eventTimeColumn;
		private readonly StringDynamicDataColumn _userColumn;
		private readonly Int32DynamicDataColumn _userIdColumn;
		private readonly StringDynamicDataColumn _hostColumn;

		private readonly StringDynamicDataColumn _referenceCaptionColumn;
		private readonly GuidDynamicDataColumn _referenceGuidColumn;

		/// <summary>
		/// Static and shared by all instances; it is passed with the per-call operand map to
		/// CommonFilterQuery.
		/// </summary>
		private static readonly List<IReaderFieldFilter> _filters = new List<IReaderFieldFilter>
		{
			CommonDataLogFilter.Instance,
			StructureLogFilter.Instance
		};

		public StructureLogReadGateway(LogLoadSettings settings, DatabaseGateway database, ClientSessionData session)
			: this(database, session)
		{
			_settings = settings ?? throw new ArgumentNullException(nameof(settings));
			// Column names match the operand keys in FillFilterOperandFields, except HostId, which
			// can be filtered on but has no column.
			_eventIdColumn = DataTable.AddInt64Column("PK");
			_eventTypeColumn = DataTable.AddInt32Column("EventType");
			_eventTimeColumn = DataTable.AddDateTimeColumn("EventTime");
			_userColumn = DataTable.AddStringColumn("User");
			_userIdColumn = DataTable.AddInt32Column("UserId");
			_hostColumn = DataTable.AddStringColumn("Host");
			_referenceCaptionColumn = DataTable.AddStringColumn("ReferenceName");
			_referenceGuidColumn = DataTable.AddGuidColumn("ReferenceGuid");
		}

		public StructureLogReadGateway(DatabaseGateway database, ClientSessionData session)
			: base(new DynamicDataTable("Logs", 8), database, session)
		{
		}

		protected override SelectQueryBuilder BuildSelectQuery()
		{
			var selectEvents = SelectQueryBuilder.Create(SystemTables.ParameterGroupsLog, _structLogAlias, Database);
			selectEvents.AddJoin(_usersTableName, _upAlias)
				.On.AddTerm(_upAlias, SystemFields.ObjectID, "=", _structLogAlias, Fields.ParameterGroupsLog.UserId);

			selectEvents.AddJoin(SystemTables.Hosts, _hostAlias)
				.On.AddTerm(_hostAlias, Fields.Hosts.HostID, "=", _structLogAlias, Fields.ParameterGroupsLog.HostId);
			
			// The ordinals ReadRow relies on are: 0 PK, 1 EventType, 2 EventTime, 3 UserName, 4
			// host name, 5 ReferenceCaption, 6 ReferenceGuid, 7 user object id. Keep this list and
			// ReadRow in step.
			selectEvents
				.AddField(_structLogAlias, Fields.ParameterGroupsLog.PK)
				.AddField(_structLogAlias, Fields.ParameterGroupsLog.EventType)
				.AddField(_structLogAlias, Fields.ParameterGroupsLog.EventTime)
				.AddField(_upAlias, Fields.Users.FullName, _userName)
				.AddField(_hostAlias, Fields.Hosts.HostName)
				.AddField(_structLogAlias, Fields.ParameterGroupsLog.ReferenceCaption)
				.AddField(_structLogAlias, Fields.ParameterGroupsLog.ReferenceGuid)
				.AddField(_upAlias, Fields.Users.s_ObjectID);
			

			// Filter terms go into this builder's own Where clause; with no filter, all log rows
			// are returned.
			if (_settings.Filter != null)
			{
				var filter = new CommonFilterQuery(_filters, FillFilterOperandFields());
				filter.AddFilterQuery(selectEvents, _settings.Filter.Terms, selectEvents.Where);
			}

			selectEvents.AddOrder(_structLogAlias, Fields.ParameterGroupsLog.EventTime, SortOrder.Descending);
			return selectEvents;
		}

		protected override bool ReadRow(DbDataReader reader, DynamicDataTable objects)
		{
			// Values are read by position, not by name, so the UserId column is filled from
			// ordinal 7 even though it is the fifth table column. A NULL user, host or caption
			// becomes an empty string and a NULL user id becomes 0; ReferenceGuid gets no such
			// substitution.
			int row = DataTable.AddRow();

			_eventIdColumn.SetValue(row, reader.GetInt64(0));
			_eventTypeColumn.SetValue(row, reader.GetInt32(1));
			_eventTimeColumn.SetValue(row, reader.GetDateTimeWithTz(2, DatabaseServer));
			_userColumn.SetValue(row, reader.GetNullableStringAsEmpty(3));
			_hostColumn.SetValue(row, reader.GetNullableStringAsEmpty(4));
			_referenceCaptionColumn.SetValue(row, reader.GetNullableStringAsEmpty(5));
			_referenceGuidColumn.SetValue(row, reader.GetGuid(6));
			_userIdColumn.SetValue(row, reader.GetInt32NullableAsZero(7));
			return true;
		}

		/// <summary>
		/// Ids with no matching log row produce no entry, so the returned array can be shorter than
		/// the input. Entries follow the order in which each batch's reader returns rows, not the
		/// input order.
		/// </summary>
		public StructureLogEventDetails[] GetEventDetails(IReadOnlyCollection<long> events)
		{
			SelectQueryBuilder selectEventDetails = CreateGetDetailsQuery();
			return ReadDetailsFromQuery(selectEventDetails, events).ToArray();
		}

		private List<StructureLogEventDetails> ReadDetailsFromQuery(
			SelectQueryBuilder selectEventDetails, IReadOnlyCollection<long> events)
		{
			var result = new List<StructureLogEventDetails>(events.Count);
			// The batch size is the database's limit on items in one IN list, which is why ids are
			// sent in segments instead of one query.
			int batchSize = Database.Features.MaxInListItemsCount;
			foreach (IReadOnlyList<long> batch in events.SplitBySegments(batchSize))
			{
				// Clearing first is required because the same builder is reused; without it each
				// batch's id term would be added to the terms of the previous batches.
				selectEventDetails.Where.Clear();
				// The term uses the structLog alias, which is the alias the details query was
				// created with.
				selectEventDetails.Where.AddOneOfTerm(_structLogAlias, Fields.SessionsLog.PK, batch);

				using (DbDataReader dbDataReader = selectEventDetails.ExecuteReader())
				{
					while (dbDataReader.Read())
					{
						// The ordinals follow CreateGetDetailsQuery: 0 PK, 1 Description.
						// Description is read with GetString and gets no NULL handling.
						var item = new StructureLogEventDetails
						{
							EventId = dbDataReader.GetInt64(0),
							Description = dbDataReader.GetString(1)
						};

						result.Add(item);
					}
				}
			}

			return result;
		}

		private SelectQueryBuilder CreateGetDetailsQuery()
		{
			// Built without a Where clause; ReadDetailsFromQuery supplies one for each batch.
			var selectEventDetails = SelectQueryBuilder.Create(SystemTables.ParameterGroupsLog, _structLogAlias, Database)
				.AddField(_structLogAlias, Fields.ParameterGroupsLog.PK)
				.AddField(_structLogAlias, Fields.ParameterGroupsLog.Description);
			return selectEventDetails;
		}
		
		public StructureLogFilterParameters GetLoggedEventFilterParameters()
		{
			// Captions and GUIDs come from separate DISTINCT queries, so their arrays are not
			// paired by index and may differ in length.
			var filterParameters = new StructureLogFilterParameters();
			GetFilterReferenceCaptions(filterParameters);
			GetFilterReferenceGuids(filterParameters);
			return filterParameters;
		}

		private void GetFilterReferenceCaptions(StructureLogFilterParameters filterParameters)
		{
			// Unlike the stages log, no term excludes rows here, so every distinct caption in the
			// table is collected.
			var selectCaptionsQuery = SelectQueryBuilder.Create(SystemTables.ParameterGroupsLog, _structLogAlias, Database)
				.AddField(_structLogAlias, Fields.ParameterGroupsLog.ReferenceCaption);
			selectCaptionsQuery.Distinct = true;

			List<string> captions = selectCaptionsQuery.ExecuteList<string>(0);
			filterParameters.ReferenceCaptions = captions.ToArray();
		}

		private void GetFilterReferenceGuids(StructureLogFilterParameters filterParameters)
		{
			var selectGuidsQuery = SelectQueryBuilder.Create(SystemTables.ParameterGroupsLog, _structLogAlias, Database)
				.AddField(_structLogAlias, Fields.ParameterGroupsLog.ReferenceGuid);
			selectGuidsQuery.Distinct = true;
			
			// The column is read as Guid, so the array holds one entry per distinct GUID value in
			// the log.
			List<Guid> guids = selectGuidsQuery.ExecuteList<Guid>(0);
			filterParameters.ReferenceGuids = guids.ToArray();
		}
		
		private Dictionary<string, OperandField> FillFilterOperandFields()
		{
			// Keys name the operands a filter term can use, and each is tied to a log-table column
			// and its parameter type. HostId here is the log's own HostId column, so unlike the
			// stages log it has no fallback value for a missing host.
			return new Dictionary<string, OperandField>
			{
				{
					"PK",
					new OperandField(Field(_structLogAlias, Fields.ParameterGroupsLog.PK), _structLogAlias,
						ParameterTypeId.BigInt)
				},
				{
					"EventType",
					new OperandField(Field(_structLogAlias, Fields.ParameterGroupsLog.EventType), _structLogAlias,
						ParameterTypeId.Int)
				},
				{
					"EventTime",
					new OperandField(Field(_structLogAlias, Fields.ParameterGroupsLog.EventTime), _structLogAlias,
						ParameterTypeId.DateTime)
				},
				{
					"UserId",
					new OperandField(Field(_structLogAlias, Fields.ParameterGroupsLog.UserId), _structLogAlias,
						ParameterTypeId.Int)
				},
				{
					"HostId",
					new OperandField(Field(_structLogAlias, Fields.ParameterGroupsLog.HostId), _structLogAlias,
						ParameterTypeId.Int)
				},
				{
					"ReferenceName",
					new OperandField(Field(_structLogAlias, Fields.ParameterGroupsLog.ReferenceCaption), _structLogAlias,
						ParameterTypeId.NVarChar)
				},
				{
					"ReferenceGuid",
					new OperandField(Field(_structLogAlias, Fields.ParameterGroupsLog.ReferenceGuid), _structLogAlias,
						ParameterTypeId.Guid)
				}
			};
		}
	}
}
