using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
    /// <summary>
    /// Names of the objects an import reports on (references, unresolved links, denied rights),
    /// each kept under its unique id with what the import does to it. Enumerates name and import
    /// type in the order the objects were added.
    /// </summary>
    public class ObjectNameCollection : IEnumerable<KeyValuePair<string, ReferenceImportType>>
    {
        private readonly Dictionary<Guid, KeyValuePair<string, ReferenceImportType>> _items = new Dictionary<Guid, KeyValuePair<string, ReferenceImportType>>();
        private readonly List<Guid> _order = new List<Guid>();

        public int Count => _items.Count;

        public bool IsEmpty => _items.Count == 0;

        /// <summary>
        /// Adding an id again replaces its name and type; its place in the order is kept.
        /// </summary>
        public void Add(Guid key, string name, ReferenceImportType importType)
        {
            if (!_items.ContainsKey(key))
                _order.Add(key);

            _items[key] = new KeyValuePair<string, ReferenceImportType>(name, importType);
        }

        /// <summary>
        /// Changes the import type of an object already in the collection; an unknown id is ignored.
        /// </summary>
        public void SetType(Guid key, ReferenceImportType importType)
        {
            if (_items.TryGetValue(key, out var item))
                _items[key] = new KeyValuePair<string, ReferenceImportType>(item.Key, importType);
        }

        public bool Remove(Guid key)
        {
            if (!_items.Remove(key))
                return false;

            _order.Remove(key);
            return true;
        }

        public IEnumerable<string> GetNames() => this.Select(item => item.Key);

        public IEnumerator<KeyValuePair<string, ReferenceImportType>> GetEnumerator() => _order.Select(key => _items[key]).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
