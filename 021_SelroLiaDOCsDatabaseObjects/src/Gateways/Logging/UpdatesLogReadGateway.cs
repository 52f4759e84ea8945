/*
 * Reads the updates history log as a nine-column dynamic table with paging, optional filtering and
 * newest-first ordering. It also reads the update actions applied for one history event.
 * BuildSelectQuery is the base reader's override: it registers a read action for each column in
 * enum order and maps filter names such as "EventTime" to columns and types for CommonFilterQuery.
 * GetActionsApplied builds a separate query, filtered by UpdatesHistoryPK and ordered by ApplyDate
 * descending, and maps each row to an UpdatesLogActionApplied by column name.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging
{
	using System;
	using System.Collections.Generic;
	using System.Data.Common;
	using System.Linq;
	using Data.Logging;
	using UpdatesLog = SelroLia.DOCs.Data.Logging.UpdatesLog;
	using Database;
	using Database.Select;
	using Readers;
	using Readers.Logging;

	public sealed class UpdatesLogReadGateway : DynamicDataTableReader
	{
        #region Constant

		private const string _updatesLogAlias = "updlog";
		private const string _updatesActAppliedAlias = "updActApplied";

		#endregion

		#region Parameter

		/// <summary>
		/// Filter handlers passed to CommonFilterQuery; the list is static, so every instance uses
		/// the same one.
		/// </summary>
		private static readonly List<IReaderFieldFilter> _filters = new()
		{
            CommonDataLogFilter.Instance,
            UpdatesLogFilter.Instance,
		};

		#endregion

		#region Properties

		/// <summary>
		/// Source of the paging and filter values for BuildSelectQuery; the settings constructor
		/// rejects null.
		/// </summary>
		private readonly LogLoadSettings _settings;

		#endregion

		#region Create and initialization

		public UpdatesLogReadGateway(LogLoadSettings settings, DatabaseGateway database, ClientSessionData session)
			: this(database, session)
		{
			_settings = settings ?? throw new ArgumentNullException(nameof(settings));
		}

		/// <summary>
		/// Creates the "Logs" table with 9 columns, the same count that BuildSelectQuery reads.
		/// </summary>
		public UpdatesLogReadGateway(DatabaseGateway database, ClientSessionData session)
			: base(new Data.DynamicDataTable("Logs", 9, null), database, session)
		{
		}

		#endregion

		#region Build query overrides

        protected override SelectQueryBuilder BuildSelectQuery()
        {
            // Must equal the column count given to DynamicDataTable, and casting i to
            // Fields.UpdatesHistory relies on enum values 0 to 8 being exactly those columns.
            int fCount = 9;
            InitReadActions(fCount);
            SelectQueryBuilder select = SelectQueryBuilder.Create(SystemTables.UpdatesHistory, _updatesLogAlias, Database);
            
            for (int i = 0; i < fCount; i++)
            {
                var field = (Fields.UpdatesHistory)i;
                // Each field is registered at the current select.FieldCount before it is added, so
                // for i = 3 the read action points at result column 3.
                ReadActions.AddField(field, select.FieldCount);
                select.AddField(_updatesLogAlias, field);
            }

            // Top and Offset come straight from the settings. For example, Count 50 with Offset
            // 100 reads rows 101 to 150 in descending EventTime order.
            select.Top = _settings.Count;
            select.Offset = _settings.Offset;

            // Without a filter, every history row is eligible and only paging limits the result.
            if (_settings.Filter != null)
			{
				var commonFilter = new CommonFilterQuery(_filters, FillFilterOperandFields());
				// The filter terms are appended to the query's existing Where clause.
				commonFilter.AddFilterQuery(select, _settings.Filter.Terms, select.Where);
			}

			select.AddOrder(_updatesLogAlias, Fields.UpdatesHistory.EventTime, Data.Search.SortOrder.Descending);

            return select;
        }

		#endregion

		#region Methods

		/// <summary>
		/// Keys are the names that filter terms use; each maps to a column under the updlog alias
		/// and its parameter type, so "Result" compares as Int and "Comment" as NVarChar.
		/// </summary>
		private Dictionary<string, OperandField> FillFilterOperandFields()
		{
            return new Dictionary<string, OperandField>
            {
                ["PK"] = new OperandField(Field(_updatesLogAlias, Fields.UpdatesHistory.PK), _updatesLogAlias, Data.ParameterTypeId.Int),
				["EventType"] = new OperandField(Field(_updatesLogAlias, Fields.UpdatesHistory.EventType), _updatesLogAlias, Data.ParameterTypeId.Int),
				["EventTime"] = new OperandField(Field(_updatesLogAlias, Fields.UpdatesHistory.EventTime), _updatesLogAlias, Data.ParameterTypeId.DateTime),
				["AppVersion"] = new OperandField(Field(_updatesLogAlias, Fields.UpdatesHistory.AppVersion), _updatesLogAlias, Data.ParameterTypeId.NVarChar),
				["ContractVersion"] = new OperandField(Field(_updatesLogAlias, Fields.UpdatesHistory.ContractVersion), _updatesLogAlias, Data.ParameterTypeId.NVarChar),
				["DBVersion"] = new OperandField(Field(_updatesLogAlias, Fields.UpdatesHistory.DBVersion), _updatesLogAlias, Data.ParameterTypeId.NVarChar),
				["PrevDBVersion"] = new OperandField(Field(_updatesLogAlias, Fields.UpdatesHistory.PrevDBVersion), _updatesLogAlias, Data.ParameterTypeId.NVarChar),
				["Result"] = new OperandField(Field(_updatesLogAlias, Fields.UpdatesHistory.Result), _updatesLogAlias, Data.ParameterTypeId.Int),
				["Comment"] = new OperandField(Field(_updatesLogAlias, Fields.UpdatesHistory.Comment), _updatesLogAlias, Data.ParameterTypeId.NVarChar),
            };
        }

		#endregion

		#region UpdatesApplied

		/// <summary>
		/// Returns an array that is empty when the event has no applied actions.
		/// </summary>
		public UpdatesLog.UpdatesLogActionApplied[] GetActionsApplied(long eventId)
		{
			SelectQueryBuilder selectActionsApplied = CreateActionsAppliedQuery(eventId);
			return ReadActionsAppliedFromQuery(selectActionsApplied);
		}

		private SelectQueryBuilder CreateActionsAppliedQuery(long eventId)
		{
			SelectQueryBuilder selectActionsApplied = SelectQueryBuilder.Create(SystemTables.UpdateActionsApplied, _updatesActAppliedAlias, Database);

			selectActionsApplied.AddField(_updatesActAppliedAlias, Fields.UpdateActionsApplied.PK);
			selectActionsApplied.AddField(_updatesActAppliedAlias, Fields.UpdateActionsApplied.UpdatesHistoryPK);
			selectActionsApplied.AddField(_updatesActAppliedAlias, Fields.UpdateActionsApplied.UpdateActionGuid);
			selectActionsApplied.AddField(_updatesActAppliedAlias, Fields.UpdateActionsApplied.ApplyDate);
			selectActionsApplied.AddField(_updatesActAppliedAlias, Fields.UpdateActionsApplied.UpdateName);
			selectActionsApplied.AddField(_updatesActAppliedAlias, Fields.UpdateActionsApplied.UpdateComment);

			selectActionsApplied.AddOrder(_updatesActAppliedAlias, Fields.UpdateActionsApplied.ApplyDate, Data.Search.SortOrder.Descending);

			AddFilterToActionsAppliedList(selectActionsApplied, eventId);

			return selectActionsApplied;
		}

		private UpdatesLog.UpdatesLogActionApplied[] ReadActionsAppliedFromQuery(SelectQueryBuilder selectActionsApplied)
		{
			// Without a Top value the list starts with a capacity of 1000; this only sizes the
			// buffer and does not limit the number of rows read.
			int capacity = selectActionsApplied.Top > 0 ? selectActionsApplied.Top : 1000;
			var actionsApplied = new List<UpdatesLog.UpdatesLogActionApplied>(capacity);

			using (DbDataReader dataReader = selectActionsApplied.ExecuteReader())
			{
				// Ordinals are looked up once by column name before the loop, so reading does not
				// depend on the order of the AddField calls.
				int pkIndex = dataReader.GetOrdinal("PK");
				int updatesHistoryPKIndex = dataReader.GetOrdinal("UpdatesHistoryPK");
				int updateActionGuidIndex = dataReader.GetOrdinal("UpdateActionGuid");
				int applyDateIndex = dataReader.GetOrdinal("ApplyDate");
				int updateNameIndex = dataReader.GetOrdinal("UpdateName");
				int updateCommentIndex = dataReader.GetOrdinal("UpdateComment");

				while (dataReader.Read())
				{
					var actionApplied = new UpdatesLog.UpdatesLogActionApplied
					{
						EventId = dataReader.GetInt32(pkIndex),
						UpdatesHistoryId = dataReader.GetInt32(updatesHistoryPKIndex),
						UpdateActionGuid = dataReader.GetGuid(updateActionGuidIndex),
						ApplyDate = dataReader.GetDateTimeWithTz(applyDateIndex, DatabaseServer),
						UpdateName = dataReader.GetNullableStringAsNull(updateNameIndex),
						UpdateComment = dataReader.GetNullableStringAsNull(updateCommentIndex)
					};
					actionsApplied.Add(actionApplied);
				}
			}

			return actionsApplied.ToArray();
		}

        #endregion

        #region Actions applied filter

		private static void AddFilterToActionsAppliedList(SelectQueryBuilder selectActionsApplied, long eventId)
		{
			// Restricts the rows to those whose UpdatesHistoryPK equals the given event id.
			selectActionsApplied.Where.AddTerm(_updatesActAppliedAlias, Fields.UpdateActionsApplied.UpdatesHistoryPK, "=", eventId);
		}

		#endregion
		
	}
}
