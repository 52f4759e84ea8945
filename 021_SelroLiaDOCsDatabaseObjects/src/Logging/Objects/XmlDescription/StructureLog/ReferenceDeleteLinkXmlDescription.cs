/*
 * Builds the XML record of a link being deleted. It keeps the reference Guid and caption and a
 * ReferencePropertiesXML snapshot of its settings, and the action is DELETE_LINK.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog
{
    [Serializable]
    [XmlRoot( "Reference" )]
    public class ReferenceDeleteLinkXMLDescription : StructureLogBaseXMLDescription
    {
        /// <summary>
        /// Written as a ReferenceProperties element inside the Reference root. The initializer
        /// keeps it non-null for records made by the parameterless constructor.
        /// </summary>
        [XmlElement( "ReferenceProperties" )]
        public ReferencePropertiesXML ReferenceProperties { get; set; } = new ReferencePropertiesXML();

        public ReferenceDeleteLinkXMLDescription()
        {
            Action = "DELETE_LINK";
        }

        internal ReferenceDeleteLinkXMLDescription( StructureLogReference logReference )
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
