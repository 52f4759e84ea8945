/*
 * Writes macro-run events to the MacroRunLog system table. LogEvent copies the event object's
 * fields into a MacroRunLogRecord. WriteLogRecord then opens a default database gateway, fills an
 * insert query field by field and runs it before the gateway is disposed.
 */
using System;
using SelroLia.DOCs.Data.Logging.MacroRunLog;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    public class MacroRunLogger
    {
        public void LogEvent(MacroRunLogEventObject eventObject)
        {
            // The record constructor takes host before user, unlike the field order used when
            // writing. A null eventObject throws on its first property read.
            MacroRunLogRecord logRecord = new MacroRunLogRecord(eventObject.EventType, eventObject.HostId, eventObject.UserId, eventObject.MacroId,
               eventObject.MacroVersion, eventObject.Duration, eventObject.MethodName, eventObject.ErrorText, eventObject.MacroName, eventObject.StartTime,
               eventObject.EndTime);

            WriteLogRecord(logRecord);
        }

        private void WriteLogRecord(MacroRunLogRecord logRecord)
        {
            // Each event opens its own gateway. The using block disposes it even if building or
            // running the insert throws.
            using (DatabaseGateway databaseGateway = DatabaseGateway.CreateDefaultGateway())
            {
                InsertQueryBuilder builder = InsertQueryBuilder.Create<SystemTables>(SystemTables.MacroRunLog, databaseGateway);
                builder.QueryName = "Insert MacroRunLog record";
                // EventTime comes from the UTC clock at write time, separate from the macro's own
                // StartTime and EndTime stored below.
                builder.SetFieldValue(Fields.MacroRunLog.EventTime, DateTime.UtcNow);
                builder.SetFieldValue(Fields.MacroRunLog.EventType, logRecord.EventType);
                builder.SetFieldValue(Fields.MacroRunLog.HostId, logRecord.HostId);
                builder.SetFieldValue(Fields.MacroRunLog.UserId, logRecord.UserId);
                builder.SetFieldValue(Fields.MacroRunLog.MacroId, logRecord.MacroId);
                builder.SetFieldValue(Fields.MacroRunLog.MacroVersion, logRecord.MacroVersion);
                builder.SetFieldValue(Fields.MacroRunLog.MacroName, logRecord.MacroName);
                builder.SetFieldValue(Fields.MacroRunLog.MacroMethod, logRecord.MethodName);
                builder.SetFieldValue(Fields.MacroRunLog.StartTime, logRecord.StartTime);
                builder.SetFieldValue(Fields.MacroRunLog.EndTime, logRecord.EndTime);
                builder.SetFieldValue(Fields.MacroRunLog.Duration, logRecord.Duration);
                builder.SetFieldValue(Fields.MacroRunLog.ErrorText, logRecord.ErrorText);

                // Runs the single insert; the method returns nothing and reads no result.
                builder.ExecuteNonQuery();
            }
        }
    }
}
