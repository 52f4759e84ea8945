/*
 * Writes one stage event to the StagesLog system table, stamping it with the current UTC time at
 * the moment of the write.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	internal class WriterStagesLogRecord : IWriterStagesLogRecord
	{
		public void WriteLogRecord(StagesLogRecord logRecord)
		{
			using (var db = DatabaseGateway.CreateDefaultGateway())
			{
				var insertQuery = InsertQueryBuilder.Create<SystemTables>(
					SystemTables.StagesLog, db);
				insertQuery.QueryName = "Insert StagesLog record";

				insertQuery.SetFieldValue(Fields.StagesLog.EventTime, DateTime.UtcNow);
				insertQuery.SetFieldValue(Fields.StagesLog.EventType, logRecord.EventType);
				insertQuery.SetFieldValue(Fields.StagesLog.UserId, logRecord.UserId);
				insertQuery.SetFieldValue(Fields.StagesLog.HostId, logRecord.HostId);
				// Stage and scheme identifiers and names are optional: null identifiers and null
				// or empty names are left out of the insert, so those columns get whatever the
				// table gives unset columns.
				if (logRecord.StageId != null)
				{
					insertQuery.SetFieldValue(Fields.StagesLog.StageId, logRecord.StageId);
				}
				if (logRecord.SchemeId != null)
				{
					insertQuery.SetFieldValue(Fields.StagesLog.SchemeId, logRecord.SchemeId);
				}
				if (!string.IsNullOrEmpty(logRecord.StageName))
				{
					insertQuery.SetFieldValue(Fields.StagesLog.StageName, logRecord.StageName);
				}
				if (!string.IsNullOrEmpty(logRecord.SchemeName))
				{
					insertQuery.SetFieldValue(Fields.StagesLog.SchemeName, logRecord.SchemeName);
				}

				insertQuery.ExecuteNonQuery();
			}
		}
	}
}
