/*
 * Signature-deleted description; all of its data comes from the signature base.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [XmlRoot("Object")]
    public class SignatureDeleteXmlDescription : SignatureBaseXmlDescription
    {
	    internal SignatureDeleteXmlDescription()
	    {
		    
	    }

	}
}
