/*
 * Writes one signature as a "Signature" object. Key and TypeId are always written, and State and
 * Actual are written in every mode. The flags computed in WriteSignatures gate the rest. withUsers
 * adds Date, UserId, Resolution, DigitalSignature and SignedParameters. withAccess adds
 * WorkflowId, OnBehalfOf and CredentialId. The gated fields are interleaved in a fixed order, with
 * the two elements last.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common.TextSerializers;

namespace SelroLia.DOCs.DatabaseObjects.Export.Objects
{
	internal static class SignatureSerializer
	{
		public static void Serialize( TextDataWriter writer, Signature signature, bool withUsers, bool withAccess )
		{
			writer.WriteStartObject( "Signature" );
			writer.WriteForcedAttribute( nameof( Signature.Key    ), signature.Key    );
			writer.WriteForcedAttribute( nameof( Signature.TypeId ), signature.TypeId );

			if( withUsers )
			{
				writer.WriteAttribute( nameof( Signature.Date   ), signature.Date   );
				writer.WriteAttribute( nameof( Signature.UserId ), signature.UserId );
			}

			writer.WriteAttribute( nameof( Signature.State ), signature.State, SignatureState.None );

			if( withAccess )
				writer.WriteAttribute( nameof( Signature.WorkflowId ), signature.WorkflowId );

			if( withUsers )
				writer.WriteAttribute( nameof( Signature.Resolution ), signature.Resolution );

			writer.WriteAttribute( nameof( Signature.Actual ), signature.Actual );

			if( withAccess )
			{
				writer.WriteAttribute( nameof( Signature.OnBehalfOf   ), signature.OnBehalfOf   );
				writer.WriteAttribute( nameof( Signature.CredentialId ), signature.CredentialId );
			}

			if( withUsers )
			{
				// The two elements come after all attributes, and only when user data is sent.
				writer.WriteElement( nameof( Signature.DigitalSignature ), signature.DigitalSignature );
				writer.WriteElement( nameof( Signature.SignedParameters ), signature.SignedParameters );
			}

			writer.WriteEndObject();
		}
	}
}
