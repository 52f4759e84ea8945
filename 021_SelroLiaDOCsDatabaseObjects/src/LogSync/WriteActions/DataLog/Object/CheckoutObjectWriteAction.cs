/*
 * Replays a logged check-out of a desktop object. The record is converted into a group id, an
 * object id and check-out parameters, and it is skipped when the base class reports it as already
 * imported. Otherwise the object is checked out through a desktop gateway under the incoming
 * session, which is not re-resolved for the logged user. The gateway's time and event-GUID
 * providers are built from the record.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.DateTimeProviders;
using SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.EventGuidProvider;
using SelroLia.DOCs.DatabaseObjects.LogSync.Converters.DataLog.Object;
using SelroLia.DOCs.DatabaseObjects.LogSync.Interfaces;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.WriteActions.DataLog.Object
{
    internal class CheckoutObjectWriteAction : DataLogBaseWriteActions, ILogRecordWriteToDatabaseAction
    {
        public string ActionName
        {
            get { return "CHECKOUT_OBJECT"; }
        }

        public void Write(DatabaseGateway databaseGateway, ClientSessionData session, EventLogRecord logRecord)
        {
            var converter = new LogCheckoutObjectConverter(databaseGateway, session);
            var convertResult = converter.Convert(logRecord);

            if (LogRecordAlreadyImported(convertResult.GroupId, logRecord, databaseGateway))
                return;

            var gateway = new DesktopCheckOutGateway(databaseGateway, session)
            {
                ObjectActionDateTimeProvider = new CustomValueDateTimeProvider(logRecord.EventTime),
                EventGuidProvider = new CustomValueEventGuidProvider(logRecord.EventGuid)
            };
            // The inherited helper turns the converted group and object ids into the packet
            // operation.
            var operation = BuildPacketOperation(convertResult.GroupId, convertResult.ObjectId);
            // The check-out parameters are passed on exactly as the converter produced them.
            gateway.CheckOut(operation, convertResult.CheckOutParameters);
        }
    }
}
