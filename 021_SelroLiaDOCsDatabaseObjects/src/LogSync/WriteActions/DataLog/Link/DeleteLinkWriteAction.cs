/*
 * Replays a logged link-deletion event in the same shape as link creation. The hierarchy type of
 * the group named by the record's ReferenceGuid chooses between updating a reference record
 * (simple) and saving one link through the complex hierarchy gateway. Each path converts the
 * record and skips it when the base class reports it as already imported. Otherwise it writes
 * under a session resolved for the record's UserGuid, with time and event-GUID providers taken
 * from the record. Unlike creation, an unknown hierarchy type raises ArgumentOutOfRangeException.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.DateTimeProviders;
using SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.EventGuidProvider;
using SelroLia.DOCs.DatabaseObjects.LogSync.Converters;
using SelroLia.DOCs.DatabaseObjects.LogSync.Converters.DataLog.Link;
using SelroLia.DOCs.DatabaseObjects.LogSync.ConvertResult.DataLog.Link;
using SelroLia.DOCs.DatabaseObjects.LogSync.Interfaces;
using SelroLia.DOCs.DatabaseObjects.LogSync.Readers;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.WriteActions.DataLog.Link
{
    internal class DeleteLinkWriteAction : DataLogBaseWriteActions, ILogRecordWriteToDatabaseAction
    {
        public string ActionName
        {
            // Fixed action key this writer exposes through ILogRecordWriteToDatabaseAction.
            get { return "DELETE_LINK"; }
        }

        public void Write(DatabaseGateway databaseGateway, ClientSessionData session, EventLogRecord logRecord)
        {
            // Used only to pick the branch; the complex branch reads the same group again.
            var group = DatabaseObjectsReader.GetParameterGroup(logRecord.ReferenceGuid, databaseGateway);

            switch (group.HierarchyType)
            {
                case ParameterGroupHierarchyType.Simple:
                    WriteSimpleHierarchy(databaseGateway, session, logRecord);
                    break;
                case ParameterGroupHierarchyType.Complex:
                    WriteComplexHierarchy(databaseGateway, session, logRecord);
                    break;
                default:
                    // The unsupported enum value is passed as the exception's actual value, with
                    // its name as the parameter name.
                    throw new ArgumentOutOfRangeException(nameof(group.HierarchyType),
                        group.HierarchyType.ToString(),
                        "Unsupported hierarchy type");
            }
        }

        private void WriteSimpleHierarchy(DatabaseGateway databaseGateway, ClientSessionData session, EventLogRecord logRecord)
        {
            var converter = new LogDeleteLinkSimpleConverter(databaseGateway, session);
            // Conversion runs before the duplicate check because the group id being checked comes
            // from its result, so even a duplicate record is converted.
            DeleteLinkSimpleConvertResult convertResult = converter.Convert(logRecord);

            if (LogRecordAlreadyImported(convertResult.ReferenceData.GroupId, logRecord, databaseGateway))
                return;

            var updateSession = ClientSessionDataConverter.GetSessionForWrite(session, logRecord.UserGuid, databaseGateway);
            var gateway = new ReferenceGateway(databaseGateway, updateSession, convertResult.ReferenceData.GroupId)
            {
                ObjectActionDateTimeProvider = new CustomValueDateTimeProvider(logRecord.EventTime),
                EventGuidProvider = new CustomValueEventGuidProvider(logRecord.EventGuid)
            };
            // As in the simple create path, removing the link is written as an update of the
            // converted reference record.
            gateway.UpdateRecord(convertResult.ReferenceData, null, true);
        }

        private void WriteComplexHierarchy(DatabaseGateway databaseGateway, ClientSessionData session, EventLogRecord logRecord)
        {
            // The group is read again by ReferenceGuid; its Key.Id, not a value from the
            // conversion, is the id checked for duplicates below.
            ParameterGroup referenceGroup = DatabaseObjectsReader.GetParameterGroup(logRecord.ReferenceGuid, databaseGateway);

            var converter = new LogDeleteLinkComplexConverter(databaseGateway, session);
            DeleteLinkComplexConvertResult convertResult = converter.Convert(logRecord);

            if (LogRecordAlreadyImported(referenceGroup.Key.Id, logRecord, databaseGateway))
                return;

            var updateSession = ClientSessionDataConverter.GetSessionForWrite(session, logRecord.UserGuid, databaseGateway);
            var dateTimeProvider = new CustomValueDateTimeProvider(logRecord.EventTime);
            // The gateway is built from the reference GUID in the converted XML description, not
            // from a loaded parameter group as in link creation.
            var gateway = new ComplexHierarchyReferenceGateway(convertResult.XmlDescription.Reference.Guid, databaseGateway, updateSession)
            {
                ObjectActionDateTimeProvider = dateTimeProvider,
                EventGuidProvider = new CustomValueEventGuidProvider(logRecord.EventGuid)
            };
            // The single converted link is wrapped in a one-element array, and the second argument
            // is false where link creation passes true.
            gateway.SaveLinks(new[] { convertResult.LinkInfo }, false, true, null);
        }
    }
}
