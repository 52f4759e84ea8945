/*
 * XML payload of a class-update event. It carries the base event fields plus a ClassPropertiesDiff
 * element listing each changed property with its new and previous value.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [XmlRoot("Reference")]
    public class ReferenceClassUpdateXmlDescription : StructureLogBaseXmlDescription
    {
        internal ReferenceClassUpdateXmlDescription()
        {
        }

        [XmlElement("ClassPropertiesDiff")]
        public PropertiesDiffXmlDescription ClassPropertiesDiff { get; set; }

        public override string GetDump()
        {
            string baseDump = base.GetDump();
            // Puts the runtime type name before the base dump.
            return $"Type: {GetType().Name};{Environment.NewLine}Base dump: {baseDump}";
        }
    }
}
