/*
 * XML description of an object moved to the recycle bin; it adds no data and puts its type name
 * before the base dump.
 */
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [XmlRoot("Object")]
    public class ObjectMoveToRecycleBinXmlDescription : DataLogBaseXmlDescription
    {
	    internal ObjectMoveToRecycleBinXmlDescription()
	    {
		    
	    }
	    
		 
		    public override string GetDump()
	    {
		    var baseDump = base.GetDump();

			return $"Type: {GetType().Name};" + System.Environment.NewLine + "Base dump: " + baseDump;
	    }

	}
}
