/*
 * Builds a log record for a signature that is replaced by a new version. It holds a snapshot of
 * the previous signature and one of the new signature, each a SignaturePropertiesXMLDescription,
 * under an Object root with the NEW_VERSION_SIGNATURE action.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.Database;
using static SelroLia.DOCs.DatabaseObjects.Logging.Readers.UsersReader;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	[Serializable]
	[XmlRoot("Object")]
	public class SignatureCreateNewVersionXMLDescription : SignatureBaseXMLDescription
	{
		public SignatureCreateNewVersionXMLDescription() { }

		/// <summary>
		/// Building each snapshot queries the database to check the signed object version, so this
		/// constructor can throw when a signature belongs to an outdated object version.
		/// </summary>
		public SignatureCreateNewVersionXMLDescription(Signature prevSignature, SignatureType prevSignatureType, Signature signature, SignatureType signatureType)
		{
			PrevSignature = new SignaturePropertiesXMLDescription(prevSignature, prevSignatureType);
			Signature = new SignaturePropertiesXMLDescription(signature, signatureType);
		}

		public SignatureCreateNewVersionXMLDescription(SignatureDescription prevSignatureDescription, SignatureDescription signatureDescription)
		{
			PrevSignature = new SignaturePropertiesXMLDescription(prevSignatureDescription);
			Signature = new SignaturePropertiesXMLDescription(signatureDescription);
		}

		[XmlElement("PrevSignature")]
		public SignaturePropertiesXMLDescription PrevSignature { get; set; }

		protected override void Init()
		{
			Action = "NEW_VERSION_SIGNATURE";
		}
		public override string GetDump()
		{
			string parentDump = base.GetDump();
			// Writes the new signature's dump first, then the previous one, then the inherited
			// dump on its own line.
			return "Signature: " + Signature.GetDump() + "; PrevSignature: " + PrevSignature.GetDump() + Environment.NewLine + "Base dump: " + parentDump;
		}
	}
}
