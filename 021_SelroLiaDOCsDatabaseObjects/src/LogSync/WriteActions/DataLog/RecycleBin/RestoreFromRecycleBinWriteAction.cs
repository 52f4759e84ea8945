/*
 * Replays a logged restore from the recycle bin. The converter yields the group and object ids,
 * and the record is skipped when the base class reports it as already imported. Otherwise the ids
 * become a packet operation that a desktop gateway restores under a session resolved for the
 * record's UserGuid. The gateway's time and event-GUID providers are built from the record.
 */
using SelroLia.DOCs.Data;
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
    internal class RestoreFromRecycleBinWriteAction : DataLogBaseWriteActions, ILogRecordWriteToDatabaseAction
    {
        public string ActionName
        {
            get { return "RESTORE_FROM_RECYCLEBIN"; }
        }

        public void Write(DatabaseGateway databaseGateway, ClientSessionData session, EventLogRecord logRecord)
        {
            var converter = new LogRestoreFromToRecycleBinConverter(databaseGateway, session);
            var convertResult = converter.Convert(logRecord);

            var groupId = convertResult.GroupId;

            var objectId = convertResult.ObjectId;

            // Duplicates return before a session is resolved or a gateway is built.
            if (LogRecordAlreadyImported(groupId, logRecord, databaseGateway))
                return;

            var verificationSession = ClientSessionDataConverter.GetSessionForWrite(session, logRecord.UserGuid, databaseGateway);
            // The inherited helper combines the converted group and object ids into the operation
            // to restore.
            PacketOperationInfo operation = BuildPacketOperation(groupId, objectId);
            var gateway = new DesktopGateway(databaseGateway, verificationSession)
            {
                ObjectActionDateTimeProvider = new CustomValueDateTimeProvider(logRecord.EventTime),
                EventGuidProvider = new CustomValueEventGuidProvider(logRecord.EventGuid)
            };
            // The restore passes false as its first flag, the RestoreObjects resource string as
            // text, and RestoreDuplicatesMode.Prompt as the duplicate-handling mode.
            gateway.RestoreRecycleBin(operation, false, Common.Resources.Resources.RestoreObjects, RestoreDuplicatesMode.Prompt);
        }
    }
}
