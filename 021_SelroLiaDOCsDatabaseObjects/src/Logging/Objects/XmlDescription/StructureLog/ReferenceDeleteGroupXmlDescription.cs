/*
 * Builds the XML record of a group being deleted from a reference. It holds the reference Guid and
 * caption plus a ReferencePropertiesXML snapshot of the group, and the action is DELETE_GROUP.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog
{
    [Serializable]
    [XmlRoot( "Reference" )]
    public class ReferenceDeleteGroupXMLDescription : StructureLogBaseXMLDescription
    {
        [XmlElement( "ReferenceProperties" )]
        public ReferencePropertiesXML ReferenceProperties { get; set; } = new ReferencePropertiesXML();

        public ReferenceDeleteGroupXMLDescription()
        {
            Action = "DELETE_GROUP";
        }

        /// <summary>
        /// this() runs first and sets Action. Then Guid, caption and the snapshot are all read from
        /// logReference, which must not be null.
        /// </summary>
        internal ReferenceDeleteGroupXMLDescription( StructureLogReference logReference )
            : this()
        {
            ReferenceGuid = logReference.Guid;
            ReferenceCaption = logReference.Name;
            ReferenceProperties = new ReferencePropertiesXML( logReference );
        }

        public override String GetDump()
        {
            String baseDump = base.GetDump();
            return $"Type: {GetType().Name};{Environment.NewLine}Base dump: {baseDump}";
        }
    }
}
