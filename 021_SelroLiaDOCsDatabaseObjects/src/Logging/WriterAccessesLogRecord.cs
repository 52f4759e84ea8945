using System;
using SelroLia.DOCs.Data.Logging;
using AccessesLog = SelroLia.DOCs.Data.Logging.AccessesLog;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    public class WriterAccessesLogRecord : IWriterAccessesLogRecord
    {
        /// <summary>
        /// Writes one access rights change to the accesses journal, using its own gateway that is
        /// disposed at the end.
        /// </summary>
        public void WriteLogRecord(AccessesLogRecord logRecord)
        {
            using DatabaseGateway database = DatabaseGateway.CreateDefaultGateway(true);
            // The reference caption is looked up by GUID so the journal keeps a readable name.
            SelectQueryBuilder queryCaption = SelectQueryBuilder.Create<SystemTables>(SystemTables.ParameterGroups, database);
            queryCaption.AddField(Fields.ParameterGroups.Caption);
            queryCaption.WithTerm(Fields.ParameterGroups.Guid, "=", queryCaption.Escape(logRecord.ReferenceId));
            string caption = queryCaption.ExecuteScalar<string>();
            // Without a caption, a denied change of reference rights is logged as an unspecified
            // reference; any other event type is logged as a new reference.
            if (string.IsNullOrEmpty(caption))
            {
                caption
                    = logRecord.EventType == AccessesLog.AccessesLogEventType.ChangeReferenceAccessDenied
                        ? Texts.ReferenceNotSpecified
                        : Texts.NewReference;
            }

            // A denied change of object rights with ObjectId 0 is stored as a denied change of the
            // reference's rights, with no object id. This changes the caller's record.
            if (logRecord.EventType == AccessesLog.AccessesLogEventType.ChangeReferenceObjectAccessDenied
                && logRecord.ObjectId != null
                && logRecord.ObjectId == 0)
            {
                logRecord.EventType = AccessesLog.AccessesLogEventType.ChangeReferenceAccessDenied;
                logRecord.ObjectId = null;
            }

            var queryInsert = InsertQueryBuilder.Create<SystemTables>(SystemTables.AccessesLog, database);
            queryInsert.QueryName = "Insert AccessesLog record";
            // The time is taken at write time in UTC, not from the record.
            queryInsert.SetFieldValue(Fields.AccessesLog.EventTime, DateTime.UtcNow);
            queryInsert.SetFieldValue(Fields.AccessesLog.EventType, logRecord.EventType);
            queryInsert.SetFieldValue(Fields.AccessesLog.UserId, logRecord.UserId);
            queryInsert.SetFieldValue(Fields.AccessesLog.HostId, logRecord.HostId);
            queryInsert.SetFieldValue(Fields.AccessesLog.ReferenceGuid, logRecord.ReferenceId);
            queryInsert.SetFieldValue(Fields.AccessesLog.ReferenceCaption, caption);
            // A null ObjectId leaves the column unset.
            if (logRecord.ObjectId != null)
            {
                queryInsert.SetFieldValue(Fields.AccessesLog.ObjectId, logRecord.ObjectId);
            }

            queryInsert.ExecuteNonQuery();
        }
    }
}
