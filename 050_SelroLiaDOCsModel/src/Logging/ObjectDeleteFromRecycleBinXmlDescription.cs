/*
 * XML description of an object deleted from the recycle bin; it adds no data and only puts its
 * type name before the base dump.
 */
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [XmlRoot("Object")]
    public class ObjectDeleteFromRecycleBinXmlDescription : DataLogBaseXmlDescription
    {
	    internal ObjectDeleteFromRecycleBinXmlDescription()
	    {
		    
	    }
	    
		 
		    public override string GetDump()
	    {
		    var baseDump = base.GetDump();
			

			return $"Type: {GetType().Name};" + System.Environment.NewLine + "Base dump: " + baseDump;
	    }

	}
}
