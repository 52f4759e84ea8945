/*
 * Builds the XML record of a reference class being deleted. It holds the reference Guid and
 * caption plus a snapshot of the deleted class's properties, under action DELETE_CLASS.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog
{
    [Serializable]
    [XmlRoot( "Reference" )]
    public class ReferenceClassDeleteXMLDescription : StructureLogBaseXMLDescription
    {
        [XmlElement( "ClassProperties" )]
        public ReferenceClassPropertiesXML ReferenceClassProperties { get; set; } = new ReferenceClassPropertiesXML();

        public ReferenceClassDeleteXMLDescription()
        {
            Action = "DELETE_CLASS";
        }

        internal ReferenceClassDeleteXMLDescription( StructureLogReference logReference, StructureLogReferenceClass referenceClass ) : this()
        {
            ReferenceGuid = logReference.Guid;
            ReferenceCaption = logReference.Name;
            ReferenceClassProperties = new ReferenceClassPropertiesXML( referenceClass );
        }

        /// <summary>
        /// For example, the dump starts with "Type: ReferenceClassDeleteXMLDescription;", followed
        /// by a new line and "Base dump: " with the base class dump.
        /// </summary>
        public override String GetDump()
        {
            String baseDump = base.GetDump();
            return $"Type: {GetType().Name};{Environment.NewLine}Base dump: {baseDump}";
        }
    }
}
