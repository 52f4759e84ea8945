/*
 * XML payload of an access-clearing log event; it adds nothing to the base fields.
 */
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [XmlRoot("Object")]
    public class ClearObjectAccessXmlDescription : DataLogBaseXmlDescription
    {
        internal ClearObjectAccessXmlDescription()
        {
        }
    }
}
