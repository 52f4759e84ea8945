/*
 * XML payload of an owner-change event, using only the common base fields.
 */
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace SelroLia.DOCs.Model.Logging
{
    [XmlRoot("Object")]
    public class ObjectChangeOwnerXmlDescription : DataLogBaseXmlDescription
    {
        internal ObjectChangeOwnerXmlDescription()
        {
        }
    }
}
