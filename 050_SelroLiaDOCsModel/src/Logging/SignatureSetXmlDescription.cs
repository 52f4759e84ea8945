/*
 * Signature-set description that also holds the previous signature; it keeps the base dump, so
 * PrevSignature does not appear in the dump.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [XmlRoot("Object")]
    public class SignatureSetXmlDescription : SignatureBaseXmlDescription
    {
	    internal SignatureSetXmlDescription()
	    {
		    
	    }

	    [XmlElement("PrevSignature")]
		public SignaturePropertiesXmlDescription PrevSignature { get; set; }

	}
}
