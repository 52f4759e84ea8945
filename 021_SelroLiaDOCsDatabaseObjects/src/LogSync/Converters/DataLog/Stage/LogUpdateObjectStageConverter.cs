/*
 * Converts an object-stage update log record into a group id, an object id and a stage id. It uses
 * the XmlHelper overload that takes no cached serializer. The stage GUID is resolved through a
 * SchemeStageGateway built from the base converter's database and session.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.LogSync.ConvertResult.DataLog.Stage;
using SelroLia.DOCs.DatabaseObjects.LogSync.Readers;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.Converters.DataLog.Stage
{
    internal sealed class LogUpdateObjectStageConverter : DataLogBaseConverter
    {
        public LogUpdateObjectStageConverter(DatabaseGateway database, ClientSessionData session)
            : base(database, session)
        {
        }

        public UpdateObjectStageConvertResult Convert(EventLogRecord logRecord)
        {
            var description = XmlHelper.Deserialize<UpdateObjectStageXmlDescription>(logRecord.Description);

            var stageGuid = description.Stage.Guid;

            // The group is resolved first because the object lookup below is scoped by its id.
            var parameterGroupId = ((PrimaryKey) GetParameterGroup(description.Reference.Guid).Key).Id;
            var objectGuid = description.ReferenceObject.Guid;
            var objectId = GetObjectIdActualOrLast(parameterGroupId, objectGuid);


            var schemeStageGateway = new SchemeStageGateway(_database, _session);
            // An empty stage GUID maps to stage id 0 without querying the gateway, while any other
            // GUID is looked up.
            var stageId = stageGuid == Guid.Empty ? 0 : schemeStageGateway.GetStageId(stageGuid);

            return new UpdateObjectStageConvertResult(parameterGroupId, objectId, stageId);
        }
    }
}
