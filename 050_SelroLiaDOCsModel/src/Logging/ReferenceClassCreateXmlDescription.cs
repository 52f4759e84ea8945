/*
 * XML payload of a class-creation event in the structure log. It carries the base event fields
 * plus the created class's properties under ClassProperties.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [XmlRoot("Reference")]
    public class ReferenceClassCreateXmlDescription : StructureLogBaseXmlDescription
    {
        internal ReferenceClassCreateXmlDescription()
        {
        }

        [XmlElement("ClassProperties")]
        public ReferenceClassPropertiesXml ReferenceClassProperties { get; set; }
        
        public override string GetDump()
        {
            string baseDump = base.GetDump();
            // Puts the runtime type name before the base dump, for example "Type:
            // ReferenceClassCreateXmlDescription;", then a newline and "Base dump: ...".
            return $"Type: {GetType().Name};{Environment.NewLine}Base dump: {baseDump}";
        }
    }
}
