/*
 * Reads and writes rows of the web services log table through the gateway's database and session.
 * GetLogFieldValue turns a field name into a log field, selects only that column for the row with
 * the given key inside a database session, and converts it using the field's declared data type.
 * Write takes a one-row table of log values, reads each column at row 0, and replaces null strings
 * with empty ones. It then adds the session's user and client view and inserts one log row.
 */
using System;
using System.Data.Common;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging
{
	public class WebServicesLogGateway : LogGateway
	{
		/// <summary>
		/// The same alias names the table in the select and qualifies the key term, so the two uses
		/// must stay equal.
		/// </summary>
		private const string _logAlias = "lg";

		public WebServicesLogGateway(DatabaseGateway database, ClientSessionData session) : base(database, session)
		{
		}

		public WebServicesLogGateway(Gateway gateway) : base(gateway)
		{
		}
		
		public override DynamicData GetLogFieldValue(long id, string fieldName)
		{
			// An empty or unrecognised name gives null, which callers can tell apart from the
			// default value returned when no row matches.
			if (string.IsNullOrEmpty(fieldName) || !Enum.TryParse(fieldName, out Fields.WebServicesLog field))
			{
				return null;
			}

			FieldDataTypeAttribute fieldAttr = field.GetFieldDataTypeAttr();
			// The converter is built from the field attribute's type and nullability, so the value
			// read matches the field's declared type.
			ParameterValueReadInfo valueInfo = new ParameterValueReadInfo(ParameterTypeInfo.GetLanguageType(fieldAttr.Type), fieldAttr.Nullable);
			using (new DatabaseSession(Database))
			{
				using (DbDataReader reader = SelectQueryBuilder.Create<SystemTables>(SystemTables.WebServicesLog, _logAlias, Database)
					.SetTop(1).AddField(field)
					.WithTerm(_logAlias, Fields.WebServicesLog.PK, "=", id).ExecuteReader())
				{
					// Only one field is selected, so its value is at ordinal 0; a missing row
					// yields the converter's default value instead of null.
					return reader.Read() ? valueInfo.GetValue(reader, 0) : valueInfo.GetDefaultValue();
				}
			}
		}

		public void Write(DynamicDataTable logs)
		{
			// Any input other than exactly one row is ignored without error, because every column
			// below is read only at row 0.
			if (logs == null || logs.RowCount != 1)
			{
				return;
			}

			DynamicDataColumn<DateTime> dateTimeColumn = logs.Find<DateTime>(nameof(Fields.WebServicesLog.EventTime));
			
			// The index is passed by reference to each getter and set back to 0 before every read,
			// so each column is read at row 0 whatever the previous getter left in it.
			int index = 0;
			DateTime eventTime = dateTimeColumn.GetDateTimeValue(ref index);

			DynamicDataColumn<Guid> webServiceGuidColumn = logs.Find<Guid>(nameof(Fields.WebServicesLog.WebServiceGuid));
			index = 0;
			// If the table has no web service Guid column, Guid.Empty is stored.
			Guid webServiceGuid = webServiceGuidColumn?.GetGuidValue(ref index) ?? Guid.Empty;

			DynamicDataColumn<string> serviceContractColumn = logs.Find<string>(nameof(Fields.WebServicesLog.ServiceContract));
			index = 0;
			string serviceContract = serviceContractColumn.GetStringValue(ref index) ?? string.Empty;

			DynamicDataColumn<string> operationNameColumn = logs.Find<string>(nameof(Fields.WebServicesLog.OperationName));
			index = 0;
			string operationName = operationNameColumn.GetStringValue(ref index) ?? string.Empty;

			DynamicDataColumn<byte> executionPlaceColumn = logs.Find<byte>(nameof(Fields.WebServicesLog.ExecutionPlace));
			index = 0;
			byte executionPlace = executionPlaceColumn.GetByteValue(ref index);

			DynamicDataColumn<byte> protocolTypeColumn = logs.Find<byte>(nameof(Fields.WebServicesLog.ProtocolType));
			index = 0;
			byte protocolType = protocolTypeColumn.GetByteValue(ref index);

			DynamicDataColumn<string> uriColumn = logs.Find<string>(nameof(Fields.WebServicesLog.Uri));
			index = 0;
			string uri = uriColumn.GetStringValue(ref index) ?? string.Empty;

			DynamicDataColumn<string> requestColumn = logs.Find<string>(nameof(Fields.WebServicesLog.Request));
			index = 0;
			string request = requestColumn.GetStringValue(ref index) ?? string.Empty;

			DynamicDataColumn<string> responseColumn = logs.Find<string>(nameof(Fields.WebServicesLog.Response));
			index = 0;
			string response = responseColumn.GetStringValue(ref index) ?? string.Empty;

			InsertQueryBuilder insertQuery = InsertQueryBuilder.Create<SystemTables>(SystemTables.WebServicesLog, Database);
			insertQuery.SetFieldValue(Fields.WebServicesLog.EventTime, eventTime);
			insertQuery.SetFieldValue(Fields.WebServicesLog.WebServiceGuid, webServiceGuid);
			insertQuery.SetFieldValue(Fields.WebServicesLog.ServiceContract, serviceContract);
			insertQuery.SetFieldValue(Fields.WebServicesLog.OperationName, operationName);
			// User and client view always come from the current session, never from the table
			// passed in.
			insertQuery.SetFieldValue(Fields.WebServicesLog.UserId, Session.UserId);
			insertQuery.SetFieldValue(Fields.WebServicesLog.ClientViewId, Session.ClientViewId);
			insertQuery.SetFieldValue(Fields.WebServicesLog.ExecutionPlace, executionPlace);
			insertQuery.SetFieldValue(Fields.WebServicesLog.ProtocolType, protocolType);
			insertQuery.SetFieldValue(Fields.WebServicesLog.Uri, uri);
			insertQuery.SetFieldValue(Fields.WebServicesLog.Request, request);
			insertQuery.SetFieldValue(Fields.WebServicesLog.Response, response);
			insertQuery.ExecuteNonQuery(false);
		}
	}
}
