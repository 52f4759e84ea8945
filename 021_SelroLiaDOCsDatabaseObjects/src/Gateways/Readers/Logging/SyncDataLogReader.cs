/*
 * Builds the query that reads synchronisation log entries into a fourteen-column dynamic table. It
 * always left-joins the hosts table so that the host id column can be replaced by the host name.
 * BuildSelectQuery walks the log field enum by number. Each step registers a read action at the
 * column position that is about to be appended, then appends that column. Count and Offset page
 * the result, and optional filter terms go through a static filter list and an operand map per
 * call. Rows are sorted newest first.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging
{
    /// <summary>
    /// Ридер для чтения журнала синхронизации.
    /// </summary>
    public sealed class SyncDataLogReader : DynamicDataTableReader
    {
        /// <summary>
        /// Инициализирует новый экземпляр ридера для чтения журнала синхронизации.
        /// </summary>
        /// <param name="settings">Настройки чтения данных из журнала.</param>
        /// <param name="database">База данных, с которой работает ридер.</param>
        /// <param name="session">Данные о клиенте.
        /// <para>Может быть <see langword="null"/>, если работа выполняется в контексте сервера.</para></param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="settings"/> — <see langword="null"/>.
        /// </exception>
        public SyncDataLogReader(LogLoadSettings settings, DatabaseGateway database, ClientSessionData session)
            : base(new DynamicDataTable("Logs", 14), database, session)
        {
            // Because of the base initializer, the table is built before settings is checked.
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            _settings = settings;
        }

		/// <summary>
		/// Создает SQL-запрос в соответствии с переданными настройками чтения.
		/// </summary>
		/// <returns>SQL-запрос.</returns>
		protected override SelectQueryBuilder BuildSelectQuery()
		{
			const int expectedFieldCount = 14;
			// Fourteen read actions are prepared. One of them is for the host name that stands in
			// for the host id, so the count stays equal to the number of enum members walked.
			InitReadActions(expectedFieldCount);

			SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.SyncDataLog, _logAlias, Database);

			// The left outer join keeps log rows whose host id has no match in the hosts table;
			// for such rows the host name column is empty. The join is added unconditionally
			// because the host name is always selected and can be filtered on.
			query.AddJoin(SystemTables.Hosts, _hostAlias, JoinType.LeftOuter, false).On.AddTerm(_hostAlias, Fields.Hosts.HostID, "=", _logAlias, Fields.SyncDataLog.HostId);

			for (int i = 0; i < expectedFieldCount; i++)
			{
				Fields.SyncDataLog field = (Fields.SyncDataLog)i;
				// For the host id slot, the host name from the joined table is read instead, under
				// the HostName field's name and typed as string. It sits at the same position, so
				// later columns keep their ordinals.
				if (field == Fields.SyncDataLog.HostId)
				{
					// FieldReadAction is created by hand here because the column comes from
					// another table. The position is again taken from FieldCount before the field
					// is appended.
					FieldReadAction readAction = FieldReadAction.Create(Fields.Hosts.HostName.EnumToString(), typeof(string), query.FieldCount, ReadActions.Table);
					ReadActions.Actions.Add(readAction);
					query.AddField(_hostAlias, Fields.Hosts.HostName);
				}
				else
				{
					// For all other fields, as in the other log readers: the position is recorded
					// first, then the log column is appended.
					ReadActions.AddField(field, query.FieldCount);
					query.AddField(_logAlias, field);
				}
			}

			// Only a positive count limits the rows; 0 returns every matching row.
			if (_settings.Count > 0)
			{
				query.Top = _settings.Count;
			}

			// Offset is skipped when zero or negative.
			if (_settings.Offset > 0)
			{
				query.Offset = _settings.Offset;
			}

			if (_settings.Filter != null)
			{
				// Terms may refer to "HostName" here, since the "ha" alias the operand map points
				// to is always present through the join above.
				CommonFilterQuery filterQuery = new CommonFilterQuery(_filters, FillFilterOperandFields());
				filterQuery.AddFilterQuery(query, _settings.Filter.Terms, query.Where);
			}

			// Descending event time gives newest entries first and defines the order Top and
			// Offset page through.
			query.AddOrder(_logAlias, Fields.SyncDataLog.EventTime, SortOrder.Descending);

			return query;
		}

        /// <summary>
        /// The alias for the sync log table. It must equal the local alias in
        /// FillFilterOperandFields.
        /// </summary>
        private const string _logAlias = "lg";

        /// <summary>
        /// The alias for the joined hosts table. It is used by the join condition, the selected
        /// host name column and the HostName operand.
        /// </summary>
        private const string _hostAlias = "ha";

        private readonly LogLoadSettings _settings;

        /// <summary>
        /// Maps filter term names to columns: thirteen on the log alias, plus HostName on the hosts
        /// alias. There is no HostId entry, so host filtering goes through the name. Each value
        /// carries the SQL parameter type used for that column's term values.
        /// </summary>
        private Dictionary<string, OperandField> FillFilterOperandFields()
        {
            const string logAlias = "lg";
            const string hostAlias = "ha";

            return new Dictionary<string, OperandField>
            {
                { "PK", new OperandField(Field<Fields.SyncDataLog>(logAlias, Fields.SyncDataLog.PK), logAlias, ParameterTypeId.BigInt) },
                { "EventTime", new OperandField(Field<Fields.SyncDataLog>(logAlias, Fields.SyncDataLog.EventTime), logAlias, ParameterTypeId.DateTime) },
                { "Transaction", new OperandField(Field<Fields.SyncDataLog>(logAlias, Fields.SyncDataLog.Transaction), logAlias, ParameterTypeId.Int) },
                { "Description", new OperandField(Field<Fields.SyncDataLog>(logAlias, Fields.SyncDataLog.Description), logAlias, ParameterTypeId.NVarChar) },
                { "ExchangeMode", new OperandField(Field<Fields.SyncDataLog>(logAlias, Fields.SyncDataLog.ExchangeMode), logAlias, ParameterTypeId.Int) },
                { "ProcessingMode", new OperandField(Field<Fields.SyncDataLog>(logAlias, Fields.SyncDataLog.ProcessingMode), logAlias, ParameterTypeId.Int) },
                { "MasterDataBinding", new OperandField(Field<Fields.SyncDataLog>(logAlias, Fields.SyncDataLog.MasterDataBinding), logAlias, ParameterTypeId.Int) },
                { "Path", new OperandField(Field<Fields.SyncDataLog>(logAlias, Fields.SyncDataLog.Path), logAlias, ParameterTypeId.NVarChar) },
                { "ExternalPath", new OperandField(Field<Fields.SyncDataLog>(logAlias, Fields.SyncDataLog.ExternalPath), logAlias, ParameterTypeId.NVarChar) },
                { "Comment", new OperandField(Field<Fields.SyncDataLog>(logAlias, Fields.SyncDataLog.Comment), logAlias, ParameterTypeId.NVarChar) },
                { "ObjectStatus", new OperandField(Field<Fields.SyncDataLog>(logAlias, Fields.SyncDataLog.ObjectStatus), logAlias, ParameterTypeId.Int) },
                { "Status", new OperandField(Field<Fields.SyncDataLog>(logAlias, Fields.SyncDataLog.Status), logAlias, ParameterTypeId.Int) },
                { "UserId", new OperandField(Field<Fields.SyncDataLog>(logAlias, Fields.SyncDataLog.UserId), logAlias, ParameterTypeId.Int) },
                { "HostName", new OperandField(Field<Fields.Hosts>(hostAlias, Fields.Hosts.HostName), hostAlias, ParameterTypeId.NVarChar) },
            };
        }

        /// <summary>
        /// Static list shared by every instance: the common log filter and the sync log specific
        /// filter.
        /// </summary>
        private static readonly List<IReaderFieldFilter> _filters = new List<IReaderFieldFilter>(2)
        {
            CommonDataLogFilter.Instance,
            SyncDataLogFilter.Instance
        };
    }
}
