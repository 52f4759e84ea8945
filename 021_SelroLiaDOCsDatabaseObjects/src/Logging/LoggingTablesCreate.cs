/*
 * Produces the CREATE TABLE builder for a log table without running it. The caller gets null when
 * the table already exists and otherwise receives a builder to execute. Only LogDataChange is
 * supported; its table has a bigint identity primary key followed by columns for event time, user,
 * host, action, GUID, name and description.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects.Queries;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	public static class LoggingTablesCreate
	{
		public static CreateTableQueryBuilder CreateLogTable(LoggingType logType, string tableName, DatabaseGateway database)
		{
			// Whitespace-only names are rejected too, with ArgumentNullException.
			if (string.IsNullOrWhiteSpace(tableName))
				throw new ArgumentNullException(nameof(tableName));

			// The existence check runs before the log type is examined, so an unsupported type
			// with an existing table returns null rather than throwing.
			if(TableExistsQuery.TableExists(tableName, database))
				return null;

			if (logType == LoggingType.LogDataChange)
			{
				return CreateLogDataChangetable(tableName, database);
			}

			throw new ArgumentOutOfRangeException($"logType = {logType}");
		}


		private static CreateTableQueryBuilder CreateLogDataChangetable(string tableName, DatabaseGateway database)
		{
			var queryCreateTable = new CreateTableQueryBuilder(database.GetTableName(tableName), database);
			// id: did, int64, autoInc, PK
			queryCreateTable.AddIndentityField<Fields.LogData>(Fields.LogData.PK, ParameterTypeId.BigInt);

			// The constraint name is built from the raw table name, so "LD_Orders" gives
			// "PK_LD_Orders", while the table itself is named through database.GetTableName.
			string primaryKeyName = CreatePrimaryKeyName(tableName);
			queryCreateTable.SetPrimaryKey(queryCreateTable.Constraint(primaryKeyName), database.GetFieldName(Fields.LogData.PK));

			// eventTime: dt_, datetime
			queryCreateTable.AddField<Fields.LogData>(Fields.LogData.EventTime, ParameterTypeId.DateTime);

			// userId: i_, Int32
			queryCreateTable.AddField<Fields.LogData>(Fields.LogData.UserId, ParameterTypeId.Int);

			// hostId: i_, Int32
			queryCreateTable.AddField<Fields.LogData>(Fields.LogData.HostId, ParameterTypeId.Int);

			// action: s, nvarchar, size 50, str
			queryCreateTable.AddField<Fields.LogData>(Fields.LogData.Action, ParameterTypeId.NVarChar, 50);

			// guid: guid, str
			queryCreateTable.AddField<Fields.LogData>(Fields.LogData.Guid, ParameterTypeId.Guid);

			// name: s, nvarchar, size 255, str
			queryCreateTable.AddField<Fields.LogData>(Fields.LogData.Name, ParameterTypeId.NVarChar, 255);

			// desc: t_, ntext, memo
			queryCreateTable.AddField<Fields.LogData>(Fields.LogData.Description, ParameterTypeId.Text);

			return queryCreateTable;
		}

		private static string CreatePrimaryKeyName(string tableName)
		{
			return "PK_" + tableName;
		}
	}
}
