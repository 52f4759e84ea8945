/*
 * Builds a CREATE TABLE query for a log table without running it; the caller gets the builder back
 * and decides when to execute it. CreateLogTable checks the name and dispatches on the log type.
 * Only DataLog has a layout, and any other LogEventSource throws. The DataLog layout has an
 * identity primary key, event metadata columns and the object's Guid, Name and Description. An
 * optional LinkGuid column is added only when the caller asks for it.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	public static class CreateLogTables
	{
		public static CreateTableQueryBuilder CreateLogTable(LogEventSource logType, string tableName, bool addLinkGuidColumn, DatabaseGateway database)
		{
			if (string.IsNullOrWhiteSpace(tableName))
			{
				// string.IsNullOrWhiteSpace also rejects empty and blank names, and those cases
				// throw ArgumentNullException as well, not only a null name.
				throw new ArgumentNullException(nameof(tableName));
			}

			CreateTableQueryBuilder createTableQueryBuilder;

			if (logType == LogEventSource.DataLog)
			{
				createTableQueryBuilder = CreateLogDataChangetable(tableName, addLinkGuidColumn, database);
			}
			else
			{
				throw new ArgumentOutOfRangeException($"{nameof(logType)} = {logType}");
			}

			return createTableQueryBuilder;
		}

		private static CreateTableQueryBuilder CreateLogDataChangetable(string tableName, bool addLinkGuidColumn, DatabaseGateway database)
		{
			var createTableQueryBuilder = new CreateTableQueryBuilder(database.Naming.GetTableName(tableName), database);

			// The key name is built from the raw tableName, not from the result of
			// Naming.GetTableName. For example "Log1" gives "PK_Log1", which the builder's
			// Constraint then turns into the name passed to SetPrimaryKey.
			var primaryKeyName = CreatePrimaryKeyName(tableName);
			var fullPrimaryKeyName = createTableQueryBuilder.Constraint(primaryKeyName);

			// EventGuid gets the server's new-guid function as its default, so a row inserted
			// without an EventGuid still receives a value.
			var guidNewSqlFunction = database.SystemFunctions.NewGuid();
			// Description is NVarChar on PostgreSQL and Text on every other server. No length is
			// passed for either type.
			var textParamType = database.DatabaseServer == DatabaseServerType.PostgreSql ? ParameterTypeId.NVarChar : ParameterTypeId.Text;

			createTableQueryBuilder.AddIndentityField(Fields.DataLog.PK);
			createTableQueryBuilder.SetPrimaryKey(fullPrimaryKeyName, database.Naming.GetFieldName(Fields.DataLog.PK));

			createTableQueryBuilder.AddField(Fields.DataLog.EventType,   ParameterTypeId.Int);
			createTableQueryBuilder.AddField(Fields.DataLog.EventTime,   ParameterTypeId.DateTime);
			createTableQueryBuilder.AddField(Fields.DataLog.EventGuid,   ParameterTypeId.UniqueIdentifier, defaultValue: guidNewSqlFunction);
			createTableQueryBuilder.AddField(Fields.DataLog.UserId,      ParameterTypeId.Int);
			createTableQueryBuilder.AddField(Fields.DataLog.HostId,      ParameterTypeId.Int);
			createTableQueryBuilder.AddField(Fields.DataLog.Guid,        ParameterTypeId.UniqueIdentifier);
			createTableQueryBuilder.AddField(Fields.DataLog.Name,        ParameterTypeId.NVarChar,     255);
			createTableQueryBuilder.AddField(Fields.DataLog.Description, textParamType);

			// Whether LinkGuid exists depends on this flag alone. Two log tables built with
			// different flags therefore end up with different column sets.
			if (addLinkGuidColumn)
			{
				createTableQueryBuilder.AddField(Fields.DataLog.LinkGuid, ParameterTypeId.UniqueIdentifier, -1, true);
			}

			return createTableQueryBuilder;
		}

		private static string CreatePrimaryKeyName(string tableName)
		{
			return "PK_" + tableName;
		}
	}
}
