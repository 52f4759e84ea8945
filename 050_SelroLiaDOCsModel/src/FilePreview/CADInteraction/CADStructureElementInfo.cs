/*
 * Describes structure elements and their types in a CAD document, both as CADObjectInfo subclasses
 * with fixed subtypes. An element refers to its type and may carry a collection of element values
 * and a collection of linked objects. A type refers to its parent type, which forms the chain that
 * GetHierarchyTypes walks from the type up to its root.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.FilePreview.CADInteraction
{
    /// <summary>
    /// Описывает данные об объекте ЖЦИ
    /// </summary>
    [Serializable]
    public class CADStructureElementInfo : CADObjectInfo
    {      
        /// <summary>
        /// The element type is stored as given, with no null check. The base constructor still
        /// checks the file name and search string.
        /// </summary>
        public CADStructureElementInfo(CADStructureElementTypeInfo structuredElementType, string structureElementSearchString, Guid uid, string documentFileName, string displayName, string objectName, ulong objectId, CADObjectPropertiesInfoCollection propertiesInfoCollection = null)
            : base(documentFileName, structureElementSearchString, CADObjectTypes.StructureElement, displayName, objectName, objectId, propertiesInfoCollection)
        {
            StructureElementType = structuredElementType;
            UID = uid;
        }

        public CADStructureElementTypeInfo StructureElementType { get; private set; }
        public Guid UID { get; private set; }
        /// <summary>
        /// Settable and left null unless a caller assigns it.
        /// </summary>
        public CADElementValueCollection ValueCollection { get; set; }
        public CADLinkedObjectInfoCollection LinkedObjectInfoCollection { get; set; }

        /// <summary>
        /// Returns DisplayName when it is non-empty and ObjectName otherwise, which may itself be
        /// null.
        /// </summary>
        public override string ToString()
        {
            if(!String.IsNullOrEmpty(DisplayName))
                return DisplayName;
            return ObjectName;
        }
    }
    
    /// <summary>
    /// Описывает данные об объекте ЖЦИ
    /// </summary>
    [Serializable]
    public class CADStructureElementTypeInfo : CADObjectInfo
    {
        /// <summary>
        /// Static fields shared by every instance. They are not readonly, so any code can reassign
        /// them.
        /// </summary>
        public static Guid NameGuid = new Guid("a4ea0a05-a6d7-4160-b67c-1bda0828af29");
        public static Guid DescriptionGuid = new Guid("8b862a53-1180-4768-8a65-2c7329dc31ec");
        public static Guid IconGuid = new Guid("15869127-e416-458a-9440-8501bbcf1054");

        /// <summary>
        /// Filled on the first GetHierarchyTypes call and never cleared afterwards.
        /// </summary>
        private List<CADStructureElementTypeInfo> _hierarchyTypes;

public bool IsEnum { get; set; }

        public CADStructureElementTypeInfo(string documentFileName, string elementTypeSearchString, string displayName, string objectName, ulong objectId, CADObjectPropertiesInfoCollection propertiesInfoCollection = null)
            : base(documentFileName, elementTypeSearchString, CADObjectTypes.StructureElementType, displayName, objectName, objectId, propertiesInfoCollection)
        {
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public string SystemName { get; set; }

        public string SystemParentName { get; set; }

        public CADStructureElementTypeInfo ParentElementType { get; set; }

        public Guid UID { get; set; }

        public string Icon { get; set; }

        public bool IsAbstract { get; set; }

        public CADElementTypeValueCollection TypeValueCollection { get; set; }

        public CADMethodInfoCollection MethodInfoCollection { get; set; }

        /// <summary>
        /// Returns this type first and then each ancestor through ParentElementType. For type C
        /// whose parent is B, whose parent is A, the list is C, B, A. The list is built once and
        /// returned as the same instance each time, so a later change to ParentElementType or to
        /// the returned list shows up in every later call as it stands.
        /// </summary>
        public List<CADStructureElementTypeInfo> GetHierarchyTypes()
        {
            if(_hierarchyTypes == null)
            {
                _hierarchyTypes = new List<CADStructureElementTypeInfo>();
                _hierarchyTypes.Add(this);
                CADStructureElementTypeInfo temp = ParentElementType;

                while(temp != null)
                {
                    _hierarchyTypes.Add(temp);
                    temp = temp.ParentElementType;
                }
            }

            return _hierarchyTypes;
        }

        public override string ToString()
        {
            // Formats only Name; a null Name gives an empty string.
            return String.Format("{0}", Name);
        }
    }
}
