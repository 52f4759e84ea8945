/*
 * Base for named elements identified by a GUID; Name and Guid serialize as XML attributes, and
 * ToString shows both.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [System.Diagnostics.DebuggerDisplay("GuidNameElement: Name={Name}; Guid={Guid}")]
    public abstract class GuidNameElement
    {
        protected internal GuidNameElement()
        { }

        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Guid")]
        public Guid Guid { get; set; }

        public override string ToString()
        {
            return string.Format("Name: '{0}'; Guid: {1}", Name, Guid);
        }
    }
}
