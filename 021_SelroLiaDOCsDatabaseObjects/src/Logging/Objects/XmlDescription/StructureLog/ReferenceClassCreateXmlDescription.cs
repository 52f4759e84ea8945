/*
 * Builds the XML record of a reference class being created. It holds the reference Guid and
 * caption plus a full property snapshot of the class, and GetDump gives a text form of the record
 * for diagnostics.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog
{
    [Serializable]
    [XmlRoot( "Reference" )]
    public class ReferenceClassCreateXMLDescription : StructureLogBaseXMLDescription
    {
        [XmlElement( "ClassProperties" )]
        public ReferenceClassPropertiesXML ReferenceClassProperties { get; set; } = new ReferenceClassPropertiesXML();

        public ReferenceClassCreateXMLDescription()
        {
            Action = "CREATE_CLASS";
        }

        /// <summary>
        /// Chains to this() first, so Action is already CREATE_CLASS before the fields are set.
        /// Both arguments must be non-null, because their members are read without checks.
        /// </summary>
        internal ReferenceClassCreateXMLDescription( StructureLogReference logReference, StructureLogReferenceClass referenceClass )
            : this()
        {
            ReferenceGuid = logReference.Guid;
            ReferenceCaption = logReference.Name;
            ReferenceClassProperties = new ReferenceClassPropertiesXML( referenceClass );
        }

        public override String GetDump()
        {
            String baseDump = base.GetDump();
            return $"Type: {GetType().Name};{Environment.NewLine}Base dump: {baseDump}";
        }
    }
}
