/*
 * Builds the query that reads process log entries into a sixteen-column dynamic table.
 * BuildSelectQuery walks the process log field enum by number. It registers a read action at the
 * position each column will take, then appends that column, which keeps the table and the result
 * set aligned. Count and Offset page the rows. An optional filter becomes WHERE conditions through
 * a static filter list and an operand map built per call. Rows are sorted by start date, latest
 * first.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging
{
    /// <summary>
    /// Ридер для чтения журнала процессов.
    /// </summary>
    public sealed class ProcessLogReader : DynamicDataTableReader
    {
        /// <summary>
        /// Инициализирует новый экземпляр ридера для чтения журнала процессов.
        /// </summary>
        /// <param name="settings">Настройки чтения данных из журнала.</param>
        /// <param name="database">База данных, с которой работает ридер.</param>
        /// <param name="session">Данные о клиенте.
        /// <para>Может быть <see langword="null"/>, если работа выполняется в контексте сервера.</para></param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="settings"/> — <see langword="null"/>.
        /// </exception>
        public ProcessLogReader(LogLoadSettings settings, DatabaseGateway database, ClientSessionData session)
            : base(new DynamicDataTable("Logs", 16), database, session)
        {
            // The check runs after the base constructor, so a null settings object fails only
            // after the sixteen-column table has been created.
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
            const int expectedFieldCount = 16;

            // Sixteen read actions are prepared, one for each enum member the loop casts. Changing
            // the constant here without changing the enum breaks that match.
            InitReadActions(expectedFieldCount);

            SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.ProcessLog, _logAlias, Database);

            // Every field from 0 to 15 is read; no column is skipped or substituted, so the table
            // has exactly the log table's sixteen columns in enum order.
            for (int i = 0; i < expectedFieldCount; i++)
            {
                Fields.ProcessLog field = (Fields.ProcessLog)i;
                // The current FieldCount is taken before AddField increments it. For the first
                // field this is 0, for the last 15, and each value is the ordinal the read action
                // uses.
                ReadActions.AddField(field, query.FieldCount);
                query.AddField(_logAlias, field);
            }

            // A count of zero or less means no row limit; for example, Count 100 sets Top to 100.
            if (_settings.Count > 0)
            {
                query.Top = _settings.Count;
            }

            // A non-positive offset leaves the query starting at the first row.
            if (_settings.Offset > 0)
            {
                query.Offset = _settings.Offset;
            }

            // Without a filter object, no WHERE terms are added and every process log row is
            // eligible. Only the Terms collection of the filter is consulted.
            if (_settings.Filter != null)
            {
                CommonFilterQuery filterQuery = new CommonFilterQuery(_filters, FillFilterOperandFields());
                filterQuery.AddFilterQuery(query, _settings.Filter.Terms, query.Where);
            }

            // Ordering by StartDate descending puts the most recently started processes first, and
            // it is the order that Top and Offset slice.
            query.AddOrder(_logAlias, Fields.ProcessLog.StartDate, SortOrder.Descending);

            return query;
        }

        /// <summary>
        /// Alias under which the process log table and all its selected columns appear in the
        /// query.
        /// </summary>
        private const string _logAlias = "lg";

        private readonly LogLoadSettings _settings;

        /// <summary>
        /// Returns the names that filter terms may use, each bound to its "lg" column and its SQL
        /// parameter type: DateTime for the two dates, NVarChar for Result, BigInt for PK and Int
        /// for the rest. The dictionary initializer throws on a duplicate key, so each name may
        /// appear once. The local alias must match _logAlias.
        /// </summary>
        private Dictionary<string, OperandField> FillFilterOperandFields()
        {
            const string logAlias = "lg";

            return new Dictionary<string, OperandField>
            {
                { "PK", new OperandField(Field<Fields.ProcessLog>(logAlias, Fields.ProcessLog.PK), logAlias, ParameterTypeId.BigInt) },
                { "Task", new OperandField(Field<Fields.ProcessLog>(logAlias, Fields.ProcessLog.Task), logAlias, ParameterTypeId.Int) },
                { "StartDate", new OperandField(Field<Fields.ProcessLog>(logAlias, Fields.ProcessLog.StartDate), logAlias, ParameterTypeId.DateTime) },
                { "EndDate", new OperandField(Field<Fields.ProcessLog>(logAlias, Fields.ProcessLog.EndDate), logAlias, ParameterTypeId.DateTime) },
                { "Process", new OperandField(Field<Fields.ProcessLog>(logAlias, Fields.ProcessLog.Process), logAlias, ParameterTypeId.Int) },
                { "MainProcess", new OperandField(Field<Fields.ProcessLog>(logAlias, Fields.ProcessLog.MainProcess), logAlias, ParameterTypeId.Int) },
                { "ActiveAction", new OperandField(Field<Fields.ProcessLog>(logAlias, Fields.ProcessLog.ActiveAction), logAlias, ParameterTypeId.Int) },
                { "ParentActiveAction", new OperandField(Field<Fields.ProcessLog>(logAlias, Fields.ProcessLog.ParentActiveAction), logAlias, ParameterTypeId.Int) },
                { "Procedure", new OperandField(Field<Fields.ProcessLog>(logAlias, Fields.ProcessLog.Procedure), logAlias, ParameterTypeId.Int) },
                { "State", new OperandField(Field<Fields.ProcessLog>(logAlias, Fields.ProcessLog.State), logAlias, ParameterTypeId.Int) },
                { "Transition", new OperandField(Field<Fields.ProcessLog>(logAlias, Fields.ProcessLog.Transition), logAlias, ParameterTypeId.Int) },
                { "Event", new OperandField(Field<Fields.ProcessLog>(logAlias, Fields.ProcessLog.Event), logAlias, ParameterTypeId.Int) },
                { "ThreadId", new OperandField(Field<Fields.ProcessLog>(logAlias, Fields.ProcessLog.ThreadId), logAlias, ParameterTypeId.Int) },
                { "ThreadCount", new OperandField(Field<Fields.ProcessLog>(logAlias, Fields.ProcessLog.ThreadCount), logAlias, ParameterTypeId.Int) },
                { "TaskCount", new OperandField(Field<Fields.ProcessLog>(logAlias, Fields.ProcessLog.TaskCount), logAlias, ParameterTypeId.Int) },
                { "Result", new OperandField(Field<Fields.ProcessLog>(logAlias, Fields.ProcessLog.Result), logAlias, ParameterTypeId.NVarChar) }
            };
        }

        /// <summary>
        /// Shared across instances. CommonFilterQuery receives these two filters with the operand
        /// map: the common log filter and the process log specific one.
        /// </summary>
        private static readonly List<IReaderFieldFilter> _filters = new List<IReaderFieldFilter>(2)
        {
            CommonDataLogFilter.Instance,
            ProcessLogFilter.Instance
        };
    }
}
