/*
 * Replays an update-object-stage event. The converter yields a group, an object and a stage id,
 * and ObjectStagesGateway sets that stage on the single object. The gateway's time and event-GUID
 * providers are fixed to the record's values, so the stored event keeps the original time and
 * GUID.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.DateTimeProviders;
using SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.EventGuidProvider;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.DatabaseObjects.LogSync.Converters.DataLog.Stage;
using SelroLia.DOCs.DatabaseObjects.LogSync.Interfaces;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.WriteActions.DataLog.Stage
{
	internal class UpdateObjectStageWriteAction : DataLogBaseWriteActions, ILogRecordWriteToDatabaseAction
	{
		#region ILogRecordWriteToDatabaseAction implementation

		public string ActionName => DataLogActionNames.UpdateObjectStage;

		public void Write( DatabaseGateway databaseGateway, ClientSessionData session, EventLogRecord logRecord )
		{
			var logUpdateObjectStageConverter = new LogUpdateObjectStageConverter( databaseGateway, session );
			var convertResult = logUpdateObjectStageConverter.Convert( logRecord );

			// Holds one GroupObjects entry with a one-element object list, which is the collection
			// form SetObjectsStage takes.
			var objectsForSetTransitionStage = new List<GroupObjects<int>>
			{
				new GroupObjects<int>( convertResult.GroupId, new List<int> { convertResult.ObjectId } ),
			};

			var objectStagesGateway = new ObjectStagesGateway( databaseGateway, session )
			{
				ObjectActionDateTimeProvider = new CustomValueDateTimeProvider( logRecord.EventTime ),
				EventGuidProvider = new CustomValueEventGuidProvider( logRecord.EventGuid )
			};

			// Passes an empty string as the third argument and TransitionCheckType.None as the
			// check mode.
			objectStagesGateway.SetObjectsStage(
				objectsForSetTransitionStage,
				convertResult.StageId,
				string.Empty,
				Data.Stages.TransitionCheckType.None );
		}

		#endregion
	}
}
