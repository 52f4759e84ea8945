/*
 * Holds a set of IDependency objects, indexed by master task Guid and by slave task Guid and split
 * further by dependency type, so lookups for one task don't scan every item. A snapshot per item
 * records the master, slave and type it is currently indexed under, plus an insertion counter.
 * When a dependency raises ParameterChanged, the snapshot locates its old index entries so they
 * can be replaced. Mutations run under WriterLock.Lock and queries under ReaderLock.Lock on one
 * ReaderWriterLock. Results are turned into arrays or a single value before the lock scope ends.
 */
namespace SelroLia.DOCs.Model.ProjectManagement
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using Common.Extensions;

    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Model.Types;
    using SelroLia.DOCs.Utils;

    public class DependenciesCollection
    {
        /// <summary>
        /// The single handler subscribed to each added dependency and unsubscribed when it is
        /// removed; it re-indexes the sender.
        /// </summary>
        private readonly ParameterChangedEventHandler _dependencyParameterChangedHandler;
        private readonly ReaderWriterLock _lock = new ReaderWriterLock();

        /// <summary>
        /// Maps a task Guid to the dependencies whose MasterTask is that Guid. _slaveTaskIndex does
        /// the same keyed by SlaveTask.
        /// </summary>
        private readonly DependencyLinkIndex _masterTaskIndex = new DependencyLinkIndex();
        private readonly DependencyLinkIndex _slaveTaskIndex = new DependencyLinkIndex();
        /// <summary>
        /// Keys are the members of the collection. Each value is the snapshot of the fields the
        /// item is indexed under, which may lag the live object until UpdateSnapshot runs.
        /// </summary>
        private readonly Dictionary<IDependency, DependencySnapshot> _items = new Dictionary<IDependency, DependencySnapshot>();

        /// <summary>
        /// Grows by one per added item, so each snapshot's Index reflects insertion order.
        /// </summary>
        private ulong _currentIndex;

        public DependenciesCollection()
        {
            _dependencyParameterChangedHandler = Dependency_ParameterChanged;
        }

        #region Indexing

        /// <summary>
        /// Two-level index: task Guid, then dependency type, then a list of dependencies. Empty
        /// buckets are removed on the way out, so a Guid with no remaining dependencies has no
        /// entry.
        /// </summary>
        private class DependencyLinkIndex
        {
            private readonly Dictionary<Guid, DependencyLinkTypeIndex> _items = new Dictionary<Guid, DependencyLinkTypeIndex>();

            private class DependencyLinkTypeIndex
            {
                /// <summary>
                /// Number of non-empty type buckets; the outer index uses zero to drop the Guid
                /// entry.
                /// </summary>
                public int Count => _items.Count;

                private readonly Dictionary<DependencyType, List<IDependency>> _items = new Dictionary<DependencyType, List<IDependency>>();

                public void Add(DependencyType type, IDependency item)
                {
                    _items.GetOrAdd(type, () => new List<IDependency>()).Add(item);
                }

                public IEnumerable<IDependency> Get(DependencyType[] allowedTypes)
                {
                    // A null type filter means all types and returns every bucket. A given array
                    // returns only the listed types' buckets, with types that have no bucket
                    // contributing nothing.
                    return allowedTypes is null ? _items.Values.SelectMany(x => x) : allowedTypes.SelectMany(GetForType);
                }

                private IEnumerable<IDependency> GetForType(DependencyType type)
                {
                    return _items.TryGetValue(type, out List<IDependency> items)
                               ? items
                               : Enumerable.Empty<IDependency>();
                }

                public void Remove(DependencyType type, IDependency item)
                {
                    if (!_items.TryGetValue(type, out List<IDependency> items))
                    {
                        return;
                    }

                    // Removing an item not in the list does nothing, which is how removal under
                    // defaults from a fresh snapshot is tolerated.
                    items.Remove(item);

                    if (items.Count == 0)
                    {
                        _items.Remove(type);
                    }
                }
            }

            public void Add(Guid linkItem, DependencyType type, IDependency item)
            {
                _items.GetOrAdd(linkItem, () => new DependencyLinkTypeIndex()).Add(type, item);
            }

            public IEnumerable<IDependency> Get(Guid linkItem, DependencyType[] allowedTypes)
            {
                return _items.TryGetValue(linkItem, out DependencyLinkTypeIndex items)
                           ? items.Get(allowedTypes)
                           : Enumerable.Empty<IDependency>();
            }

            public void Remove(Guid linkItem, DependencyType type, IDependency item)
            {
                if (!_items.TryGetValue(linkItem, out DependencyLinkTypeIndex items))
                {
                    return;
                }

                items.Remove(type, item);

                if (items.Count == 0)
                {
                    _items.Remove(linkItem);
                }
            }

            public void Clear()
            {
                _items.Clear();
            }
        }
        
        #endregion

        #region Internal helpers

        private class DependencySnapshot
        {
            /// <summary>
            /// Lower value means older item
            /// </summary>
            public ulong Index { get; }

            public DependencySnapshot(ulong index)
            {
                Index = index;
            }

            public Guid MasterTask { get; set; }
            public Guid SlaveTask { get; set; }
            public DependencyType Type { get; set; }
        }

        private void UpdateSnapshot(IDependency dependency)
        {
            // Returns early when the dependency isn't in the collection or its master, slave and
            // type still match what it was indexed under. Other parameter changes therefore leave
            // the indexes untouched.
            if (!_items.TryGetValue(dependency, out DependencySnapshot snapshot) ||
                snapshot.MasterTask == dependency.MasterTask &&
                snapshot.SlaveTask == dependency.SlaveTask &&
                snapshot.Type == dependency.Type)
            {
                return;
            }

            // The old entries must be removed using the snapshot's values, not the live ones,
            // because the live fields already hold the new values.
            _masterTaskIndex.Remove(snapshot.MasterTask, snapshot.Type, dependency);
            _slaveTaskIndex.Remove(snapshot.SlaveTask, snapshot.Type, dependency);

            snapshot.MasterTask = dependency.MasterTask;
            snapshot.SlaveTask = dependency.SlaveTask;
            snapshot.Type = dependency.Type;

            _masterTaskIndex.Add(snapshot.MasterTask, snapshot.Type, dependency);
            _slaveTaskIndex.Add(snapshot.SlaveTask, snapshot.Type, dependency);
        }
        
        #endregion

        #region Adding and removing

        public void Add(IDependency dependency)
        {
            using (WriterLock.Lock(_lock))
            {
                AddInternal(dependency);
            }
        }

        public void AddRange(IEnumerable<IDependency> dependencies)
        {
            using (WriterLock.Lock(_lock))
            {
                dependencies.ForEach(AddInternal);
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a dependency that is already present, before the handler is
        /// subscribed, so one item is never subscribed twice. In AddRange, items added before the
        /// failing one stay added.
        /// </summary>
        private void AddInternal(IDependency dependency)
        {
            _items.Add(dependency, new DependencySnapshot(_currentIndex));
            _currentIndex++;
            dependency.ParameterChanged += _dependencyParameterChangedHandler;

            // A fresh snapshot holds default Guids and type, so this call normally finds a
            // difference and places the dependency into both indexes.
            UpdateSnapshot(dependency);
        }

        /// <summary>
        /// Runs on the raising thread and takes the writer lock itself, since it is not called
        /// through Add or Remove.
        /// </summary>
        private void Dependency_ParameterChanged(object sender, ParameterChangedEventArgs args)
        {
            if (sender is IDependency dependency)
            {
                using (WriterLock.Lock(_lock))
                {
                    UpdateSnapshot(dependency);
                }
            }
        }

        public void Remove(IDependency dependency)
        {
            using (WriterLock.Lock(_lock))
            {
                RemoveImpl(dependency);
            }
        }

        public void RemoveWhere(Func<IDependency, bool> predicate)
        {
            using (WriterLock.Lock(_lock))
            {
                // Keys are copied with ToArray first because RemoveImpl changes _items, and
                // changing a Dictionary while enumerating it throws.
                _items.Keys.Where(predicate).ToArray().ForEach(RemoveImpl);
            }
        }

        private void RemoveImpl(IDependency dependency)
        {
            // Unknown dependencies are ignored, so removing twice is harmless.
            if (!_items.TryGetValue(dependency, out DependencySnapshot snapshot))
            {
                return;
            }

            _masterTaskIndex.Remove(snapshot.MasterTask, snapshot.Type, dependency);
            _slaveTaskIndex.Remove(snapshot.SlaveTask, snapshot.Type, dependency);

            _items.Remove(dependency);

            dependency.ParameterChanged -= _dependencyParameterChangedHandler;
        }

        public void Clear()
        {
            using (WriterLock.Lock(_lock))
            {
                // Goes through RemoveImpl rather than clearing the dictionaries so each
                // dependency's ParameterChanged handler is detached.
                _items.Keys.ToArray().ForEach(RemoveImpl);
            }
        }
        
        #endregion

        #region Quering

        public bool Contains(IDependency dependency)
        {
            return Contains(dependency.MasterTask, dependency.SlaveTask, dependency.Type);
        }

        public bool Contains(Guid master, Guid slave, DependencyType type)
        {
            using (ReaderLock.Lock(_lock))
            {
                // Guid.Empty is turned into null, meaning that side isn't looked up. The predicate
                // then still requires an exact match, so an empty master with slave S finds only
                // S's dependencies whose MasterTask is Guid.Empty. Any runs inside the lock, so
                // the lazy query completes before the lock is released.
                return WhereImpl(ConvertGuid(master), ConvertGuid(slave), MasterAndSlaveTaskOperator.And, new[] { type }, x => x.MasterTask == master && x.SlaveTask == slave, false).Any();
            }
        }

        private Guid? ConvertGuid(Guid guid)
        {
            return guid == default ? (Guid?)null : guid;
        }

        private static readonly DependencyType[] _allTypes = AdvancedEnumsExtensions.EnumHelper<DependencyType>.AllValues;

        public IEnumerable<IDependency> Where(Func<IDependency, bool> predicate, bool order = false)
        {
            using (ReaderLock.Lock(_lock))
            {
                // ToArray forces the lazy query while the read lock is held; returning the bare
                // enumerable would read the dictionaries after release.
                return WhereImpl(null, null, MasterAndSlaveTaskOperator.Or, null, predicate, order).ToArray();
            }
        }

        public enum MasterAndSlaveTaskOperator
        {
            Or,
            And
        }

        public IEnumerable<IDependency> Where(Guid? masterTask, Guid? slaveTask, DependencyType? type, MasterAndSlaveTaskOperator msOperator = MasterAndSlaveTaskOperator.Or, Func<IDependency, bool> predicate = null, bool order = false)
        {
            using (ReaderLock.Lock(_lock))
            {
                return WhereImpl(masterTask, slaveTask, msOperator, type is null ? null : new[] { type.Value }, predicate, order).ToArray();
            }
        }

        public IEnumerable<IDependency> Where(Func<DependencyType, bool> typePredicate, Func<IDependency, bool> predicate = null, bool order = false)
        {
            return Where(null, null, MasterAndSlaveTaskOperator.Or, typePredicate, predicate, order);
        }

        public IEnumerable<IDependency> Where(Guid? masterTask, Guid? slaveTask, MasterAndSlaveTaskOperator msOperator = MasterAndSlaveTaskOperator.Or, Func<DependencyType, bool> typePredicate = null, Func<IDependency, bool> predicate = null, bool order = false)
        {
            // A null typePredicate keeps every type.
            var types = _allTypes.Where(typePredicate ?? (_ => true)).ToArray();
            
            // When the predicate keeps every type, the filter is dropped to null so lookups take
            // whole buckets instead of looping per type.
            if (types.Length == _allTypes.Length)
            {
                types = null;
            }

            using (ReaderLock.Lock(_lock))
            {
                return WhereImpl(masterTask, slaveTask, msOperator, types, predicate, order).ToArray();
            }
        }

        private IEnumerable<IDependency> WhereImpl(Guid? masterTask, Guid? slaveTask, MasterAndSlaveTaskOperator msOperator, DependencyType[] type, Func<IDependency, bool> predicate, bool useOrdering)
        {
            // A null Guid means no lookup on that side, contributing an empty sequence.
            var master =
                masterTask is null
                    ? Enumerable.Empty<IDependency>()
                    : _masterTaskIndex.Get(masterTask.Value, type);
            var slave =
                slaveTask is null
                    ? Enumerable.Empty<IDependency>()
                    : _slaveTaskIndex.Get(slaveTask.Value, type);

            IEnumerable<IDependency> collection;
            // Without any task Guid, the query scans all items and filters by type through a
            // HashSet, or keeps all when the type filter is null.
            if (masterTask is null && slaveTask is null)
            {
                var typeSet = type?.ToHashSet();
                
                collection = _items.Keys.Where(x => typeSet?.Contains(x.Type) ?? true);
            }
            else
            {
                if (!(masterTask is null) && !(slaveTask is null))
                {
                    switch (msOperator)
                    {
                        case MasterAndSlaveTaskOperator.Or:
                            // A dependency can sit in both lists, for example master X and slave Y
                            // when querying X and Y, so Distinct keeps one copy.
                            collection = master.Concat(slave).Distinct();
                            break;

                        case MasterAndSlaveTaskOperator.And:
                            // And keeps only dependencies found in both lookups, that is with this
                            // master and this slave.
                            collection = master.Intersect(slave);
                            break;

                        default:
                            throw new ArgumentOutOfRangeException(nameof(msOperator), msOperator, null);
                    }
                }
                else
                {
                    // Only one side is non-null here, so concatenating with the empty side just
                    // yields that side's lookup.
                    collection = master.Concat(slave);
                }
            }

            collection = collection.Where(predicate ?? (_ => true));

            if (useOrdering)
            {
                // Sorts by insertion counter. For example, A, B and C added in that order have
                // Index 0, 1 and 2 and come back as A, B, C whatever the index buckets order is.
                collection = collection.OrderBy(x => _items[x].Index);
            }

            return collection;
        }

        public IDependency FirstOrDefault(Guid? master, Guid? slave, Func<IDependency, bool> predicate = null)
        {
            using (ReaderLock.Lock(_lock))
            {
                // Always uses And and insertion ordering, so with both Guids it returns the
                // earliest-added matching link. A null Guid drops that side, as in WhereImpl.
                return WhereImpl(master, slave, MasterAndSlaveTaskOperator.And, null, predicate, true).FirstOrDefault();
            }
        }

        public List<IDependency> ToList()
        {
            using (ReaderLock.Lock(_lock))
            {
                // A copy taken under the read lock; later changes to the collection do not affect
                // it, and it is not ordered by Index.
                return new List<IDependency>(_items.Keys);
            }
        }
        
        #endregion
    }
}
