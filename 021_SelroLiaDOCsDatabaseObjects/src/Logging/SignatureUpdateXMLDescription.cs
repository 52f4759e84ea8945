/*
 * Builds a log record for an updated signature, tagged UPDATE_SIGNATURE, pairing a snapshot of the
 * signature before the update with one after it. The pair comes from Signature entities with their
 * types or from SignatureDescription objects. Either way, SignaturePropertiesXMLDescription
 * queries the database for object versions.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.Database;
using static SelroLia.DOCs.DatabaseObjects.Logging.Readers.UsersReader;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	[Serializable]
	[XmlRoot("Object")]
	public class SignatureUpdateXMLDescription : SignatureBaseXMLDescription
	{
		public SignatureUpdateXMLDescription() { }

		public SignatureUpdateXMLDescription(Signature prevSignature, SignatureType prevSignatureType, Signature signature, SignatureType signatureType)
		{
			PrevSignature = new SignaturePropertiesXMLDescription(prevSignature, prevSignatureType);
			Signature = new SignaturePropertiesXMLDescription(signature, signatureType);
		}
		public SignatureUpdateXMLDescription(SignatureDescription prevSignatureDescription, SignatureDescription signatureDescription)
		{
			PrevSignature = new SignaturePropertiesXMLDescription(prevSignatureDescription);
			Signature = new SignaturePropertiesXMLDescription(signatureDescription);
		}

		/// <summary>
		/// Serialized as the PrevSignature element; the after-update snapshot goes in the inherited
		/// Signature property.
		/// </summary>
		[XmlElement("PrevSignature")]
		public SignaturePropertiesXMLDescription PrevSignature { get; set; }

		protected override void Init()
		{
			Action = "UPDATE_SIGNATURE";
		}
		public override string GetDump()
		{
			// The base dump is computed first but appended last, after the new and previous
			// signature dumps.
			string parentDump = base.GetDump();
			return "Signature: " + Signature.GetDump() + "; PrevSignature: " + PrevSignature.GetDump() + Environment.NewLine + "Base dump: " + parentDump;
		}
	}
}
