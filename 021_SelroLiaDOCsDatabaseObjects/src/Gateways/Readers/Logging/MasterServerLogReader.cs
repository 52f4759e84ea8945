/*
 * Builds the query that reads master server log entries into a twelve-column dynamic table.
 * BuildSelectQuery registers one read action per log column and appends that column to the query
 * in the same step, so read actions and result columns line up by position. Count and Offset from
 * the settings page the result. Filter terms become WHERE conditions through a static filter list
 * and an operand map built for each call. Rows are sorted newest first.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging
{
	/// <summary>
	/// Ридер для чтения статистики мастер-серверов.
	/// </summary>
	public sealed class MasterServerLogReader : DynamicDataTableReader
	{
		/// <summary>
		/// Инициализирует новый экземпляр ридера для чтения статистики мастер-серверов.
		/// </summary>
		/// <param name="settings">Настройки чтения данных из журнала.</param>
		/// <param name="database">База данных, с которой работает ридер.</param>
		/// <param name="session">Данные о клиенте.
		/// <para>Может быть <see langword="null"/>, если работа выполняется в контексте сервера.</para></param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="settings"/> — <see langword="null"/>.
		/// </exception>
		public MasterServerLogReader(LogLoadSettings settings, DatabaseGateway database, ClientSessionData session)
			: base(new DynamicDataTable("Logs", 12), database, session)
		{
			// The base constructor runs before this check, so the twelve-column table already
			// exists when a null settings object is rejected.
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
			const int expectedFieldCount = 12;

			// Read actions are initialised for the same count the loop below walks, so the table
			// and the query both end up with twelve columns.
			InitReadActions(expectedFieldCount);

			SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.MasterServerLog, _logAlias, Database);

			// The cast requires the log field enum to have members numbered 0 through 11 with no
			// gaps; a renumbered or added member would read a different or nonexistent column.
			for (int i = 0; i < expectedFieldCount; i++)
			{
				Fields.MasterServerLog field = (Fields.MasterServerLog) i;
				// query.FieldCount is read before the column is appended, so the read action gets
				// the position the new column will take. Reversing the two calls would shift every
				// action one column to the right.
				ReadActions.AddField(field, query.FieldCount);
				query.AddField(_logAlias, field);
			}

			// Zero or a negative count leaves Top unset, so every matching row is returned; a
			// count of 50 limits the result to 50 rows.
			if (_settings.Count > 0)
			{
				query.Top = _settings.Count;
			}

			// Only a positive offset is applied, so 0 starts from the first row.
			if (_settings.Offset > 0)
			{
				query.Offset = _settings.Offset;
			}

			if (_settings.Filter != null)
			{
				// The filter list is shared by all instances, while the operand map is built fresh
				// for each query.
				CommonFilterQuery filterQuery = new CommonFilterQuery(_filters, FillFilterOperandFields());
				filterQuery.AddFilterQuery(query, _settings.Filter.Terms, query.Where);
			}

			// The descending event time order is what Top and Offset page over: Count 20 with
			// Offset 40 returns the third page of twenty, starting from the newest entries.
			query.AddOrder(_logAlias, Fields.MasterServerLog.EventTime, SortOrder.Descending);

			return query;
		}

		private const string _logAlias = "lg";

		private readonly LogLoadSettings _settings;

		/// <summary>
		/// Maps each filter term field name to its column under the "lg" alias and to the parameter
		/// type its value is sent as. The local alias has to stay equal to _logAlias, otherwise the
		/// conditions would refer to an alias that is not in the query.
		/// </summary>
		private Dictionary<string, OperandField> FillFilterOperandFields()
		{
			const string logAlias = "lg";

			return new Dictionary<string, OperandField>
			{
				{ "PK", new OperandField(Field<Fields.MasterServerLog>(logAlias, Fields.MasterServerLog.PK), logAlias, ParameterTypeId.BigInt) },
				{ "EventTime", new OperandField(Field<Fields.MasterServerLog>(logAlias, Fields.MasterServerLog.EventTime), logAlias, ParameterTypeId.DateTime) },
				{ "Transaction", new OperandField(Field<Fields.MasterServerLog>(logAlias, Fields.MasterServerLog.Transaction), logAlias, ParameterTypeId.Int) },
				{ "EventType", new OperandField(Field<Fields.MasterServerLog>(logAlias, Fields.MasterServerLog.EventType), logAlias, ParameterTypeId.Int) },
				{ "Description", new OperandField(Field<Fields.MasterServerLog>(logAlias, Fields.MasterServerLog.Description), logAlias, ParameterTypeId.NVarChar) },
                { "Source", new OperandField(Field<Fields.MasterServerLog>(logAlias, Fields.MasterServerLog.Source), logAlias, ParameterTypeId.Int) },
				{ "Receiver", new OperandField(Field<Fields.MasterServerLog>(logAlias, Fields.MasterServerLog.Receiver), logAlias, ParameterTypeId.Int) },
				{ "Reference", new OperandField(Field<Fields.MasterServerLog>(logAlias, Fields.MasterServerLog.Reference), logAlias, ParameterTypeId.Int) },
				{ "MasterServer", new OperandField(Field<Fields.MasterServerLog>(logAlias, Fields.MasterServerLog.MasterServer), logAlias, ParameterTypeId.Int) },
				{ "MasterDataBinding", new OperandField(Field<Fields.MasterServerLog>(logAlias, Fields.MasterServerLog.MasterDataBinding), logAlias, ParameterTypeId.Int) },
				{ "ExecutionPlace", new OperandField(Field<Fields.MasterServerLog>(logAlias, Fields.MasterServerLog.ExecutionPlace), logAlias, ParameterTypeId.Int) },
				{ "User", new OperandField(Field<Fields.MasterServerLog>(logAlias, Fields.MasterServerLog.User), logAlias, ParameterTypeId.Int) },
			};
		}

		/// <summary>
		/// Static, so one list serves every reader instance; the common log filter and the master
		/// server filter are the ones offered each filter term.
		/// </summary>
		private static readonly List<IReaderFieldFilter> _filters = new List<IReaderFieldFilter>(2)
		{
			CommonDataLogFilter.Instance,
			MasterServerLogFilter.Instance
		};
	}
}
