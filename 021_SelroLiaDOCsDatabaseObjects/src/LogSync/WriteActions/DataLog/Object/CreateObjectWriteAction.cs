/*
 * Replays a logged object creation. The record is converted into a reference data object, and
 * nothing is written when the base class reports that object's group as already having imported
 * this record. Otherwise the object is added through a reference gateway under a session for the
 * user named in the converted XML description. The gateway's time and event-GUID providers are
 * built from the record.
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
    internal class CreateObjectWriteAction : DataLogBaseWriteActions, ILogRecordWriteToDatabaseAction
    {
        public string ActionName
        {
            get { return "CREATE_OBJECT"; }
        }

        public void Write(DatabaseGateway databaseGateway, ClientSessionData session, EventLogRecord logRecord)
        {
            var converter = new LogCreateObjectConverter(databaseGateway, session);
            var convertResult = converter.Convert(logRecord);
            ReferenceDataObject createDataObject = convertResult.CreateDataObject;

            // The group id is read from the object being created, so the duplicate check and the
            // gateway work on the same group.
            var groupId = createDataObject.GroupId;

            if (LogRecordAlreadyImported(groupId, logRecord, databaseGateway))
                return;

            // The writing user comes from the converted XML description, not from
            // logRecord.UserGuid as in the delete and recycle-bin writers.
            var createSession = ClientSessionDataConverter.GetSessionForWrite(session,
                convertResult.XmlDescription.User.Guid, databaseGateway);
            var dateTimeProvider = new CustomValueDateTimeProvider(logRecord.EventTime);
            var eventGuidProvider = new CustomValueEventGuidProvider(logRecord.EventGuid);
            var referenceGateway = new ReferenceGateway(databaseGateway, createSession, groupId)
            {
                ObjectActionDateTimeProvider = dateTimeProvider,
                EventGuidProvider = eventGuidProvider
            };

            // The converted object is inserted as produced, with no further arguments.
            referenceGateway.AddRecord(createDataObject);
        }
    }
}
