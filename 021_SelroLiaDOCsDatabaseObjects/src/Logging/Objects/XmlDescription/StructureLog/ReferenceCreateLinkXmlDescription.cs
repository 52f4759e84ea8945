/*
 * Builds the XML record of a link being created. It keeps the reference Guid, the caption and a
 * ReferencePropertiesXML snapshot, and the action is CREATE_LINK.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog
{
    [Serializable]
    [XmlRoot( "Reference" )]
    public class ReferenceCreateLinkXMLDescription : StructureLogBaseXMLDescription
    {
        [XmlElement( "ReferenceProperties" )]
        public ReferencePropertiesXML ReferenceProperties { get; set; } = new ReferencePropertiesXML();

        public ReferenceCreateLinkXMLDescription()
        {
            Action = "CREATE_LINK";
        }

        /// <summary>
        /// The same logReference supplies the Guid, the caption and the whole properties snapshot.
        /// It must therefore be non-null and carry its source parameter group.
        /// </summary>
        internal ReferenceCreateLinkXMLDescription( StructureLogReference logReference )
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
