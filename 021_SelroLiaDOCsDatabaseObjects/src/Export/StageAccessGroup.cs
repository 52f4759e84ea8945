/*
 * XML shape pairing a stage id with an access group guid and an optional user guid.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
    public class StageAccessGroup
    {
        [XmlAttribute]
        public int StageId { get; set; }

        [XmlAttribute]
        public Guid AccessGroupGuid { get; set; }

        [XmlAttribute]
        public Guid UserGuid { get; set; }
        /// <summary>
        /// Follows the XmlSerializer ShouldSerialize convention, so UserGuid is omitted when it
        /// equals Guid.Empty.
        /// </summary>
        public bool ShouldSerializeUserGuid() => UserGuid != Guid.Empty;
    }
}
