/*
 * Abstract base for signature events that adds the Signature element and places its dump before
 * the base dump, so Signature must be set.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
	public abstract class SignatureBaseXmlDescription : DataLogBaseXmlDescription
	{
		internal SignatureBaseXmlDescription()
		{
		}

		[XmlElement("Signature")]
		public SignaturePropertiesXmlDescription Signature { get; set; }
		
		public override string GetDump()
		{
			var baseDump = base.GetDump();

			return $"Signature: {Signature.GetDump()};" + System.Environment.NewLine + "Base dump: " + baseDump;
		}
	}
}
