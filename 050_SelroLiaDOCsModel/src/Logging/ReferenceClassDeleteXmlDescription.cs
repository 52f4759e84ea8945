/*
 * XML payload of a class-deletion event in the structure log. It carries the base event fields
 * plus the deleted class's properties under ClassProperties.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [XmlRoot("Reference")]
    public class ReferenceClassDeleteXmlDescription : StructureLogBaseXmlDescription
    {
        internal ReferenceClassDeleteXmlDescription()
        {
        }

        [XmlElement("ClassProperties")]
        public ReferenceClassPropertiesXml ReferenceClassProperties { get; set; }

        public override string GetDump()
        {
            string baseDump = base.GetDump();
            // Puts the runtime type name before the base dump, so the dump names the concrete
            // event type.
            return $"Type: {GetType().Name};{Environment.NewLine}Base dump: {baseDump}";
        }
    }
}
