/*
 * Replays a logged object deletion. After conversion and the base-class duplicate check, the
 * object's parameter group decides how the delete is written. Groups that support the desktop get
 * a check-out of the object through the desktop gateway. All other groups get a direct record
 * delete through the reference gateway. Both paths resolve a session for the record's UserGuid and
 * use time and event-GUID providers built from the record.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.DateTimeProviders;
using SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.EventGuidProvider;
using SelroLia.DOCs.DatabaseObjects.LogSync.Converters;
using SelroLia.DOCs.DatabaseObjects.LogSync.Converters.DataLog.Object;
using SelroLia.DOCs.DatabaseObjects.LogSync.ConvertResult.DataLog.Object;
using SelroLia.DOCs.DatabaseObjects.LogSync.Interfaces;
using SelroLia.DOCs.DatabaseObjects.LogSync.Readers;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.WriteActions.DataLog.Object
{
    internal class DeleteObjectWriteAction : DataLogBaseWriteActions, ILogRecordWriteToDatabaseAction
    {
        public string ActionName
        {
            get { return "DELETE_OBJECT"; }
        }

        public void Write(DatabaseGateway databaseGateway, ClientSessionData session, EventLogRecord logRecord)
        {
            var converter = new LogDeleteObjectConverter(databaseGateway, session);
            var convertResult = converter.Convert(logRecord);

            var groupId = convertResult.GroupId;


            // The duplicate check comes before the group lookup, so an already-imported record
            // costs no extra read.
            if (LogRecordAlreadyImported(groupId, logRecord, databaseGateway))
                return;

            // The group is looked up by the converted group id, not by the record's ReferenceGuid.
            ParameterGroup group = DatabaseObjectsReader.GetParameterGroup(groupId, databaseGateway);

            // SupportsDesktop alone decides between the two delete paths.
            if (group.SupportsDesktop)
            {
                WriteDeleteSupportsDesktop(databaseGateway, session, logRecord, convertResult);
            }
            else
            {
                WriteDeleteStandartReferenceObject(databaseGateway, session, logRecord, convertResult);
            }
        }

        /// <summary>
        /// The path for groups without desktop support removes the record directly.
        /// </summary>
        private void WriteDeleteStandartReferenceObject(DatabaseGateway databaseGateway, ClientSessionData session, EventLogRecord logRecord, DeleteObjectConvertResult deleteParameters)
        {
            var verificationSession = ClientSessionDataConverter.GetSessionForWrite(session, logRecord.UserGuid, databaseGateway);
            var referenceGateway = new ReferenceGateway(databaseGateway, verificationSession, deleteParameters.GroupId)
            {
                ObjectActionDateTimeProvider = new CustomValueDateTimeProvider(logRecord.EventTime),
                EventGuidProvider = new CustomValueEventGuidProvider(logRecord.EventGuid)
            };
            // Both flags are false, which is the same call the move-to-recycle-bin writer makes.
            referenceGateway.DeleteRecord(deleteParameters.ObjectId, false, false);
        }

        /// <summary>
        /// The path for desktop groups, where the delete is written as a check-out rather than a
        /// record removal.
        /// </summary>
        private void WriteDeleteSupportsDesktop(DatabaseGateway databaseGateway, ClientSessionData session, EventLogRecord logRecord, DeleteObjectConvertResult deleteParameters)
        {
            PacketOperationInfo operationInfo = BuildPacketOperation(deleteParameters.GroupId, deleteParameters.ObjectId);
            // The check-out parameters are fixed through CreateStandard(true, false) instead of
            // coming from the converted record.
            var checkoutParameters = CheckOutParameters.CreateStandard(true, false);
            var sessionData = ClientSessionDataConverter.GetSessionForWrite(session, logRecord.UserGuid, databaseGateway);
            var gateway = new DesktopCheckOutGateway(databaseGateway, sessionData)
            {
                ObjectActionDateTimeProvider = new CustomValueDateTimeProvider(logRecord.EventTime),
                EventGuidProvider = new CustomValueEventGuidProvider(logRecord.EventGuid)
            };
            // The desktop check-out stands in for the deletion on this path.
            gateway.CheckOut(operationInfo, checkoutParameters);
        }
    }
}
