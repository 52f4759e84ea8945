/*
 * Builds a log record for setting a signature, tagged SET_SIGNATURE. It keeps the previous
 * signature and the one that replaced it as two SignaturePropertiesXMLDescription snapshots, built
 * from entities with their types or from SignatureDescription objects.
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
	public class SignatureSetXMLDescription : SignatureBaseXMLDescription
	{
		public SignatureSetXMLDescription() { }

		/// <summary>
		/// Each snapshot runs the version check in SignaturePropertiesXMLDescription, so either
		/// argument pair can make this constructor throw.
		/// </summary>
		public SignatureSetXMLDescription(Signature prevSignature, SignatureType prevSignatureType, Signature signature, SignatureType signatureType)
		{
			PrevSignature = new SignaturePropertiesXMLDescription(prevSignature, prevSignatureType);
			Signature = new SignaturePropertiesXMLDescription(signature, signatureType);
		}

		public SignatureSetXMLDescription(SignatureDescription prevSignatureDescription, SignatureDescription signatureDescription)
		{
			PrevSignature = new SignaturePropertiesXMLDescription(prevSignatureDescription);
			Signature = new SignaturePropertiesXMLDescription(signatureDescription);
		}

		protected override void Init()
		{
			Action = "SET_SIGNATURE";
		}

		/// <summary>
		/// Serialized as a PrevSignature child element of the Object root.
		/// </summary>
		[XmlElement("PrevSignature")]
		public SignaturePropertiesXMLDescription PrevSignature { get; set; }
	}
}
