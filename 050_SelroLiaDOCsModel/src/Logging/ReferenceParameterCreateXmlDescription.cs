/*
 * XML payload of a parameter-creation event. It carries the base event fields plus the new
 * parameter's properties in a ParameterProperties element.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [XmlRoot("Reference")]
    public class ReferenceParameterCreateXmlDescription : StructureLogBaseXmlDescription
    {
        internal ReferenceParameterCreateXmlDescription()
        {
        }

        [XmlElement("ParameterProperties")]
        public ParameterPropertiesXml ParameterProperties { get; set; }

        public override string GetDump()
        {
            string baseDump = base.GetDump();
            // Puts the runtime type name before the base dump.
            return $"Type: {GetType().Name};{Environment.NewLine}Base dump: {baseDump}";
        }
    }
}
