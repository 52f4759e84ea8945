/*
 * Builds the query that reads web service log entries. It always selects ten fixed columns and
 * adds the request and response bodies only when the settings name them. BuildSelectQuery collects
 * the chosen fields into a list first. It then registers a read action and appends a column for
 * each field in that order, so positions match. Count and Offset page the rows, and filter terms
 * pass through three static filters with a per-call operand map. A HostId term is resolved through
 * a client view join that WebServiceHostDataLogFilter adds when needed. Rows come back newest
 * first.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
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
    /// Ридер для чтения журнала веб-сервисов.
    /// </summary>
    public sealed class WebServiceLogReader : DynamicDataTableReader
    {
        /// <summary>
        /// Инициализирует новый экземпляр ридера для чтения журнала веб-сервисов.
        /// </summary>
        /// <param name="settings">Настройки чтения данных из журнала.</param>
        /// <param name="database">База данных, с которой работает ридер.</param>
        /// <param name="session">Данные о клиенте.
        /// <para>Может быть <see langword="null"/>, если работа выполняется в контексте сервера.</para></param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="settings"/> — <see langword="null"/>.
        /// </exception>
        public WebServiceLogReader(LogLoadSettings settings, DatabaseGateway database, ClientSessionData session)
            : base(new DynamicDataTable("Logs"), database, session)
        {
            // The table passed to the base has no column count, unlike the other log readers,
            // because the number of columns here varies between ten and twelve.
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
			// Twelve is the largest possible column count, the ten fixed fields plus Request and
			// Response. The list and the read actions are sized for that maximum even when fewer
			// are used.
			const int expectedFieldCount = 12;

			// The order of this list is the order of the result columns.
			List<Fields.WebServicesLog> fields = new List<Fields.WebServicesLog>(expectedFieldCount)
			{
				Fields.WebServicesLog.PK, Fields.WebServicesLog.EventTime, Fields.WebServicesLog.WebServiceGuid, Fields.WebServicesLog.ServiceContract,
				Fields.WebServicesLog.OperationName, Fields.WebServicesLog.UserId, Fields.WebServicesLog.ClientViewId, Fields.WebServicesLog.ExecutionPlace,
				Fields.WebServicesLog.ProtocolType, Fields.WebServicesLog.Uri
			};

			// If Fields lists nothing, only the ten fixed columns are read and the request and
			// response bodies are left out.
			if (!_settings.Fields.IsNullOrEmpty())
			{
				// Matching is by the string form of the enum member, so the settings must carry
				// the exact field name. Request is always appended before Response, whatever order
				// the settings list them in.
				if (_settings.Fields.Contains(Fields.WebServicesLog.Request.EnumToString()))
				{
					fields.Add(Fields.WebServicesLog.Request);
				}

				if (_settings.Fields.Contains(Fields.WebServicesLog.Response.EnumToString()))
				{
					fields.Add(Fields.WebServicesLog.Response);
				}
			}

			// Read actions are initialised only after the field list is final, but with the
			// maximum count rather than the actual list length.
			InitReadActions(expectedFieldCount);

			SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.WebServicesLog, _logAlias, Database);

			foreach (Fields.WebServicesLog field in fields)
			{
				// Read actions are registered only for the fields in the list, so the table gets
				// exactly the columns selected, each at the position taken from FieldCount before
				// it is appended.
				ReadActions.AddField(field, query.FieldCount);
				query.AddField(_logAlias, field);
			}

			// Top is set only for a positive count; 0 reads all matching rows.
			if (_settings.Count > 0)
			{
				query.Top = _settings.Count;
			}

			// A zero or negative offset is ignored.
			if (_settings.Offset > 0)
			{
				query.Offset = _settings.Offset;
			}

			if (_settings.Filter != null)
			{
				// A "HostId" term maps to the "cv" alias, which this method never joins;
				// WebServiceHostDataLogFilter adds the inner join to client views when it handles
				// such a term.
				CommonFilterQuery filterQuery = new CommonFilterQuery(_filters, FillFilterOperandFields());
				filterQuery.AddFilterQuery(query, _settings.Filter.Terms, query.Where);
			}

			// Newest calls come first, and Top and Offset page in that order.
			query.AddOrder(_logAlias, Fields.WebServicesLog.EventTime, SortOrder.Descending);

			return query;
		}

        /// <summary>
        /// The alias for the web services log table. The host filter's join condition also refers
        /// to "lg", so the two must agree.
        /// </summary>
        private const string _logAlias = "lg";
        /// <summary>
        /// The same alias that the HostId operand and WebServiceHostDataLogFilter use for the
        /// joined client views table.
        /// </summary>
        private const string _clientViewsAlias = "cv";

        private readonly LogLoadSettings _settings;

        /// <summary>
        /// Every filterable name is bound to its column and parameter type. Request and Response
        /// are included even when they are not selected, so rows can be filtered on them without
        /// reading the bodies. HostId is the only entry on the client views alias and depends on
        /// the join that the host filter adds.
        /// </summary>
        private Dictionary<string, OperandField> FillFilterOperandFields()
        {
            const string logAlias = "lg";
            const string clientViewsAlias = "cv";

            return new Dictionary<string, OperandField>
            {
                { "PK", new OperandField(Field<Fields.WebServicesLog>(logAlias, Fields.WebServicesLog.PK), logAlias, ParameterTypeId.BigInt) },
                { "EventTime", new OperandField(Field<Fields.WebServicesLog>(logAlias, Fields.WebServicesLog.EventTime), logAlias, ParameterTypeId.DateTime) },
                { "WebServiceGuid", new OperandField(Field<Fields.WebServicesLog>(logAlias, Fields.WebServicesLog.WebServiceGuid), logAlias, ParameterTypeId.NVarChar) },
                { "ServiceContract", new OperandField(Field<Fields.WebServicesLog>(logAlias, Fields.WebServicesLog.ServiceContract), logAlias, ParameterTypeId.NVarChar) },
                { "OperationName", new OperandField(Field<Fields.WebServicesLog>(logAlias, Fields.WebServicesLog.OperationName), logAlias, ParameterTypeId.NVarChar) },
                { "UserId", new OperandField(Field<Fields.WebServicesLog>(logAlias, Fields.WebServicesLog.UserId), logAlias, ParameterTypeId.Int) },
                { "ClientViewId", new OperandField(Field<Fields.WebServicesLog>(logAlias, Fields.WebServicesLog.ClientViewId), logAlias, ParameterTypeId.Int) },
                { "HostId", new OperandField(Field<Fields.ClientViews>(clientViewsAlias, Fields.ClientViews.HostID), clientViewsAlias, ParameterTypeId.Int) },
                { "ExecutionPlace", new OperandField(Field<Fields.WebServicesLog>(logAlias, Fields.WebServicesLog.ExecutionPlace), logAlias, ParameterTypeId.Int) },
                { "ProtocolType", new OperandField(Field<Fields.WebServicesLog>(logAlias, Fields.WebServicesLog.ProtocolType), logAlias, ParameterTypeId.Int) },
                { "Uri", new OperandField(Field<Fields.WebServicesLog>(logAlias, Fields.WebServicesLog.Uri), logAlias, ParameterTypeId.NVarChar) },
                { "Request", new OperandField(Field<Fields.WebServicesLog>(logAlias, Fields.WebServicesLog.Request), logAlias, ParameterTypeId.NVarChar) },
                { "Response", new OperandField(Field<Fields.WebServicesLog>(logAlias, Fields.WebServicesLog.Response), logAlias, ParameterTypeId.NVarChar) }
            };
        }

        /// <summary>
        /// Static list shared by all instances. Besides the common and web service filters, it
        /// holds the host filter, which claims "HostId" terms and adds the client view join the
        /// first time one is handled.
        /// </summary>
        private static readonly List<IReaderFieldFilter> _filters = new List<IReaderFieldFilter>(3)
        {
            CommonDataLogFilter.Instance,
            WebServiceLogFilter.Instance,
            WebServiceHostDataLogFilter.Instance
        };
    }
}
