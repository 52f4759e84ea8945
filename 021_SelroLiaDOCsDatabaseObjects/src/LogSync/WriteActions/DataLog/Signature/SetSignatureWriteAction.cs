/*
 * Replays a set-signature event by editing the converted signature through EditSignature. It
 * follows the same conversion, duplicate check and fixed time and GUID providers as the other
 * signature actions. A null result is logged with the SignatureAddingError text and is not thrown.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.DateTimeProviders;
using SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.EventGuidProvider;
using SelroLia.DOCs.DatabaseObjects.LogSync.Converters.DataLog.Signatures;
using SelroLia.DOCs.DatabaseObjects.LogSync.Interfaces;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.WriteActions.DataLog.Signature
{
	internal class SetSignatureWriteAction : DataLogBaseWriteActions, ILogRecordWriteToDatabaseAction
	{
		#region ILogRecordWriteToDatabaseAction implementation
		public string ActionName => DataLogActionNames.SetSignature;

		public void Write( DatabaseGateway databaseGateway, ClientSessionData session, EventLogRecord logRecord )
		{
			var converter = new LogSetSignatureConverter( databaseGateway, session );
			var convertResult = converter.Convert( logRecord );

			if( LogRecordAlreadyImported( convertResult.Signature.ReferenceId, logRecord, databaseGateway ) )
				return;

			var signatureGateway = new SignatureGateway( databaseGateway, session )
			{
				ObjectActionDateTimeProvider = new CustomValueDateTimeProvider( logRecord.EventTime ),
				EventGuidProvider = new CustomValueEventGuidProvider( logRecord.EventGuid )
			};

			// A set event maps to EditSignature, not to AddSignature, and the whole converted
			// signature is passed.
			var resultSignature = signatureGateway.EditSignature( convertResult.Signature );

			if( resultSignature == null )
			{
				NLogHelper.Log.Error( string.Format( Texts.SignatureAddingError, convertResult.Signature ) );
			}
		}
		#endregion
	}
}
