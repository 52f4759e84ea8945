/*
 * Describes one link as a CAD object whose subtype is always StructureElementLinkDescriptor, and
 * adds link names and a Guid as freely settable properties.
 */
using System;

namespace SelroLia.DOCs.Model.FilePreview.CADInteraction
{
    /// <summary>
    /// Описывает данные об текущей связи ЖЦИ
    /// </summary>
    [Serializable]
    public class CADLinkDescriptorInfo : CADObjectInfo
    {
        /// <summary>
        /// The base constructor checks the file name and search string, so a null, empty or
        /// whitespace value throws ArgumentException.
        /// </summary>
        public CADLinkDescriptorInfo(string documentFileName, string searchString, string displayName, string objectName, ulong objectId, CADObjectPropertiesInfoCollection propertiesInfoCollection = null)
            : base(documentFileName, searchString, CADObjectTypes.StructureElementLinkDescriptor, displayName, objectName, objectId, propertiesInfoCollection)
        {
        }

        public string LinkBackName { get; set; }

        public string LinkName { get; set; }

        public string LinkSystemName { get; set; }
        
        public Guid UID { get; set; }

        public override string ToString()
        {
            // Uses DisplayName when LinkName is null or empty, and puts LinkSystemName in brackets
            // after the chosen name.
            return String.Format("Связь '{0}' [{1}]", !String.IsNullOrEmpty(LinkName) ? LinkName : DisplayName, LinkSystemName);
        }
    }
}
