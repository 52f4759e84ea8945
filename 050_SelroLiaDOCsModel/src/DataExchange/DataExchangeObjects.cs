/*
 * Holds the objects of a data exchange file and the hierarchy links between them, and finds an
 * object by its integer id. Both lists are filled internally through GetObjects and
 * GetHierarchyLinks and exposed to callers as read-only views. Lookup by id goes through a map
 * built from the object list on the first GetObject call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeObjects : DataExchangeReferenceHeader
    {
        /// <summary>
        /// Built on the first GetObject call and never rebuilt, so objects added to _objects after
        /// that call are not found by id.
        /// </summary>
        private Dictionary<int, DataExchangeObject> _objectsIdMap;
        private readonly List<DataExchangeObject> _objects = new List<DataExchangeObject>();
        private readonly List<DataExchangeHierarchyLink> _hierarchyLinks = new List<DataExchangeHierarchyLink>();

        internal DataExchangeObjects(DataExchangeFile file)
            : base(file)
        {
            this.Objects = _objects.AsReadOnly();
            this.HierarchyLinks = _hierarchyLinks.AsReadOnly();
        }

        public ReadOnlyCollection<DataExchangeObject> Objects { get; }

        public ReadOnlyCollection<DataExchangeHierarchyLink> HierarchyLinks { get; }

        public DataExchangeObject GetObject(int objectId)
        {
            // Returns null for an id with no object rather than throwing.
            return (_objectsIdMap ?? (_objectsIdMap = CreateObjectsIdMap())).TryGetValue(objectId, out DataExchangeObject result) ? result : null;
        }

        private Dictionary<int, DataExchangeObject> CreateObjectsIdMap()
        {
            Dictionary<int, DataExchangeObject> map = new Dictionary<int, DataExchangeObject>(_objects.Count);

            foreach (DataExchangeObject i in _objects)
            {
                // Uses the indexer, so duplicate ids keep the last object; two objects with Id 7
                // make GetObject(7) return the second.
                map[i.Id] = i;
            }

            return map;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<DataExchangeObject> GetObjects()
        {
            return _objects;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<DataExchangeHierarchyLink> GetHierarchyLinks()
        {
            return _hierarchyLinks;
        }
    }
}
