/*
 * Applies one logged change of link parameters to the local database. It looks up the record's
 * reference by guid, converts the record to local ids and skips a record that was already
 * imported. It then saves the link through the complex-hierarchy gateway under the author's
 * session. The gateway's time and event-guid providers are set to the logged values, so the saved
 * change keeps the event's own time and guid rather than fresh ones.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.DateTimeProviders;
using SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.EventGuidProvider;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.LogSync.Converters.DataLog.Link;
using SelroLia.DOCs.DatabaseObjects.LogSync.Interfaces;
using SelroLia.DOCs.DatabaseObjects.LogSync.Readers;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.WriteActions.DataLog.Link
{
    /// <summary>
    /// Writes a logged change of a link's parameters. Only links of a complex hierarchy carry
    /// parameters of their own, so other hierarchy types are refused.
    /// </summary>
    internal class UpdateLinkWriteAction : DataLogBaseWriteActions, ILogRecordWriteToDatabaseAction
    {
        public string ActionName
        {
            get { return DataLogActionNames.UpdateLink; }
        }

        public void Write(DatabaseGateway databaseGateway, ClientSessionData session, EventLogRecord logRecord)
        {
            // Throws InvalidOperationException when the reference is not in the local database, so
            // a record of an unknown reference is not applied.
            var parameterGroup = DatabaseObjectsReader.GetParameterGroup(logRecord.ReferenceGuid, databaseGateway);

            if (parameterGroup.HierarchyType != ParameterGroupHierarchyType.Complex)
                throw new NotSupportedException(parameterGroup.HierarchyType.ToString());

            var converter = new LogUpdateLinkComplexConverter(databaseGateway, session);
            var convertResult = converter.Convert(logRecord);

            var groupId = convertResult.MasterGroupId;

            // This check runs before any session or gateway is built, so a record imported earlier
            // costs no further lookups.
            if (LogRecordAlreadyImported(groupId, logRecord, databaseGateway))
                return;

            // Uses the record's author when the local database knows that user, and otherwise the
            // importing session.
            var updateSession = ClientSessionDataConverter.GetSessionForWrite(session, logRecord.UserGuid, databaseGateway);

            var parameterGroupsGateway = new ParameterGroupsGateway(databaseGateway, updateSession);
            var treeGateway = new ComplexHierarchyReferenceGateway(
                parameterGroupsGateway.GetParameterGroup(groupId, true, true, true), databaseGateway,
                updateSession)
            {
                ObjectActionDateTimeProvider = new CustomValueDateTimeProvider(logRecord.EventTime),
                EventGuidProvider = new CustomValueEventGuidProvider(logRecord.EventGuid)
            };

            // Links holds the single link that the converter built.
            treeGateway.SaveLinks(convertResult.Links, true, true, null);
        }
    }
}
