/*
 * XML LinkKey element carrying an id, guid and path as attributes; a path equal to the empty
 * default is omitted.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
    [XmlType("LinkKey")]
    public class ExternalLinkedObject
    {
        [XmlAttribute]
        public int Id { get; set; }

        [XmlAttribute]
        public Guid Guid { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string Path { get; set; }
    }
}
