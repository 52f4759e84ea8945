/*
 * Replays a delete-from-recycle-bin event. The converter turns the record into a group and object
 * id, the record is skipped if its event GUID is already in that group's data log, and otherwise
 * the object's recycle-bin entry is emptied. The desktop gateway runs under a session derived from
 * the record's UserGuid. Its time and event-GUID providers are fixed to the record's values, so
 * the resulting log entry keeps the original event time and GUID.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.DateTimeProviders;
using SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.EventGuidProvider;
using SelroLia.DOCs.DatabaseObjects.LogSync.Converters;
using SelroLia.DOCs.DatabaseObjects.LogSync.Converters.DataLog.RecycleBin;
using SelroLia.DOCs.DatabaseObjects.LogSync.Interfaces;
using SelroLia.DOCs.DatabaseObjects.LogSync.Readers;
using SelroLia.DOCs.DatabaseObjects.Logging;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.WriteActions.DataLog.RecycleBin
{
	internal class DeleteFromRecycleBinWriteAction : DataLogBaseWriteActions, ILogRecordWriteToDatabaseAction
	{
		#region ILogRecordWriteToDatabaseAction implementation

		public string ActionName => DataLogActionNames.DeleteFromRecycleBin;

		public void Write( DatabaseGateway databaseGateway, ClientSessionData session, EventLogRecord logRecord )
		{
			var logDeleteFromRecycleBinConverter = new LogDeleteFromRecycleBinConverter( databaseGateway, session );
			var convertResult = logDeleteFromRecycleBinConverter.Convert( logRecord );

			var groupId = convertResult.GroupId;
			var objectId = convertResult.ObjectId;

			// The duplicate check has to follow conversion because the group id it needs comes
			// from the converter.
			if( LogRecordAlreadyImported( groupId, logRecord, databaseGateway ) )
				return;

			// The converter uses the caller's session, and only the emptying itself runs as the
			// record's user.
			var sessionForWrite = ClientSessionDataConverter.GetSessionForWrite( session, logRecord.UserGuid, databaseGateway );
			var packetOperation = BuildPacketOperation( groupId, objectId );

			var desktopGateway = new DesktopGateway( databaseGateway, sessionForWrite )
			{
				ObjectActionDateTimeProvider = new CustomValueDateTimeProvider( logRecord.EventTime ),
				EventGuidProvider = new CustomValueEventGuidProvider( logRecord.EventGuid )
			};

			desktopGateway.EmptyRecycleBin( packetOperation );
		}

		#endregion
	}
}
