/*
 * Shared base for link-event payloads: it adds the linked child object, as a ChildObject element,
 * to the common event fields.
 */
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [XmlRoot("Object")]
    public abstract class DataLogLinkBaseXmlDescription : DataLogBaseXmlDescription
    {
        internal DataLogLinkBaseXmlDescription()
        {
        }

        [XmlElement("ChildObject")]
        public ReferenceObjectElement ChildObject { get; set; }
    }
}
