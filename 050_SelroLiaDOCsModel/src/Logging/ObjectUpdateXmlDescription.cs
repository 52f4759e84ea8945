/*
 * XML description of an updated object whose parameters are LogParameterUpdatedValueXml, so each
 * one carries its old value alongside the links.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [XmlRoot("Object")]
    public class ObjectUpdateXmlDescription : DataLogBaseXmlDescription
    {
	    internal ObjectUpdateXmlDescription()
	    {
		    
	    }
	    
		[XmlArray("Parameters")]
	    [XmlArrayItem(ElementName = "Parameter")]
	    public List<LogParameterUpdatedValueXml> Parameters { get; set; }

		[XmlArray("Links")]
	    [XmlArrayItem(ElementName = "Link")]
	    public List<LogLinkXml> Links { get; set; }


	    public override string GetDump()
	    {
		    var baseDump = base.GetDump();
			// Uses the same dump layout as the create description, and both lists must be non-null
			// because Select throws on null.
			var paramsStr =  string.Join(System.Environment.NewLine, Parameters.Select(p => p.GetDump()));
			var linksStr =  string.Join(System.Environment.NewLine, Links.Select(p => p.GetDump()));

			return $"Type: {GetType().Name};" + $"Parameters: {paramsStr}" + $"Links: {linksStr}" + System.Environment.NewLine + "Base dump: " + baseDump;
	    }

	}
}
