/*
 * One changed property in a diff, written as the Name, Value and ValuePrevious attributes, so it
 * holds the new and previous values as strings.
 */
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    public class PropertyDiffXmlValue
    {
        internal PropertyDiffXmlValue()
        {
        }

        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Value")]
        public string Value { get; set; }

        [XmlAttribute("ValuePrevious")]
        public string ValuePrevious { get; set; }
    }
}
