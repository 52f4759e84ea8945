/*
 * Holds the top-level objects of a complex hierarchy in a list, plus a map from Guid to list
 * position. This lets Contains and IndexOf work by lookup instead of by scanning. Methods that
 * change the list do so under _lock and keep every map entry equal to its object's current index.
 * OnLoad merges the loaded objects by Guid, replacing known objects in place and appending new
 * ones, then rebuilds the map. Clear keeps only objects whose base object is partial. Reads such
 * as Contains, IndexOf, GetObject and GetObjects take no lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    internal class RootObjectComplexHierarchyLoader : ObjectComplexHierarchyLoaderBase
    {
        /// <summary>
        /// Maps each object's Guid to its position in _rootObjects. Every change to the list must
        /// update it.
        /// </summary>
        private readonly Dictionary<Guid, int> _keyIndexMap = new Dictionary<Guid, int>();
        private readonly List<ReferenceObject> _rootObjects = new List<ReferenceObject>();
        private readonly object _lock = new object();

        public RootObjectComplexHierarchyLoader(ReferenceObject @object, LoadSettingsFilter filter) : base(@object, filter)
        {
        }

        public override int CountLoaded => _rootObjects.Count;

        /// <summary>
        /// Matching is by Guid, so a different instance with the same Guid counts as contained.
        /// </summary>
        public override bool Contains(ReferenceObject item) => _keyIndexMap.ContainsKey(item.Guid);
        public override void Clear()
        {
            base.Clear();
            lock (_lock)
            {
                if (_rootObjects.Count is 0)
                {
                    return;
                }

                // Objects whose base object is partial stay in the list after being cleared and
                // get new indices. For example, [A, B(partial), C] becomes [B] with B→0.
                var overridedPartialObjects = new List<ReferenceObject>();
                foreach (var ro in _rootObjects)
                {
                    ClearObject(ro);
                    if (ro._baseObject.ObjectInfo.Partial)
                    {
                        overridedPartialObjects.Add(ro);
                    }
                }

                _rootObjects.Clear();
                _rootObjects.Capacity = overridedPartialObjects.Count;
                _rootObjects.AddRange(overridedPartialObjects);
                _keyIndexMap.Clear();
                AddToKeyIndexMap(overridedPartialObjects);
            }
        }

        public override void CopyTo(ObjectLoaderBase target)
        {
            // Copies happen only from a loaded loader into another
            // RootObjectComplexHierarchyLoader; in any other case nothing happens. Each object is
            // copied into the target's reference.
            if (State is not LoadState.Loaded || target is not RootObjectComplexHierarchyLoader)
            {
                return;
            }

            var newItems = _rootObjects.Select(x =>
                x.CopyTo(target.Object.Reference, ReferenceObject.CopyToOptions.None, null))
                .ToList();

            target.SetObjects(newItems);
        }

        public override void CopyTo(Array array, int arrayIndex) => ((System.Collections.ICollection)_rootObjects).CopyTo(array, arrayIndex);

        public override void Replace(ReferenceObject oldObject, ReferenceObject newObject)
        {
            lock (_lock)
            {
                // The new object takes the old object's slot, and the map moves from the old Guid
                // to the new one at the same index.
                var index = IndexOf(oldObject);
                if (index >= 0)
                {
                    _ = _keyIndexMap.Remove(oldObject.Guid);
                    _rootObjects[index] = newObject;
                    _keyIndexMap[newObject.Guid] = index;
                }
            }
        }

        public override ReferenceObject GetObject(int index)
        {
            // An index at or past the end returns null instead of throwing.
            if (index >= _rootObjects.Count)
            {
                return null;
            }

            return _rootObjects[index];
        }

        public override int IndexOf(ReferenceObject item)
        {
            if (!_keyIndexMap.TryGetValue(item.Guid, out var index))
            {
                return -1;
            }

            return index;
        }

        public override void AddObject(ReferenceObject ro)
        {
            lock (_lock)
            {
                _rootObjects.Add(ro);
                _keyIndexMap[ro.Guid] = _rootObjects.Count - 1;
            }
        }

        public override bool RemoveObject(ReferenceObject ro)
        {
            lock (_lock)
            {
                // Так как порядок объектов может меняться, сдвигаем индексы у всех объектов, находящихся за удаленным индексом
                if (_keyIndexMap.TryGetValue(ro.Guid, out var indexStart))
                {
                    _rootObjects.RemoveAt(indexStart);
                    _keyIndexMap.Remove(ro.Guid);
                    // Every object after the removed one shifts down by one, so its index is
                    // rewritten. For example, removing A from [A, B, C] leaves B→0 and C→1.
                    for (var i = indexStart; i < _rootObjects.Count; i++)
                    {
                        _keyIndexMap[_rootObjects[i].Guid] = i;
                    }

                    return true;
                }

                // Returns false when the object was not found.
                return false;
            }
        }
        protected internal override int InheritanceLevel => 1;

        protected override void OnLoad(LoadSettings loadSettings, List<ConvertedLinkDataObject> links)
        {
            IEnumerable<ConvertedLinkDataObject> roObjects = links.Where(l => l.Object != null);

            // Так как сервер мог вернуть объекты не в тот порядок, как мы ожидаем, расставляем объекты по их Guid'ам.
            // Разбираем ответ сервера

            lock (_lock)
            {
                foreach (var linkObjectPair in roObjects)
                {
                    var ro = linkObjectPair.Object;
                    // A reloaded object with a known Guid replaces the old instance and keeps its
                    // position, so server order does not change the list order.
                    if (_keyIndexMap.TryGetValue(ro.Guid, out var existsObjectIndex))
                    {
                        _rootObjects[existsObjectIndex] = ro;
                    }
                    else
                    {
                        existsObjectIndex = _rootObjects.Count;
                        _rootObjects.Add(ro);
                        _keyIndexMap[ro.Guid] = existsObjectIndex;
                    }

                    // The hook runs for each loaded pair while the lock is held.
                    ProcessConvertLinkDataLoading(loadSettings, linkObjectPair);
                }

                // The map is rebuilt from the list. Dictionary.Add throws if the list holds two
                // objects with the same Guid.
                _keyIndexMap.Clear();
                AddToKeyIndexMap(_rootObjects);
            }
        }

        protected virtual void ProcessConvertLinkDataLoading(LoadSettings loadSettings,
            ConvertedLinkDataObject linkData)
        {
        }

        /// <summary>
        /// Loading is synchronous here, and the returned ValueTask is already complete.
        /// </summary>
        protected override ValueTask OnLoadAsync(LoadSettings loadSettings, List<ConvertedLinkDataObject> links, CancellationToken token)
        {
            OnLoad(loadSettings, links);
            return default;
        }

        protected override bool IsRoot => true;

        public override List<ReferenceObject> GetObjects(bool notNull = false)
        {
            // Returns the internal list itself, so changes made by the caller bypass the map and
            // the lock. The notNull argument is ignored.
            return _rootObjects;
        }

        public override void SetObjects(List<ReferenceObject> objects)
        {
            lock (_lock)
            {
                _keyIndexMap.Clear();
                _rootObjects.Clear();
                // A null list empties the loader and calls base.Clear, and State is not set to
                // Loaded. A non-null list, including an empty one, marks the loader as loaded.
                _rootObjects.Capacity = objects?.Count ?? 0;
                if (objects is null)
                {
                    base.Clear();
                    return;
                }

                _rootObjects.AddRange(objects);
                AddToKeyIndexMap(objects);
                State = LoadState.Loaded;
            }
        }

        /// <summary>
        /// Expects an empty map, because Add throws on a Guid that is already present. Each index
        /// equals the object's position in the given list.
        /// </summary>
        private void AddToKeyIndexMap(List<ReferenceObject> objects)
        {
            for (var i = 0; i < objects.Count; i++)
            {
                _keyIndexMap.Add(objects[i].Guid, i);
            }
        }
    }
}
