/*
 * Pairs an integer code with a GUID, both written as XML attributes named Id and Guid when
 * serialized.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [System.Diagnostics.DebuggerDisplay("GuidKeyElement: Id={Id}; Guid={Guid}")]
    public class GuidKeyElement
    {
        internal GuidKeyElement()
        { }

        internal GuidKeyElement(int id, Guid guid)
        {
            Id = id;
            Guid = guid;
        }

        [XmlAttribute("Id")]
        public int Id { get; set; }

        [XmlAttribute("Guid")]
        public Guid Guid { get; set; }

        public override string ToString()
        {
            // Example: Id 5 gives "Id: '5'; Guid: " followed by the GUID in its default format.
            return string.Format("Id: '{0}'; Guid: {1}", Id, Guid);
        }
    }
}
