/*
 * Describes an operation by display name, Guid, system name and two flags, and adds a collection
 * of operations that is backed by a HashSet and implements ICollection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Model.FilePreview.CADInteraction
{
    /// <summary>
    /// Информация об операции
    /// </summary>
    [Serializable]
    public class CADMethodInfo
    {
        public string DisplayName { get; set; }

        public Guid ID { get; set; }

        public bool IsAuxiliary { get; set; }

        public bool IsStatic { get; set; }

        public string SystemName { get; set; }
    }

    /// <summary>
    /// Коллекция объектов <see cref="CADMethodInfo"/>
    /// </summary>
    [Serializable]
    public class CADMethodInfoCollection : ICollection<CADMethodInfo>
    {
        /// <summary>
        /// CADMethodInfo has no Equals override, so two descriptors with the same ID are still two
        /// separate entries.
        /// </summary>
        private readonly HashSet<CADMethodInfo> _collection = new HashSet<CADMethodInfo>();

        /// <summary>
        /// Adding the same instance twice keeps one copy and gives no signal.
        /// </summary>
        public void Add(CADMethodInfo item)
        {
            _collection.Add(item);
        }

        public void Clear()
        {
            _collection.Clear();
        }

        public bool Contains(CADMethodInfo item)
        {
            return _collection.Contains(item);
        }

        public void CopyTo(CADMethodInfo[] array, int arrayIndex)
        {
            _collection.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _collection.Count; }
        }

        /// <summary>
        /// Always false, so the collection never refuses a change.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(CADMethodInfo item)
        {
            return _collection.Remove(item);
        }

        /// <summary>
        /// Yields items in the set's unspecified order, not in the order they were added.
        /// </summary>
        public IEnumerator<CADMethodInfo> GetEnumerator()
        {
            return _collection.GetEnumerator();
        }

        /// <summary>
        /// The non-generic enumerator forwards to the typed one, so both give the same sequence.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
