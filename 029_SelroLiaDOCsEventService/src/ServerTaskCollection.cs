/*
 * Keeps a set of server tasks with two lookup indexes, one by positive Id and one by Guid, so
 * callers can find a task without scanning. Add, Remove, Clear and ReplaceWith each update the set
 * and both dictionaries together, while Count, Contains and enumeration read only the set. A task
 * with an Id of zero or less is stored and can be found by Guid, but never by Id.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Collections;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Notification.ServerTasks;

namespace SelroLia.DOCs.EventService
{
    internal sealed class ServerTaskCollection : ICollection<ServerTask>, IDisposable
    {
        private readonly ConcurrentHashSet<ServerTask> _hashSet = new ConcurrentHashSet<ServerTask>();
        private ConcurrentDictionary<int, ServerTask> _ids = new ConcurrentDictionary<int, ServerTask>();
        private ConcurrentDictionary<Guid, ServerTask> _guids = new ConcurrentDictionary<Guid, ServerTask>();

        public ServerTaskCollection()
        {
        }

        public ServerTaskCollection(IEnumerable<ServerTask> collection)
        {
            ReplaceWith(collection);
        }

        public void ReplaceWith(IEnumerable<ServerTask> collection)
        {
            Clear();

            _hashSet.Add(collection);

            // The indexes are rebuilt from the set rather than from the input, so they match
            // whatever the set kept after its own handling of duplicates.
            _ids = _hashSet
                .Where(task => task.Id > 0)
                .ToConcurrentDictionary(task => task.Id);

            _guids = _hashSet.ToConcurrentDictionary(task => task.Guid);
        }

        public ServerTask Find(int id)
        {
            // An Id of zero or less always gives null, because such tasks are never indexed by Id.
            return (id > 0 && _ids.TryGetValue(id, out var task)) ? task : null;
        }

        public ServerTask Find(Guid guid)
        {
            return _guids.TryGetValue(guid, out var task) ? task : null;
        }

        #region ICollection

        public int Count
        {
            get { return _hashSet.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(ServerTask item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            _hashSet.Add(item);

            if (item.Id > 0)
                _ids.AddOrUpdate(item.Id, item, (key, existingVal) => item);

            _guids.AddOrUpdate(item.Guid, item, (key, existingVal) => item);
        }

        public void Clear()
        {
            _hashSet.Clear();
            _ids.Clear();
            _guids.Clear();
        }

        public bool Contains(ServerTask item)
        {
            return _hashSet.Contains(item);
        }

        /// <summary>
        /// Copying to an array is not supported; callers enumerate or use WhereToArray instead.
        /// </summary>
        void ICollection<ServerTask>.CopyTo(ServerTask[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        public IEnumerator<ServerTask> GetEnumerator()
        {
            return _hashSet.GetEnumerator();
        }

        public bool Remove(ServerTask item)
        {
            if (item == null)
                return false;

            if (item.Id > 0)
                _ids.TryRemove(item.Id, out _);

            _guids.TryRemove(item.Guid, out _);
            return _hashSet.Remove(item);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _hashSet.GetEnumerator();
        }

        public ServerTask[] WhereToArray(Func<ServerTask, bool> predicate)
        {
            return _hashSet.WhereToArray(predicate);
        }

        #endregion

        public override string ToString()
        {
            return string.Format("Count: {0}", _hashSet.Count);
        }

        /// <summary>
        /// Only the set is disposed; ConcurrentDictionary does not implement IDisposable.
        /// </summary>
        public void Dispose()
        {
            _hashSet.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
