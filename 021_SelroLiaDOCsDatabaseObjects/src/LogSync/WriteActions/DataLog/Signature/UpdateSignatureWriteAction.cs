/*
 * Replays an update-signature event. The converter returns the previous and the current signature.
 * The previous signature's ReferenceId selects the data-log table for the duplicate check, and the
 * current signature is written through EditSignature with the time and event GUID fixed to the
 * record's values.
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
	internal class UpdateSignatureWriteAction : DataLogBaseWriteActions, ILogRecordWriteToDatabaseAction
	{
		#region ILogRecordWriteToDatabaseAction implementation
		public string ActionName => DataLogActionNames.UpdateSignature;

		public void Write( DatabaseGateway databaseGateway, ClientSessionData session, EventLogRecord logRecord )
		{
			var converter = new LogUpdateSignatureConverter( databaseGateway, session );
			var convertResult = converter.Convert( logRecord );

			// The group for the check comes from PreviousSignature, while the data written comes
			// from CurrentSignature.
			if( LogRecordAlreadyImported( convertResult.PreviousSignature.ReferenceId, logRecord, databaseGateway ) )
				return;

			var signatureGateway = new SignatureGateway( databaseGateway, session )
			{
				ObjectActionDateTimeProvider = new CustomValueDateTimeProvider( logRecord.EventTime ),
				EventGuidProvider = new CustomValueEventGuidProvider( logRecord.EventGuid )
			};

			var resultSignature = signatureGateway.EditSignature( convertResult.CurrentSignature );

			if( resultSignature == null )
			{
				// Logs the current signature, which is the one that was passed to EditSignature.
				NLogHelper.Log.Error( string.Format( Texts.SignatureAddingError, convertResult.CurrentSignature ) );
			}
		}
		#endregion
	}
}
