/*
 * XML description of a deleted object; it adds no data and only puts its type name before the base
 * dump.
 */
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [XmlRoot("Object")]
    public class ObjectDeleteXmlDescription : DataLogBaseXmlDescription
    {
	    internal ObjectDeleteXmlDescription()
	    {
		    
	    }
	    
		 
		    public override string GetDump()
	    {
		    var baseDump = base.GetDump();
			

			return $"Type: {GetType().Name};" + System.Environment.NewLine + "Base dump: " + baseDump;
	    }

	}
}
