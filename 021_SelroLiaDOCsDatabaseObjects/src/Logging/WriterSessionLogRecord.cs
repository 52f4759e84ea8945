/*
 * Writes one session event to the SessionsLog system table, with the event description serialized
 * to XML without namespaces. The description is serialized before a database connection is opened.
 * Nothing here catches errors, so any failure propagates to the caller.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.SessionsLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	internal class WriterSessionLogRecord : IWriterSessionLogRecord
	{
		public void WriteLogRecord(SessionLogRecord logRecord)
		{
			string sessionEventDescription =
				logRecord.EventDescription.SerializeWithoutNamespace();

			WriteLogRecordToDb(logRecord, sessionEventDescription);
		}

		private static void WriteLogRecordToDb(
			SessionLogRecord logRecord, string eventDescription)
		{
			using (var db = DatabaseGateway.CreateDefaultGateway())
			{
				var insertQuery = InsertQueryBuilder.Create<SystemTables>(
					SystemTables.SessionsLog, db);
				insertQuery.QueryName = "Insert SessionsLog record";

				// The event time is the current UTC time at the moment of the write, not a value
				// carried by the record.
				insertQuery.SetFieldValue(Fields.SessionsLog.EventTime, DateTime.UtcNow);
				insertQuery.SetFieldValue(Fields.SessionsLog.EventType, logRecord.EventType);
				insertQuery.SetFieldValue(Fields.SessionsLog.SessionGuid, logRecord.SessionGuid);
				insertQuery.SetFieldValue(Fields.SessionsLog.UserId, logRecord.UserId);
				insertQuery.SetFieldValue(Fields.SessionsLog.HostId, logRecord.HostId);
				insertQuery.SetFieldValue(Fields.SessionsLog.ConfigurationId, logRecord.ConfigurationId);
				insertQuery.SetFieldValue(Fields.SessionsLog.ConfigurationName, logRecord.ConfigurationName);
				insertQuery.SetFieldValue(Fields.SessionsLog.Description, eventDescription);

				insertQuery.ExecuteNonQuery();
			}
		}
	}
}
