/*
 * Signature description for a new version that also keeps the previous signature. Its dump shows
 * both signatures, so both must be set.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [XmlRoot("Object")]
    public class SignatureCreateNewVersionXmlDescription : SignatureBaseXmlDescription
    {
	    internal SignatureCreateNewVersionXmlDescription()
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
