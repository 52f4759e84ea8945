/*
 * Replays a logged object update. The record is converted into a reference data object, whose
 * group id drives both the base-class duplicate check and the reference gateway. When the record
 * is new, the object is written with UpdateRecord under a session for the user named in the
 * converted XML description. The gateway gets time and event-GUID providers built from the record.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.DateTimeProviders;
using SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.EventGuidProvider;
using SelroLia.DOCs.DatabaseObjects.LogSync.Converters;
using SelroLia.DOCs.DatabaseObjects.LogSync.Converters.DataLog.Object;
using SelroLia.DOCs.DatabaseObjects.LogSync.Interfaces;
using SelroLia.DOCs.DatabaseObjects.LogSync.Readers;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.WriteActions.DataLog.Object
{
    internal class UpdateObjectWriteAction : DataLogBaseWriteActions, ILogRecordWriteToDatabaseAction
    {
        public string ActionName
        {
            get { return "UPDATE_OBJECT"; }
        }

        public void Write(DatabaseGateway databaseGateway, ClientSessionData session, EventLogRecord logRecord)
        {
            var converter = new LogUpdateObjectConverter(databaseGateway, session);
            var converterRecord = converter.Convert(logRecord);
            ReferenceDataObject updateDataObject = converterRecord.UpdateDataObject;

            // Duplicates are skipped before a write session is resolved.
            if (LogRecordAlreadyImported(updateDataObject.GroupId, logRecord, databaseGateway))
                return;

            // The writing user is taken from the converted XML description rather than from
            // logRecord.UserGuid.
            var updateSession = ClientSessionDataConverter.GetSessionForWrite(session,
                converterRecord.XmlDescription.User.Guid, databaseGateway);
            var dateTimeProvider = new CustomValueDateTimeProvider(logRecord.EventTime);
            var eventGuidProvider = new CustomValueEventGuidProvider(logRecord.EventGuid);
            var referenceGateway = new ReferenceGateway(databaseGateway, updateSession, updateDataObject.GroupId)
            {
                ObjectActionDateTimeProvider = dateTimeProvider,
                EventGuidProvider = eventGuidProvider
            };
            // The same UpdateRecord call with null and true is used by the simple-hierarchy link
            // writers.
            referenceGateway.UpdateRecord(updateDataObject, null, true);
        }
    }
}
