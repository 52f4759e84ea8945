/*
 * Replays an add-signature event. The converter builds the signature from the record, and the
 * duplicate check uses the signature's ReferenceId as the group. The signature gateway then adds
 * the signature with its time and event GUID fixed to the record's values. A null result is logged
 * as an error instead of being thrown, so Write returns normally and the next record can be
 * processed.
 */
using System;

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
	internal class AddSignatureWriteAction : DataLogBaseWriteActions, ILogRecordWriteToDatabaseAction
	{
		#region ILogRecordWriteToDatabaseAction implementation
		public string ActionName => DataLogActionNames.AddSignature;

		public void Write( DatabaseGateway databaseGateway, ClientSessionData session, EventLogRecord logRecord )
		{
			var converter = new LogAddSignatureConverter( databaseGateway, session );
			var convertResult = converter.Convert( logRecord );

			if( LogRecordAlreadyImported( convertResult.Signature.ReferenceId, logRecord, databaseGateway ) )
				return;

			// This gateway runs under the caller's session, not under a session derived from the
			// record's UserGuid.
			var signatureGateway = new SignatureGateway( databaseGateway, session )
			{
				ObjectActionDateTimeProvider = new CustomValueDateTimeProvider( logRecord.EventTime ),
				EventGuidProvider = new CustomValueEventGuidProvider( logRecord.EventGuid )
			};

			var addedSignature = signatureGateway.AddSignature( convertResult.Signature );

			if( addedSignature == null )
			{
				NLogHelper.Log.Error( string.Format( Texts.SignatureAddingError, convertResult.Signature ) );
			}
		}
		#endregion
	}
}
