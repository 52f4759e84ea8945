/*
 * Builds the XML record of a new reference. It holds the reference Guid and caption plus a
 * ReferencePropertiesXML snapshot of its settings, and the action is CREATE_REFERENCE.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog
{
    [Serializable]
    [XmlRoot( "Reference" )]
    public class ReferenceCreateXMLDescription : StructureLogBaseXMLDescription
    {
        [XmlElement( "ReferenceProperties" )]
        public ReferencePropertiesXML ReferenceProperties { get; set; } = new ReferencePropertiesXML();

        public ReferenceCreateXMLDescription()
        {
            Action = "CREATE_REFERENCE";
        }

        internal ReferenceCreateXMLDescription( StructureLogReference logReference )
            : this()
        {
            ReferenceGuid = logReference.Guid;
            ReferenceCaption = logReference.Name;
            ReferenceProperties = new ReferencePropertiesXML( logReference );
        }

        /// <summary>
        /// For example, the text begins "Type: ReferenceCreateXMLDescription;", then a line break,
        /// then "Base dump: " and the base dump.
        /// </summary>
        public override String GetDump()
        {
            String baseDump = base.GetDump();
            return $"Type: {GetType().Name};{Environment.NewLine}Base dump: {baseDump}";
        }
    }
}
