/*
 * Builds the XML record of a group being created in a reference. It holds the reference Guid and
 * caption plus a ReferencePropertiesXML snapshot of its settings, under the shared Reference root
 * with action CREATE_GROUP.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog
{
    [Serializable]
    [XmlRoot( "Reference" )]
    public class ReferenceCreateGroupXMLDescription : StructureLogBaseXMLDescription
    {
        /// <summary>
        /// Defaulted so that a record built by the parameterless constructor still has a snapshot
        /// object to serialize.
        /// </summary>
        [XmlElement( "ReferenceProperties" )]
        public ReferencePropertiesXML ReferenceProperties { get; set; } = new ReferencePropertiesXML();

        public ReferenceCreateGroupXMLDescription()
        {
            Action = "CREATE_GROUP";
        }

        internal ReferenceCreateGroupXMLDescription( StructureLogReference logReference )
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
