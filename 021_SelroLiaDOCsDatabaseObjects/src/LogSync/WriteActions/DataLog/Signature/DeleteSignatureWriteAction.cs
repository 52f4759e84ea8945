/*
 * Replays a delete-signature event. The record is converted, and it is skipped if its event GUID
 * is already in the data log for the signature's ReferenceId. Otherwise the signature is deleted
 * with the time and event GUID fixed to the record's values. When DeleteSignature returns false,
 * the SignatureDeletingError text is logged and Write returns normally without throwing.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.DateTimeProviders;
using SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.EventGuidProvider;
using SelroLia.DOCs.DatabaseObjects.LogSync.Converters.DataLog.Signatures;
using SelroLia.DOCs.DatabaseObjects.LogSync.Interfaces;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.WriteActions.DataLog.Signature
{
	internal class DeleteSignatureWriteAction : DataLogBaseWriteActions, ILogRecordWriteToDatabaseAction
	{
		#region ILogRecordWriteToDatabaseAction implementation
		public string ActionName => DataLogActionNames.DeleteSignature;

		public void Write( DatabaseGateway databaseGateway, ClientSessionData session, EventLogRecord logRecord )
		{
			var converter = new LogDeleteSignatureConverter( databaseGateway, session );
			var convertResult = converter.Convert( logRecord );

			// ReferenceId serves as the group id for finding the data-log table, and a group
			// without a table throws.
			if( LogRecordAlreadyImported( convertResult.Signature.ReferenceId, logRecord, databaseGateway ) )
				return;

			var signatureGateway = new SignatureGateway( databaseGateway, session )
			{
				ObjectActionDateTimeProvider = new CustomValueDateTimeProvider( logRecord.EventTime ),
				EventGuidProvider = new CustomValueEventGuidProvider( logRecord.EventGuid )
			};

			var result = signatureGateway.DeleteSignature( convertResult.Signature );

			if( !result )
			{
				NLogHelper.Log.Error( string.Format( Texts.SignatureDeletingError, convertResult.Signature ) );
			}
		}
		#endregion
	}
}
