/*
 * XML payload of a parameter-update event. It holds two full snapshots of the parameter's
 * properties, before and after the change. Each snapshot is a separate element alongside the base
 * event fields.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [XmlRoot("Reference")]
    public class ReferenceParameterUpdateXmlDescription : StructureLogBaseXmlDescription
    {
        internal ReferenceParameterUpdateXmlDescription()
        {
        }

        /// <summary>
        /// The before-state uses its own element name so it cannot collide with the after-state.
        /// </summary>
        [XmlElement("PreviousParameterProperties")]
        public ParameterPropertiesXml PreviousParameterProperties { get; set; }

        [XmlElement("ParameterProperties")]
        public ParameterPropertiesXml ParameterProperties { get; set; }

        public override string GetDump()
        {
            string baseDump = base.GetDump();
            return $"Type: {GetType().Name};{Environment.NewLine}Base dump: {baseDump}";
        }
    }
}
