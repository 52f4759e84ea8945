/*
 * Keeps top-level task groups keyed by Guid behind a reader-writer lock, so many readers can run
 * at once while Add and Remove get exclusive access. Each top-level group holds its own tasks plus
 * nested groups, and the two query methods scan them under the read lock, returning arrays built
 * inside it so callers can iterate after the lock is released. Dispose releases the lock, so it
 * belongs after every other call.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;

using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.Model.Processes.Dispatching
{
    /// <summary>
    /// Представляет коллекцию групп задач
    /// </summary>
    internal sealed class ServerTaskGroups : IDisposable
    {
        private const int DefaultCapacity = 64;
        private const int DefaultTimeout = 60000;

        /// <summary>
        /// The capacity only pre-sizes the dictionary; more groups than 64 make it grow.
        /// </summary>
        private readonly Dictionary<Guid, ServerTaskGroup<Guid>> _groups = new Dictionary<Guid, ServerTaskGroup<Guid>>(DefaultCapacity);
        private readonly ReaderWriterLockSlim _sync = new ReaderWriterLockSlim();

        /// <summary>
        /// Количество групп
        /// </summary>
        public int Count
        {
            get
            {
                using (new ReadLockSlimHelper(_sync, DefaultTimeout))
                {
                    return _groups.Count;
                }
            }
        }

        public bool TryGet(Guid key, out ServerTaskGroup<Guid> group)
        {
            using (new ReadLockSlimHelper(_sync, DefaultTimeout))
            {
                return _groups.TryGetValue(key, out group);
            }
        }

        public void Add(ServerTaskGroup<Guid> group)
        {
            if (group == null)
            {
                return;
            }

            using (new WriteLockSlimHelper(_sync, DefaultTimeout))
            {
                // The indexer replaces an existing group with the same key instead of throwing as
                // Dictionary.Add would.
                _groups[group.Key] = group;
            }
        }

        public void Remove(ServerTaskGroup<Guid> group)
        {
            if (group == null)
            {
                return;
            }

            using (new WriteLockSlimHelper(_sync, DefaultTimeout))
            {
                // Removal goes by key, so a different instance with the same key is removed too;
                // an absent key changes nothing.
                _groups.Remove(group.Key);
            }
        }

        public void Remove(Guid key)
        {
            using (new WriteLockSlimHelper(_sync, DefaultTimeout))
            {
                _groups.Remove(key);
            }
        }

        #region Overrides of Object
        public override string ToString() => $"Count: {Count}";
        #endregion

        #region Implementation of IDisposable
        public void Dispose()
        {
            _sync.Dispose();

            GC.SuppressFinalize(this);
        }
        #endregion

        public ServerTaskGroup<Guid>[] GetUnblockedGroups()
        {
            using (new ReadLockSlimHelper(_sync, DefaultTimeout))
            {
                // A group qualifies only if it is unblocked, has at least one nested group, and
                // some nested group reports an executable task.
                return _groups.
                    Values.
                    Where(tg =>
                          !tg.IsBlocked && tg.Groups.Count > 0 &&
                          tg.Groups.Values.Any(g => g.ExistsTaskInGroup())).
                    ToArray();
            }
        }

        public ServerTaskCopy[][] GetFreeGroups()
        {
            using (new ReadLockSlimHelper(_sync, DefaultTimeout))
            {
                // Yields one array per top-level group, taken from its own Tasks rather than its
                // nested groups; a group with no free tasks gives an empty array, so the outer
                // length equals the group count.
                return _groups.
                    Values.
                    Select(g =>
                        g.Tasks.
                            Where(t =>
                                  !t.IsExecuting &&
                                  !t.ServerTask.IsDeleted &&
                                  t.ServerTask.Enabled).
                            ToArray()).
                    ToArray();
            }
        }
    }
}
