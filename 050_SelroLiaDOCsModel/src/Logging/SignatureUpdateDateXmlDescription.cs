/*
 * Description of a signature date change that holds the previous signature. Its dump shows both
 * the current and previous signatures, so both must be set.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [XmlRoot("Object")]
    public class SignatureUpdateDateXmlDescription : SignatureBaseXmlDescription
    {
	    internal SignatureUpdateDateXmlDescription()
	    {
		    
	    }

	    [XmlElement("PrevSignature")]
		public SignaturePropertiesXmlDescription PrevSignature { get; set; }
		
	    public override string GetDump()
	    {
		    var baseDump = base.GetDump();

			return $"Signature: {Signature.GetDump()}; PrevSignature: {PrevSignature.GetDump()}" + System.Environment.NewLine + "Base dump: " + baseDump;
	    }

	}
}
