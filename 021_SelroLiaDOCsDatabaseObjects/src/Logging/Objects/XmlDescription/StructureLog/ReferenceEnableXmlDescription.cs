/*
 * Builds the XML record of a reference being enabled. It keeps just the reference Guid and
 * caption, with no properties snapshot, and the action is ENABLE_REFERENCE.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog
{
    [Serializable]
    [XmlRoot( "Reference" )]
    public class ReferenceEnableXMLDescription : StructureLogBaseXMLDescription
    {
        public ReferenceEnableXMLDescription()
        {
            Action = "ENABLE_REFERENCE";
        }

        /// <summary>
        /// After this() sets the action, only the Guid and Name are taken from logReference.
        /// </summary>
        internal ReferenceEnableXMLDescription( StructureLogReference logReference )
            : this()
        {
            ReferenceGuid = logReference.Guid;
            ReferenceCaption = logReference.Name;
        }

        public override String GetDump()
        {
            String baseDump = base.GetDump();
            return $"Type: {GetType().Name};{Environment.NewLine}Base dump: {baseDump}";
        }
    }
}
