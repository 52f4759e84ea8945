/*
 * Builds a log record for a deleted signature, tagged DELETE_SIGNATURE. It holds one snapshot of
 * the removed signature, taken either from the Signature entity with its type or from a
 * SignatureDescription.
 */
using System.Xml.Serialization;
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.Database;
using static SelroLia.DOCs.DatabaseObjects.Logging.Readers.UsersReader;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	[Serializable]
	[XmlRoot("Object")]
	public class SignatureDeleteXMLDescription : SignatureBaseXMLDescription
	{
		public SignatureDeleteXMLDescription() { }
		/// <summary>
		/// Unlike the set and update records, this one keeps a single snapshot and has no
		/// PrevSignature.
		/// </summary>
		public SignatureDeleteXMLDescription(Signature signature, SignatureType signatureType)
		{
			Signature = new SignaturePropertiesXMLDescription(signature, signatureType);
		}

		public SignatureDeleteXMLDescription(SignatureDescription signatureDescription)
		{
			Signature = new SignaturePropertiesXMLDescription(signatureDescription);
		}

		protected override void Init()
		{
			Action = "DELETE_SIGNATURE";
		}
	}
}
