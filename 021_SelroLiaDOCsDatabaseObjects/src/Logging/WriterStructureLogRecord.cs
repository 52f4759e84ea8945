/*
 * Writes one structure change record to the ParameterGroupsLog system table, stamped with the
 * current UTC time and with its description serialized to XML without namespaces. Any failure,
 * including one during serialization inside the try block, is logged through NLog with the record
 * dump and then rethrown.
 */
using System;

using NLog;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.StructureLog;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	internal class WriterStructureLogRecord : IWriterStructureLogRecord
	{
		public void WriteLogRecord(LogRecordBaseStructure logRecord)
		{
			try
			{
				WriteLogRecordToDb(logRecord);
			}
			catch (Exception exception)
			{
				string logRecordDump = logRecord.GetDump();
				// GetType().Name gives the runtime type, so a derived writer would report its own
				// name.
				string message = $"{GetType().Name} error: {logRecordDump}";
				NLogHelper.Log.Error(exception, message);
				throw;
			}
		}

		private static void WriteLogRecordToDb(LogRecordBaseStructure logRecord)
		{
			// Serialized before the connection is opened, so a description that cannot be
			// serialized fails without touching the database.
			string description = logRecord.Description.SerializeWithoutNamespace();
			using (DatabaseGateway db = DatabaseGateway.CreateDefaultGateway())
			{
				var insertQuery = InsertQueryBuilder.Create<SystemTables>(SystemTables.ParameterGroupsLog, db);
				insertQuery.QueryName = "Insert StructureLog record";

				insertQuery.SetFieldValue(Fields.ParameterGroupsLog.EventTime, DateTime.UtcNow);
				insertQuery.SetFieldValue(Fields.ParameterGroupsLog.EventType, logRecord.EventType);
				insertQuery.SetFieldValue(Fields.ParameterGroupsLog.UserId, logRecord.UserId);
				insertQuery.SetFieldValue(Fields.ParameterGroupsLog.HostId, logRecord.HostId);
				insertQuery.SetFieldValue(Fields.ParameterGroupsLog.ReferenceCaption, logRecord.ReferenceCaption);
				insertQuery.SetFieldValue(Fields.ParameterGroupsLog.ReferenceGuid, logRecord.ReferenceGuid);
				insertQuery.SetFieldValue(Fields.ParameterGroupsLog.Description, description);

				insertQuery.ExecuteNonQuery();
			}
		}
	}
}
