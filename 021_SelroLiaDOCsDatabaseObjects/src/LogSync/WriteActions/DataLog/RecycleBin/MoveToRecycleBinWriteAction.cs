/*
 * Replays a logged move to the recycle bin. The converter yields the group and object ids, and the
 * record is skipped when the base class reports it as already imported. Otherwise the object is
 * removed through a reference gateway under a session resolved for the record's UserGuid. The
 * gateway's time and event-GUID providers are built from the record.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.DateTimeProviders;
using SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.EventGuidProvider;
using SelroLia.DOCs.DatabaseObjects.LogSync.Converters;
using SelroLia.DOCs.DatabaseObjects.LogSync.Converters.DataLog.RecycleBin;
using SelroLia.DOCs.DatabaseObjects.LogSync.Interfaces;
using SelroLia.DOCs.DatabaseObjects.LogSync.Readers;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.WriteActions.DataLog.RecycleBin
{
    internal class MoveToRecycleBinWriteAction : DataLogBaseWriteActions, ILogRecordWriteToDatabaseAction
    {
        public string ActionName
        {
            get { return "MOVE_TO_RECYCLEBIN"; }
        }

        public void Write(DatabaseGateway databaseGateway, ClientSessionData session, EventLogRecord logRecord)
        {
            var converter = new LogMoveToRecycleBinConverter(databaseGateway, session);
            var convertResult = converter.Convert(logRecord);

            var groupId = convertResult.GroupId;

            var objectId = convertResult.ObjectId;

            // Both ids are taken before this check, so conversion runs even for a record that is
            // then skipped.
            if (LogRecordAlreadyImported(groupId, logRecord, databaseGateway))
                return;

            // The session user is the record's UserGuid, not a user from a converted XML
            // description.
            var deleteSession = ClientSessionDataConverter.GetSessionForWrite(session, logRecord.UserGuid, databaseGateway);
            var referenceGateway = new ReferenceGateway(databaseGateway, deleteSession, groupId)
            {
                ObjectActionDateTimeProvider = new CustomValueDateTimeProvider(logRecord.EventTime),
                EventGuidProvider = new CustomValueEventGuidProvider(logRecord.EventGuid)
            };
            // This is the same DeleteRecord call, with both flags false, that
            // DeleteObjectWriteAction makes for groups without desktop support.
            referenceGateway.DeleteRecord(objectId, false, false);
        }
    }
}
