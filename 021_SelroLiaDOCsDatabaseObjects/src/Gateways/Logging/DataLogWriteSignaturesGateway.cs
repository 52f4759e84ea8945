/*
 * Writes data-log entries for changes to the signatures on a reference object. Each public method
 * first checks the parameter group's LogData flag and does nothing when it is off. Otherwise it
 * builds a fresh log context and loads a description of the object named by the signature's
 * ObjectId. It then resolves the signature type, plus the previous type for two-signature changes,
 * and hands everything to DataLoggerSignatures. The session, database and time and event-id
 * providers come from the base Gateway.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.DatabaseObjects.Logging.Readers;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging
{
	/// <summary>
	/// Built from an existing gateway, which goes to the base constructor; the parameter group
	/// decides whether anything is logged and supplies the key that object descriptions are read
	/// against.
	/// </summary>
	internal class DataLogWriteSignaturesGateway : Gateway
	{
		private readonly ParameterGroup _parameterGroup;

		public DataLogWriteSignaturesGateway( Gateway gateway, ParameterGroup parameterGroup )
			: base( gateway )
		{
			_parameterGroup = parameterGroup;
		}

		/// <summary>
		/// Logs one added signature: its type is found by wrapping TypeId in a GuidKey and asking a
		/// SignatureTypeGateway built on this gateway.
		/// </summary>
		public void LogAddSignature( Signature signature )
		{
			if ( !_parameterGroup.LogData )
				return;

			DataLogContext logContext = CreateDataLogContext();
			ReferenceObjectDescription objDescription = GetObjectDescription( signature.ObjectId );
			var signatureType = new SignatureTypeGateway( this ).GetSignatureType( new GuidKey( signature.TypeId ) );
			new DataLoggerSignatures().LogAddSignature( logContext, objDescription, signature, signatureType );
		}

		/// <summary>
		/// For two-signature changes only the new signature's ObjectId picks the object
		/// description; the previous signature supplies only its own type.
		/// </summary>
		public void LogUpdateSignature( Signature prevSignature, Signature signature )
		{
			if ( !_parameterGroup.LogData )
				return;

			DataLogContext logContext = CreateDataLogContext();
			ReferenceObjectDescription objDescription = GetObjectDescription( signature.ObjectId );
			// One SignatureTypeGateway serves both lookups; the previous type is resolved
			// separately because the two signatures may carry different TypeIds.
			var gateway = new SignatureTypeGateway( this );
			var signatureType = gateway.GetSignatureType( new GuidKey( signature.TypeId ) );
			var prevSignatureType = gateway.GetSignatureType( new GuidKey( prevSignature.TypeId ) );

			new DataLoggerSignatures().LogUpdateSignature( logContext, objDescription, prevSignature, prevSignatureType, signature, signatureType );
		}

		/// <summary>
		/// Same steps as LogAddSignature, passed to the delete entry of the logger.
		/// </summary>
		public void LogDeleteSignature( Signature signature )
		{
			if ( !_parameterGroup.LogData )
				return;

			DataLogContext logContext = CreateDataLogContext();
			ReferenceObjectDescription objDescription = GetObjectDescription( signature.ObjectId );
			var signatureType = new SignatureTypeGateway( this ).GetSignatureType( new GuidKey( signature.TypeId ) );

			new DataLoggerSignatures().LogDeleteSignature( logContext, objDescription, signature, signatureType );
		}

		/// <summary>
		/// Follows the same two-type pattern as LogUpdateSignature, passed to the logger's set
		/// entry.
		/// </summary>
		public void LogSetSignature( Signature prevSignature, Signature signature )
		{
			if ( !_parameterGroup.LogData )
				return;

			DataLogContext logContext = CreateDataLogContext();
			ReferenceObjectDescription objDescription = GetObjectDescription( signature.ObjectId );
			var gateway = new SignatureTypeGateway( this );
			var signatureType = gateway.GetSignatureType( new GuidKey( signature.TypeId ) );
			var prevSignatureType = gateway.GetSignatureType( new GuidKey( prevSignature.TypeId ) );

			new DataLoggerSignatures().LogDSetSignature( logContext, objDescription, prevSignature, prevSignatureType, signature, signatureType );
		}

		/// <summary>
		/// Follows the same two-type pattern; the logger receives both signatures so it can record
		/// the date change.
		/// </summary>
		public void LogSignatureUpdateDate( Signature prevSignature, Signature signature )
		{
			if ( !_parameterGroup.LogData )
				return;

			DataLogContext logContext = CreateDataLogContext();
			ReferenceObjectDescription objDescription = GetObjectDescription( signature.ObjectId );
			var gateway = new SignatureTypeGateway( this );
			var signatureType = gateway.GetSignatureType( new GuidKey( signature.TypeId ) );
			var prevSignatureType = gateway.GetSignatureType( new GuidKey( prevSignature.TypeId ) );

			new DataLoggerSignatures().LogSignatureUpdateDate( logContext, objDescription, prevSignature, prevSignatureType, signature, signatureType );
		}

		/// <summary>
		/// Follows the same two-type pattern, with the prior signature standing for the version the
		/// new one follows.
		/// </summary>
		public void LogCreateSignatureNewVersion( Signature prevSignature, Signature signature )
		{
			if ( !_parameterGroup.LogData )
				return;

			DataLogContext logContext = CreateDataLogContext();
			ReferenceObjectDescription objDescription = GetObjectDescription( signature.ObjectId );
			var gateway = new SignatureTypeGateway( this );
			var signatureType = gateway.GetSignatureType( new GuidKey( signature.TypeId ) );
			var prevSignatureType = gateway.GetSignatureType( new GuidKey( prevSignature.TypeId ) );

			new DataLoggerSignatures().LogCreateSignatureNewVersion( logContext, objDescription, prevSignature, prevSignatureType, signature, signatureType );
		}

		/// <summary>
		/// A new context for each call: the parameter group wrapped for data logging, an empty log
		/// class object in place of a query, the session, and the base gateway's action-time and
		/// event-guid providers.
		/// </summary>
		private DataLogContext CreateDataLogContext()
		{
			var paramGroup = new DataLogParameterGroup( _parameterGroup );
			var query = LogClassObject.Empty;
			var session = new LogSession( Session );

			return new DataLogContext( paramGroup, query, session, ObjectActionDateTimeProvider, EventGuidProvider );
		}

		/// <summary>
		/// The parameter group's key must be a PrimaryKey, or the cast throws InvalidCastException;
		/// its Id is what the reader reads the object against.
		/// </summary>
		private ReferenceObjectDescription GetObjectDescription( int objectid )
		{
			return new ReferenceObjectDescriptionReader( this.Database, Session, ((PrimaryKey)_parameterGroup.Key).Id )
			{
				// Only the default parameter is loaded for the object description.
				LoadOnlyDefaultParameter = true
			}.GetReferenceObject( objectid, 0 );
		}
	}
}
