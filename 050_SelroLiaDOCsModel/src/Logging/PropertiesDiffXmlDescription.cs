/*
 * XML container for property changes, written as a Properties element with one Property child per
 * PropertyDiffXmlValue.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    public class PropertiesDiffXmlDescription
    {
        internal PropertiesDiffXmlDescription()
        {
        }

        [XmlArray("Properties")]
        [XmlArrayItem(ElementName = "Property")]
        public List<PropertyDiffXmlValue> Values { get; set; }
    }
}
