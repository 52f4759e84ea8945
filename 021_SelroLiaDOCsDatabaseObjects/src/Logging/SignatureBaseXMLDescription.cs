/*
 * Base for signature data-log nodes. It holds the signature properties as a Signature XML element
 * and puts their dump in front of the base dump.
 */
using System;


using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers.XML;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	[Serializable]
	public abstract class SignatureBaseXMLDescription : DataLogBaseXMLDescription
	{
		[System.Xml.Serialization.XmlElement("Signature")]
		public SignaturePropertiesXMLDescription Signature
		{
			get;
			set;
		}

		public override string GetDump()
		{
			string baseDump = base.GetDump();

			// Signature's own GetDump is called directly, so Signature must be set before this
			// runs.
			return "Signature: " + this.Signature.GetDump() + ";" +
				Environment.NewLine + "Base dump: " + baseDump;
		}
	}
}
