/*
 * Keeps dependencies keyed by Id and gives each new DummyDependency an id from a running counter.
 * The counter starts at int.MinValue and rises once per dependency passed to the constructor and
 * once per Create. With three loaded dependencies, the first created one therefore gets
 * int.MinValue + 3. Save writes the complete dependencies and then empties the pool; Clear empties
 * it and also resets the counter.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.Model.Technology.TechnologyDependencies.Interfaces;

namespace SelroLia.Model.Technology.TechnologyDependencies
{
    public class DependenciesPool
    {
        private int _currentId;

        private IDictionary<int, ITechnologyElementDependency> _dependencies;

        public DependenciesPool(ICollection<ITechnologyElementDependency> dependencies)
        {
            _currentId = int.MinValue;
            _dependencies = new Dictionary<int, ITechnologyElementDependency>();

            foreach (var dependency in dependencies)
            {
                // Indexer assignment, so a repeated Id keeps the last one seen, while the counter
                // still advances for each entry.
                _dependencies[dependency.Id] = dependency;
                _currentId++;
            }
        }

        public ITechnologyElementDependency Create(ISupportDependencies coreObject,
            ISupportDependencies from,
            ISupportDependencies to,
            DependencyType type,
            double delay,
            Unit unit)
        {
            var dummyDependency = new DummyDependency(this, _currentId, coreObject, to, from, type, delay, unit);
            _dependencies[dummyDependency.Id] = dummyDependency;
            _currentId++;

            return dummyDependency;
        }

        public void Add(ITechnologyElementDependency dependency)
        {
            // Duplicate ids are ignored, and the entry already in the pool stays.
            if (_dependencies.ContainsKey(dependency.Id))
                return;

            _dependencies.Add(dependency.Id, dependency);
        }

        public void Delete(int id)
        {
            if (!_dependencies.ContainsKey(id))
                return;

            _dependencies.Remove(id);
        }

        public bool Contains(int id)
        {
            return _dependencies.ContainsKey(id);
        }

        public ITechnologyElementDependency GetDependency(int id)
        {
            return _dependencies.TryGetValue(id, out var dependency) ? dependency : null;
        }

        public int Count
        {
            get { return _dependencies.Count; }
        }

        public void Clear()
        {
            _currentId = int.MinValue;
            _dependencies.Clear();
        }

        public IEnumerable<ITechnologyElementDependency> GetDependencies()
        {
            // This is a live view of the dictionary values, not a copy, so changing the pool while
            // enumerating it throws.
            return _dependencies.Values;
        }

        public void Save()
        {
            foreach (var dependency in GetDependencies())
            {
                // Dependencies missing either endpoint are not saved, and the Clear after the loop
                // drops them anyway.
                if (dependency.ToObject == null || dependency.FromObject == null)
                    continue;
                
                dependency.Save();
            }
                
            // Runs after the loop because the loop enumerates the live value view; _currentId is
            // not reset here.
            _dependencies.Clear();
        }
    }
}
