/*
 * Loads access-log entries into a nine-column dynamic table, joining each entry with its user's
 * full name and its host name, and collects the distinct reference captions and GUIDs found in the
 * log as filter choices. BuildSelectQuery supplies the query and ReadRow copies each result row
 * into the table by column position, so the order of AddField calls must stay in step with the
 * ordinals ReadRow reads. When the load settings carry a filter, its terms become WHERE conditions
 * through operand fields keyed by column name. Entries come back newest first.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Logging.AccessesLog;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging
{
	using AccessesLog = Fields.AccessesLog;
	using Users = Fields.Users;
	using Hosts = Fields.Hosts;

	public sealed class AccessesLogReadGateway : DynamicDataTableReader
	{
		private const string _accessesLogAlias = "alog";
		private const string _upAlias = "up";
		private const string _hostAlias = "ha";
		private const string _usersTableName = "Users";
		/// <summary>
		/// Fallback for the HostId filter operand when an entry has no matching host row, so such
		/// entries can still be matched by filtering on -1.
		/// </summary>
		private const string _unknownHostId = "-1";

		private readonly LogLoadSettings _settings;

		/// <summary>
		/// Shared by every instance and handed to CommonFilterQuery each time a filtered query is
		/// built.
		/// </summary>
		private static readonly List<IReaderFieldFilter> _filters = new List<IReaderFieldFilter>
		{
			CommonDataLogFilter.Instance,
			AccessesLogFilter.Instance
		};

		// columns
		private readonly Int64DynamicDataColumn _eventIdColumn;
		private readonly Int32DynamicDataColumn _eventTypeColumn;
		private readonly DateTimeDynamicDataColumn _eventTimeColumn;
		private readonly StringDynamicDataColumn _userColumn;
		private readonly Int32DynamicDataColumn _userIdColumn;
		private readonly StringDynamicDataColumn _hostColumn;
		private readonly StringDynamicDataColumn _referenceCaptionColumn;
		private readonly GuidDynamicDataColumn _referenceGuidColumn;
		private readonly Int32DynamicDataColumn _objectIdColumn;


		/// <summary>
		/// A null settings argument throws before any column is added. The chained constructor
		/// creates the empty table first, then the nine columns are added here.
		/// </summary>
		public AccessesLogReadGateway(LogLoadSettings settings, DatabaseGateway database, ClientSessionData session)
			: this(database, session)
		{
			_settings = settings ?? throw new ArgumentNullException(nameof(settings));
			_eventIdColumn = DataTable.AddInt64Column("PK");
			_eventTypeColumn = DataTable.AddInt32Column("EventType");
			_eventTimeColumn = DataTable.AddDateTimeColumn("EventTime");
			_userColumn = DataTable.AddStringColumn("User");
			_userIdColumn = DataTable.AddInt32Column("UserId");
			_hostColumn = DataTable.AddStringColumn("Host");
			_referenceCaptionColumn = DataTable.AddStringColumn("ReferenceName");
			_referenceGuidColumn = DataTable.AddGuidColumn("ReferenceGuid");
			_objectIdColumn = DataTable.AddInt32Column("ObjectId");
		}

		/// <summary>
		/// Only creates the table and hands the database and session to the base. It leaves
		/// _settings unset and adds no columns.
		/// </summary>
		public AccessesLogReadGateway(DatabaseGateway database, ClientSessionData session)
			: base(new DynamicDataTable("Logs", 9, null), database, session)
		{
		}

		protected override SelectQueryBuilder BuildSelectQuery()
		{
			var query = SelectQueryBuilder.Create(SystemTables.AccessesLog, _accessesLogAlias, Database);
			// Both joins are left joins, so log entries whose user or host row is missing are kept
			// in the result.
			query.AddJoin(_usersTableName, _upAlias, JoinType.LeftOuter).JoinWithNoLock().On.AddTerm(_upAlias, SystemFields.s_ObjectID, "=", _accessesLogAlias, AccessesLog.UserId);
			// Unlike the users join, the hosts join is not marked with no-lock.
			query.AddJoin(SystemTables.Hosts, _hostAlias, JoinType.LeftOuter).On.AddTerm(_hostAlias, Hosts.HostID, "=", _accessesLogAlias, AccessesLog.HostId);

			// The selected fields take ordinals 0 to 8 in this order. UserId is taken from the
			// joined Users row (ordinal 5), not from the log row, so it reads as zero whenever
			// that user row is missing.
			query.AddField(_accessesLogAlias, AccessesLog.PK).
				  AddField(_accessesLogAlias, AccessesLog.EventType).
				  AddField(_accessesLogAlias, AccessesLog.EventTime).
				  AddField(_upAlias, Users.FullName).
				  AddField(_hostAlias, Hosts.HostName).
				  AddField(_upAlias, Users.s_ObjectID).
				  AddField(_accessesLogAlias, AccessesLog.ReferenceCaption).
				  AddField(_accessesLogAlias, AccessesLog.ReferenceGuid).
				  AddField(_accessesLogAlias, AccessesLog.ObjectId);

			if (_settings.Filter != null)
			{
				// The operand map tells the filter builder which SQL expression and parameter type
				// each filter term's column name stands for.
				var filterQuery = new CommonFilterQuery(_filters, FillFilterOperandFields());
				filterQuery.AddFilterQuery(query, _settings.Filter.Terms, query.Where);
			}

			// Sorting by EventTime descending puts the most recent access first.
			query.AddOrder(_accessesLogAlias, AccessesLog.EventTime, SortOrder.Descending);

			return query;
		}

		protected override Boolean ReadRow(DbDataReader reader, DynamicDataTable objects)
		{
			// AddRow returns the new row's index, which every SetValue call below writes into.
			Int32 index = DataTable.AddRow();
			_eventIdColumn.SetValue(ref index, reader.GetInt64(0));
			_eventTypeColumn.SetValue(ref index, reader.GetInt32(1));
			// The event time is read with the database server passed in, so the time-zone handling
			// follows that server.
			_eventTimeColumn.SetValue(ref index, reader.GetDateTimeWithTz(2, DatabaseServer));
			// Nulls produced by the left joins or empty log fields become empty strings, zero or
			// an empty GUID, so every cell gets a value.
			_userColumn.SetValue(ref index, reader.GetNullableStringAsEmpty(3));
			_hostColumn.SetValue(ref index, reader.GetNullableStringAsEmpty(4));
			_userIdColumn.SetValue(ref index, reader.GetInt32NullableAsZero(5));
			_referenceCaptionColumn.SetValue(ref index, reader.GetNullableStringAsEmpty(6));
			_referenceGuidColumn.SetValue(ref index, reader.GetGuidNullableAsEmpty(7));
			_objectIdColumn.SetValue(ref index, reader.GetInt32NullableAsZero(8));
			return true;
		}

		/// <summary>
		/// Runs two separate DISTINCT queries over the whole log table. The load filter does not
		/// restrict them.
		/// </summary>
		public AccessesLogFilterParameters GetLoggedEventFilterParameters()
		{
			var filterParameters = new AccessesLogFilterParameters();
			GetFilterReferenceCaptions(filterParameters);
			GetFilterReferenceGuids(filterParameters);
			return filterParameters;
		}

		#region FilterParameters

		private void GetFilterReferenceCaptions(AccessesLogFilterParameters filterParameters)
		{
			var query = SelectQueryBuilder.Create(SystemTables.AccessesLog, _accessesLogAlias, Database).AddField(_accessesLogAlias, AccessesLog.ReferenceCaption);
			query.Distinct = true;
			List<String> referenceCaptions = query.ExecuteList<String>();

			// The list is copied to an array; an empty log yields an empty array.
			filterParameters.ReferenceCaptions = referenceCaptions.ToArray();
		}

		private void GetFilterReferenceGuids(AccessesLogFilterParameters filterParameters)
		{
			var query = SelectQueryBuilder.Create(SystemTables.AccessesLog, _accessesLogAlias, Database).AddField(_accessesLogAlias, AccessesLog.ReferenceGuid);
			query.Distinct = true;
			List<Guid> referenceGuids = query.ExecuteList<Guid>();

			filterParameters.ReferenceGuids = referenceGuids.ToArray();
		}

		#endregion

		#region OperandFields

		/// <summary>
		/// A new dictionary is built on every call. Most operands map straight to log columns, but
		/// UserId filters on the log's own user id rather than the joined user.
		/// </summary>
		private Dictionary<String, OperandField> FillFilterOperandFields()
		{
			return new Dictionary<string, OperandField>
			{
				{ "PK", new OperandField(Field<AccessesLog>(_accessesLogAlias, AccessesLog.PK), _accessesLogAlias, ParameterTypeId.BigInt) },
				{ "EventType", new OperandField(Field<AccessesLog>(_accessesLogAlias, AccessesLog.EventType), _accessesLogAlias, ParameterTypeId.Int) },
				{ "EventTime", new OperandField(Field<AccessesLog>(_accessesLogAlias, AccessesLog.EventTime), _accessesLogAlias, ParameterTypeId.DateTime) },
				{ "UserId", new OperandField(Field<AccessesLog>(_accessesLogAlias, AccessesLog.UserId), _accessesLogAlias, ParameterTypeId.Int) },
				{ "HostId", new OperandField(Database.SystemFunctions.IsNull(Field<Hosts>(_hostAlias, Hosts.HostID), _unknownHostId), String.Empty, ParameterTypeId.Int) },
				{ "ReferenceName", new OperandField(Field<AccessesLog>(_accessesLogAlias, AccessesLog.ReferenceCaption), _accessesLogAlias, ParameterTypeId.NVarChar) },
				{ "ReferenceGuid", new OperandField(Field<AccessesLog>(_accessesLogAlias, AccessesLog.ReferenceGuid), _accessesLogAlias, ParameterTypeId.Guid) },
			};
		}

		#endregion
	}
}
