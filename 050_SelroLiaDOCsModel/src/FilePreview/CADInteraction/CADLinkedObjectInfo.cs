/*
 * Holds a plain record that ties a link descriptor to the search string, group type and type
 * system name of the object on the other side of the link. It also holds a mutable collection of
 * such records. The collection wraps a HashSet, so adding an item already present is silently
 * ignored and the enumeration order is unspecified.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Model.FilePreview.CADInteraction
{
    /// <summary>
    /// Описывает данные об объекте ЖЦИ, участвующем в связи другого объекта
    /// </summary>
    [Serializable]
    public class CADLinkedObjectInfo
    {
        public CADLinkDescriptorInfo LinkDescriptor { get; set; }
        public string LinkedObjectSearchString { get; set; }
        public CADObjectTypes LinkedObjectGroupType { get; set; }
        public string LinkedObjectTypeSystemName { get; set; }
    }

    /// <summary>
    /// Коллекция объектов <see cref="CADLinkedObjectInfo"/>
    /// </summary>
    [Serializable]
    public class CADLinkedObjectInfoCollection : ICollection<CADLinkedObjectInfo>
    {
        /// <summary>
        /// CADLinkedObjectInfo has no Equals override, so the set compares by reference. Two
        /// records with identical fields both stay in it.
        /// </summary>
        private readonly HashSet<CADLinkedObjectInfo> _collection = new HashSet<CADLinkedObjectInfo>();

        /// <summary>
        /// Returns nothing, so a caller cannot tell whether an item already present was dropped.
        /// </summary>
        public void Add(CADLinkedObjectInfo item)
        {
            _collection.Add(item);
        }

        public void Clear()
        {
            _collection.Clear();
        }

        public bool Contains(CADLinkedObjectInfo item)
        {
            return _collection.Contains(item);
        }

        public void CopyTo(CADLinkedObjectInfo[] array, int arrayIndex)
        {
            _collection.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _collection.Count; }
        }

        public bool IsReadOnly
        {
            // Always reports writable, and Add, Remove and Clear all change the set directly.
            get { return false; }
        }

        public bool Remove(CADLinkedObjectInfo item)
        {
            return _collection.Remove(item);
        }

        /// <summary>
        /// Enumerates in the set's order, which is not the order in which items were added.
        /// </summary>
        public IEnumerator<CADLinkedObjectInfo> GetEnumerator()
        {
            return _collection.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
