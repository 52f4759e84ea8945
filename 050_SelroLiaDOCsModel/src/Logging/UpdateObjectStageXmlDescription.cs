/*
 * Stage-update object description that adds no members to the data-log base.
 */
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [XmlRoot("Object")]
    public class UpdateObjectStageXmlDescription : DataLogBaseXmlDescription
    {
	    internal UpdateObjectStageXmlDescription()
	    {
		    
	    }

	}
}
