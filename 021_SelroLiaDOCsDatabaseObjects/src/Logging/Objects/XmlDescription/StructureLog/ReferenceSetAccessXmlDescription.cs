/*
 * Builds the XML record of access rights being set on a reference. It holds the reference Guid and
 * caption with the access object descriptions passed in, under action SET_ACCESS.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog.Access;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog
{
    [Serializable]
    [XmlRoot( "Reference" )]
    public class ReferenceSetAccessXMLDescription : StructureLogBaseXMLDescription
    {
        /// <summary>
        /// Get-only but pre-created. XmlSerializer fills such a list by adding to the existing
        /// instance, and the constructor adds to it the same way.
        /// </summary>
        [XmlElement( "AccessObjects" )]
        public List<AccessObjectXmlDescription> AccessObjects { get; } = new List<AccessObjectXmlDescription>();

        public ReferenceSetAccessXMLDescription()
        {
            Action = "SET_ACCESS";
        }

        internal ReferenceSetAccessXMLDescription( StructureLogReference logReference, IReadOnlyCollection<AccessObjectXmlDescription> accessObjects )
            : this()
        {
            ReferenceGuid = logReference.Guid;
            ReferenceCaption = logReference.Name;
            // Copies the items into this record's own list. A null accessObjects makes AddRange
            // throw.
            AccessObjects.AddRange( accessObjects );
        }

        public override String GetDump()
        {
            String baseDump = base.GetDump();
            return $"Type: {GetType().Name};{Environment.NewLine}Base dump: {baseDump}";
        }
    }
}
