/*
 * XML payload of a parameter-deletion event. It carries the base event fields plus the removed
 * parameter's properties in a ParameterProperties element.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [XmlRoot("Reference")]
    public class ReferenceParameterDeleteXmlDescription : StructureLogBaseXmlDescription
    {
        internal ReferenceParameterDeleteXmlDescription()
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
