/*
 * Loads the clean-log history into an eight-column dynamic table for display. The constructor
 * creates the columns. BuildSelectQuery builds one select over the history table with its user,
 * host and parameter-group lookups. ReadRow copies each result row into the columns by position.
 * When the load settings carry a filter, PrepareFilter first rewrites its terms so they name only
 * clean-log fields, and FillFilterOperandFields maps those names to SQL expressions for
 * CommonFilterQuery.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging
{
	#region Namespace Imports
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Data.Search;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.Select;
	using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
	using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Data.Logging;
	using System;
	using System.Collections.Generic;
	using System.Data.Common;
	using CleanLogHistoryFields = SelroLia.DOCs.Data.Logging.CleanLogHistory.CleanLogHistoryNames.Fields;
	#endregion

	/// <summary>
	/// Класс обеспечивает чтение журнала очистки 
	/// </summary>
	public sealed class CleanLogHistoryGateway : DynamicDataTableReader
	{
		#region Constructors
		/// <summary> Создает новый экземпляр класс CleanLogHistoryGateway </summary>
		public CleanLogHistoryGateway(LogLoadSettings settings, DatabaseGateway database, ClientSessionData session) :
			base(new DynamicDataTable("CleanLogsHistory", 8, (List<DynamicDataColumn>)null), database, session)
		{
			// Settings are required because BuildSelectQuery reads their filter each time a query
			// is built.
			_settings = settings ?? throw new ArgumentNullException("settings");
			// ReadRow writes through these column objects rather than by index, so this column
			// order need not match the select order.
			_eventIdColumn = DataTable.AddInt64Column("PK");
			_dateFromColumn = DataTable.AddDateTimeColumn("DateFrom");
			_dateToColumn = DataTable.AddDateTimeColumn("DateTo");
			_userIdColumn = DataTable.AddInt32Column("UserId");
			_userColumn = DataTable.AddStringColumn("User");
			_hostColumn = DataTable.AddStringColumn("Host");
			_eventTimeColumn = DataTable.AddDateTimeColumn("EventTime");
			_referenceNameColumn = DataTable.AddStringColumn("ReferenceName");
		}
		#endregion

		#region Protected Methods
		/// <summary>
		/// Готовит запрос
		/// </summary>
		protected override SelectQueryBuilder BuildSelectQuery()
		{
			var query = SelectQueryBuilder.Create(SystemTables.CleanLogHistory, _cleanLogHistoryAlias, Database);

			// Left outer joins keep history rows whose user, host or parameter group has no match.
			// Those values come back as NULL, and ReadRow turns them into 0 or empty strings. Only
			// the users join gets the no-lock hint.
			query.AddJoin(_usersTableName, _upAlias, JoinType.LeftOuter, false).JoinWithNoLock()
				.On.AddTerm(_upAlias, SystemFields.s_ObjectID, "=", _cleanLogHistoryAlias, Fields.CleanLogHistory.UserId);

			query.AddJoin(SystemTables.Hosts, _hostAlias, JoinType.LeftOuter, false).On.AddTerm(_hostAlias, Fields.Hosts.HostID, "=", _cleanLogHistoryAlias, Fields.CleanLogHistory.HostId);

			query.AddJoin(SystemTables.ParameterGroups, _pgAlias, JoinType.LeftOuter, false).On.AddTerm(_pgAlias, Fields.ParameterGroups.PK, "=", _cleanLogHistoryAlias, Fields.CleanLogHistory.ReferenceId);

			// This field order fixes the reader ordinals 0 to 7 that ReadRow relies on. Reordering
			// or inserting a field here requires the same change there.
			query.AddField(_cleanLogHistoryAlias, Fields.CleanLogHistory.PK)
				 .AddField(_cleanLogHistoryAlias, Fields.CleanLogHistory.EventTime)
				 .AddField(_cleanLogHistoryAlias, Fields.CleanLogHistory.DateFrom)
				 .AddField(_cleanLogHistoryAlias, Fields.CleanLogHistory.DateTo)
				 .AddField(_upAlias, Fields.Users.s_ObjectID)
				 .AddField(_upAlias, Fields.Users.FullName)
				 .AddField(_hostAlias, Fields.Hosts.HostName)
				 .AddField(_pgAlias, Fields.ParameterGroups.Caption);

			if (_settings.Filter != null)
			{
				// The terms are rewritten in place, so the settings' own filter stays altered
				// after the query is built.
				PrepareFilter(_settings.Filter.Terms);
				var filterQuery = new CommonFilterQuery(_filters, FillFilterOperandFields());
				filterQuery.AddFilterQuery(query, _settings.Filter.Terms, query.Where);
			}

			// Newest events come first.
			query.AddOrder(_cleanLogHistoryAlias, Fields.CleanLogHistory.EventTime, SortOrder.Descending);

			return query;
		}

		/// <summary>
		/// Заменяет некоторые поля фильтра на поле фильтра из журнала очистки
		/// </summary>
		/// <param name="termGroup">Фильтр для обработки</param>
		private void PrepareFilter(TermGroup termGroup)
		{
			// Iterating over a copy lets matching terms be removed from the live list inside the
			// loop.
			foreach (var termGrItem in termGroup.Items.ToArray())
			{
				// Nested groups are processed recursively. Subqueries and terms whose first
				// operand is not a LogSearchField are left as they are.
				if (termGrItem.IsGroup)
					PrepareFilter((TermGroup)termGrItem);
				else if (!termGrItem.IsSubquery)
				{
					if (((SearchTerm)termGrItem).First is not LogSearchField logSearchField)
						continue;

					// Date fields of the files and process logs are renamed to EventTime, so a
					// date filter shared across logs applies to the clean time here.
					if (logSearchField.Name == Fields.FilesHistory.Timestamp.EnumToString() ||
						logSearchField.Name == Fields.ProcessLog.StartDate.EnumToString() ||
						logSearchField.Name == Fields.ProcessLog.EndDate.EnumToString())
						logSearchField.Name = Fields.CleanLogHistory.EventTime.EnumToString();

					// Any term still naming a field outside the clean-log field set is dropped.
					// For example, ProcessLog.StartDate survives as EventTime, while other foreign
					// fields disappear, which may leave a group empty.
					if (logSearchField.Name.NotOneOf(Enum.GetNames(typeof(CleanLogHistoryFields))))
						termGroup.Items.Remove(termGrItem);
				}
			}
		}

		/// <summary>
		/// Заполняет контейнер данных чтением данных
		/// </summary>
		/// <param name="reader">Читатель</param>
		/// <param name="objects">Контейнер данных для чтение</param>
		/// <returns> Всегда возвращает <c>true</c> </returns>
		protected override bool ReadRow(DbDataReader reader, DynamicDataTable objects)
		{
			// Ordinals follow the AddField order in BuildSelectQuery.
			int row = DataTable.AddRow();
			_eventIdColumn.SetValue(row, reader.GetInt64(0));
			_eventTimeColumn.SetValue(row, reader.GetDateTimeWithTz(1, DatabaseServer));
			_dateFromColumn.SetValue(row, reader.GetDateTimeWithTz(2, DatabaseServer));
			_dateToColumn.SetValue(row, reader.GetDateTimeWithTz(3, DatabaseServer));
			// A missing user yields id 0, and missing user, host or group names yield empty
			// strings, so no cell is ever null.
			_userIdColumn.SetValue(row, reader.GetInt32NullableAsZero(4));
			_userColumn.SetValue(row, reader.GetNullableStringAsEmpty(5));
			_hostColumn.SetValue(row, reader.GetNullableStringAsEmpty(6));
			_referenceNameColumn.SetValue(row, reader.GetNullableStringAsEmpty(7));

			return true;
		}

		/// <summary>
		/// Заполняет поля операнды журнала фильтра
		/// </summary>
		/// <returns>Поля операнды</returns>
		private Dictionary<string, OperandField> FillFilterOperandFields()
		{
			// Keys are field names as left by PrepareFilter. Each value carries the SQL
			// expression, the table alias and the parameter type used to bind the filter value.
			return new()
			{
				[nameof(Fields.CleanLogHistory.PK)] = new(Field(_cleanLogHistoryAlias, Fields.CleanLogHistory.PK), _cleanLogHistoryAlias, ParameterTypeId.BigInt),
				[nameof(Fields.CleanLogHistory.LogType)] = new(Field(_cleanLogHistoryAlias, Fields.CleanLogHistory.LogType), _cleanLogHistoryAlias, ParameterTypeId.Int),
				[nameof(Fields.CleanLogHistory.EventTime)] = new(Field(_cleanLogHistoryAlias, Fields.CleanLogHistory.EventTime), _cleanLogHistoryAlias, ParameterTypeId.DateTime),
				[nameof(Fields.CleanLogHistory.UserId)] = new(Field(_cleanLogHistoryAlias, Fields.CleanLogHistory.UserId), _cleanLogHistoryAlias, ParameterTypeId.Int),
				[nameof(Fields.CleanLogHistory.HostId)] = new(Database.SystemFunctions.IsNull(Field(_hostAlias, Fields.Hosts.HostID), _unknownHostId), string.Empty, ParameterTypeId.Int),
				[nameof(Fields.CleanLogHistory.ReferenceId)] = new(Field(_cleanLogHistoryAlias, Fields.CleanLogHistory.ReferenceId), _cleanLogHistoryAlias, ParameterTypeId.Int),
			};
		}
		#endregion

		#region Private Constants

		private const string _cleanLogHistoryAlias = "slog";
		private const string _upAlias = "up";
		private const string _hostAlias = "ha";
		private const string _pgAlias = "pg";
		private const string _usersTableName = "Users";
		/// <summary>
		/// Substituted for the host id when the hosts join finds no row, so a HostId filter of -1
		/// matches history rows with an unknown host.
		/// </summary>
		private const string _unknownHostId = "-1";

		#endregion

		#region Private Static Fields
		/// <summary>
		/// Static, so one filter list is shared by every gateway instance and passed to each
		/// CommonFilterQuery.
		/// </summary>
		private static readonly List<IReaderFieldFilter> _filters = new()
		{
			CommonDataLogFilter.Instance,
			CleanLogHistoryFilter.Instance,
		};
		#endregion

		#region Private Fields
		private readonly Int64DynamicDataColumn _eventIdColumn;
		private readonly DateTimeDynamicDataColumn _dateFromColumn;
		private readonly DateTimeDynamicDataColumn _dateToColumn;
		private readonly Int32DynamicDataColumn _userIdColumn;
		private readonly DateTimeDynamicDataColumn _eventTimeColumn;
		private readonly StringDynamicDataColumn _userColumn;
		private readonly StringDynamicDataColumn _hostColumn;
		private readonly StringDynamicDataColumn _referenceNameColumn;
		/// <summary>
		/// Kept from the constructor, never null, and read only when building the query.
		/// </summary>
		private readonly LogLoadSettings _settings;
		#endregion
	}
}
