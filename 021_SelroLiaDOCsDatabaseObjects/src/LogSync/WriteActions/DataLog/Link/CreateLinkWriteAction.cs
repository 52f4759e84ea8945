/*
 * Replays a logged link-creation event into the database. The hierarchy type of the parameter
 * group named by the record's ReferenceGuid picks the write path. Both paths convert the record
 * first, because the group id for the duplicate check comes out of the conversion, and they return
 * early when the inherited LogRecordAlreadyImported reports the record as done. Otherwise they
 * resolve a write session for the logged user and give the gateway date-time and event-GUID
 * providers built from the record's EventTime and EventGuid. Simple groups are written as an
 * update of a reference record, and complex groups as a batch of links.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.DateTimeProviders;
using SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.EventGuidProvider;
using SelroLia.DOCs.DatabaseObjects.LogSync.Converters;
using SelroLia.DOCs.DatabaseObjects.LogSync.Converters.DataLog.Link;
using SelroLia.DOCs.DatabaseObjects.LogSync.Interfaces;
using SelroLia.DOCs.DatabaseObjects.LogSync.Readers;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.WriteActions.DataLog.Link
{
    internal class CreateLinkWriteAction : DataLogBaseWriteActions, ILogRecordWriteToDatabaseAction
    {
        public string ActionName
        {
            // Fixed action key this writer exposes through ILogRecordWriteToDatabaseAction.
            get { return "CREATE_LINK"; }
        }

        public void Write(DatabaseGateway databaseGateway, ClientSessionData session, EventLogRecord logRecord)
        {
            // The group is read here only to choose a branch; each branch converts the record on
            // its own.
            var parameterGroup = DatabaseObjectsReader.GetParameterGroup(logRecord.ReferenceGuid, databaseGateway);

            switch (parameterGroup.HierarchyType)
            {
                case ParameterGroupHierarchyType.Simple:
                    WriteSimpleHierarchy(databaseGateway, session, logRecord);
                    break;
                case ParameterGroupHierarchyType.Complex:
                    WriteComplexHierarchy(databaseGateway, session, logRecord);
                    break;
                // Any hierarchy type other than Simple or Complex stops the replay with
                // NotImplementedException, which carries the enum value's name as its message.
                default:
                    throw new NotImplementedException(parameterGroup.HierarchyType.ToString());
            }
        }

        private static void WriteComplexHierarchy(DatabaseGateway databaseGateway, ClientSessionData session,
            EventLogRecord logRecord)
        {
            var converter = new LogCreateLinkComplexConverter(databaseGateway, session);
            var convertResult = converter.Convert(logRecord);

            // For complex hierarchies the duplicate check and the write both use the master group
            // id from the conversion, not the group looked up in Write.
            var groupId = convertResult.MasterGroupId;

            if (LogRecordAlreadyImported(groupId, logRecord, databaseGateway))
                return;

            // The session user here is the record's UserGuid, whereas the simple path takes the
            // user from the converted XML description.
            var createUpdateSession = ClientSessionDataConverter.GetSessionForWrite(session, logRecord.UserGuid,
                databaseGateway);
            var dateTimeProvider = new CustomValueDateTimeProvider(logRecord.EventTime);
            var eventGuidProvider = new CustomValueEventGuidProvider(logRecord.EventGuid);

            var parameterGroupsGateway = new ParameterGroupsGateway(databaseGateway, createUpdateSession);
            // The gateway is built around the master group, loaded by id with its three boolean
            // arguments set to true.
            var treeGateway = new ComplexHierarchyReferenceGateway(
                parameterGroupsGateway.GetParameterGroup(groupId, true, true, true), databaseGateway,
                createUpdateSession)
            {
                ObjectActionDateTimeProvider = dateTimeProvider,
                EventGuidProvider = eventGuidProvider
            };

            // All converted links are saved in one call, with the two flags true and the last
            // argument null.
            treeGateway.SaveLinks(convertResult.Links, true, true, null);
        }

        private static void WriteSimpleHierarchy(DatabaseGateway databaseGateway, ClientSessionData session,
            EventLogRecord logRecord)
        {
            var converter = new LogCreateLinkSimpleConverter(databaseGateway, session);
            var convertResult = converter.Convert(logRecord);

            // The group id comes from the converted reference data, so the duplicate check and the
            // gateway below refer to the same group.
            var groupId = convertResult.ReferenceData.GroupId;

            if (LogRecordAlreadyImported(groupId, logRecord, databaseGateway))
                return;

            // The writing user is taken from the converted XML description rather than from
            // logRecord.UserGuid.
            var updateSession = ClientSessionDataConverter.GetSessionForWrite(session, convertResult.XmlDescription.User.Guid, databaseGateway);

            var dateTimeProvider = new CustomValueDateTimeProvider(logRecord.EventTime);
            var eventGuidProvider = new CustomValueEventGuidProvider(logRecord.EventGuid);

            var referenceGateway = new ReferenceGateway(databaseGateway, updateSession, groupId)
            {
                ObjectActionDateTimeProvider = dateTimeProvider,
                EventGuidProvider = eventGuidProvider
            };
            // In a simple hierarchy, creating a link is replayed as an update of the converted
            // reference record, with null and true as the other arguments.
            referenceGateway.UpdateRecord(convertResult.ReferenceData, null, true);
        }
    }
}
