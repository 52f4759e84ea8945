/*
 * XML description of a created object, with its parameter values and links as child arrays added
 * on top of the shared data-log base.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
	[System.Serializable]
    [XmlRoot("Object")]
    public class ObjectCreateXmlDescription : DataLogBaseXmlDescription
    {
	    internal ObjectCreateXmlDescription()
	    {
		    
	    }

		[XmlArray("Parameters")]
	    [XmlArrayItem(ElementName = "Parameter")]
	    public List<LogParameterValueXml> Parameters { get; set; }

		[XmlArray("Links")]
	    [XmlArrayItem(ElementName = "Link")]
	    public List<LogLinkXml> Links { get; set; }

	    public override string GetDump()
	    {
		    var baseDump = base.GetDump();
			// Select on a null list throws, so both Parameters and Links must be set; entry dumps
			// are joined with newlines before the base dump is appended.
			var paramsStr =  string.Join(System.Environment.NewLine, Parameters.Select(p => p.GetDump()));
			var linksStr =  string.Join(System.Environment.NewLine, Links.Select(p => p.GetDump()));

			return $"Type: {GetType().Name};" + $"Parameters: {paramsStr}" + $"Links: {linksStr}" + System.Environment.NewLine + "Base dump: " + baseDump;
	    }

	}
}
