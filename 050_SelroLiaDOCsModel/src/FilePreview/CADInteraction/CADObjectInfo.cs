/*
 * Base description of one object in a CAD document: the file it belongs to, a search string that
 * locates it, its subtype, names and numeric id, and a private collection of properties.
 * Subclasses fix the subtype by passing it to this constructor.
 */
using System;
using System.Linq;

namespace SelroLia.DOCs.Model.FilePreview.CADInteraction
{
    /// <summary>
    /// Описывает данные об объекте ЖЦИ
    /// </summary>
    [Serializable]
    public class CADObjectInfo
    {
        /// <summary>
        /// Throws ArgumentException, named after the parameter, when documentFileName or
        /// selectedObjectSearchString is null, empty or whitespace. displayName and objectName are
        /// not checked.
        /// </summary>
        public CADObjectInfo(string documentFileName, string selectedObjectSearchString, CADObjectTypes subType, string displayName, string objectName, ulong objectId, CADObjectPropertiesInfoCollection propertiesInfoCollection = null)
        {
            if(String.IsNullOrWhiteSpace(documentFileName))
            {
                throw new ArgumentException("documentFileName");
            }

            if(String.IsNullOrWhiteSpace(selectedObjectSearchString))
            {
                throw new ArgumentException("selectedObjectSearchString");
            }

            DocumentFileName = documentFileName;
            SearchString = selectedObjectSearchString;
            PropertiesInfoCollection = propertiesInfoCollection;
            // A null collection is replaced with an empty one, so Properties never works on null.
            if(PropertiesInfoCollection == null)
                PropertiesInfoCollection = new CADObjectPropertiesInfoCollection();
            SubType = subType;
            DisplayName = displayName;
            ObjectId = objectId;
            ObjectName = objectName;
        }

        public ulong ObjectId { get; private set; }
        public string DocumentFileName { get; private set; }
        public string DisplayName { get; private set; }
        public string ObjectName { get; private set; }
        public string SearchString { get; private set; }
        public CADObjectTypes SubType { get; private set; }
        public bool HasTable { get; set; }
        public bool Visible { get; set; }
        /// <summary>
        /// Private and set only in the constructor, so properties can enter only there.
        /// </summary>
        private CADObjectPropertiesInfoCollection PropertiesInfoCollection { get; set; }
        /// <summary>
        /// Calls ToArray on the private collection on every read.
        /// </summary>
        public CADObjectPropertyInfo[] Properties { get { return PropertiesInfoCollection.ToArray(); } }

        public override string ToString()
        {
            // Joins four fields with CRLF line breaks and leaves out ObjectId, ObjectName and the
            // flags.
            return String.Format("DocumentFileName: {0}\r\nDisplayName: {1}\r\nSearchString: {2}\r\nSubType: {3}", DocumentFileName, DisplayName, SearchString, SubType);
        }
    }
}
