/*
 * Hands out one shared monitor object per pair of group id and lock type, wrapped in a
 * ReferenceObjectLock that takes the monitor. Callers with the same pair therefore run one at a
 * time, while different pairs proceed independently. Entries are added on first use and never
 * removed. Only the lookup is guarded by the dictionary's SyncRoot; waiting on the monitor happens
 * after that lock is released.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.DatabaseObjects.ReferenceLock;

internal static class ReferenceLockStorage
{
    #region Private fields

    /// <summary>
    /// 50 is only the initial capacity; the dictionary grows with each new pair.
    /// </summary>
    private static readonly Dictionary<SyncObjectKey, object> _syncObjects = new Dictionary<SyncObjectKey, object>(50);

    #endregion

    public static ReferenceObjectLock Acquire(int groupId, ReferenceLockType lockType)
    {
        object syncObject;

        lock (((System.Collections.ICollection)_syncObjects).SyncRoot)
        {
            var syncObjectKey = new SyncObjectKey(groupId, lockType);
            if (!_syncObjects.TryGetValue(syncObjectKey, out syncObject))
            {
                _syncObjects.Add(syncObjectKey, syncObject = new object());
            }
        }

        // The monitor is taken here, outside the SyncRoot lock, so a wait of up to 30 seconds on
        // one pair does not block lookups for other pairs.
        return new ReferenceObjectLock(syncObject);
    }

    private sealed class SyncObjectKey
    {
        #region Private fields

        private readonly int _groupId;

        private readonly ReferenceLockType _lockType;

        #endregion

        #region Public methods

        public SyncObjectKey(int groupId, ReferenceLockType lockType)
        {
            _groupId = groupId;
            _lockType = lockType;
        }

        #endregion

        public override bool Equals(object obj)
        {
            if (obj is SyncObjectKey second)
            {
                return _groupId == second._groupId
                       && _lockType == second._lockType;
            }

            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            // For example, group 5 with a lock type whose hash is 1 gives 4; colliding hashes only
            // share a bucket, and Equals decides the match.
            return _groupId ^ _lockType.GetHashCode();
        }
    } // class SyncObjectKey
}
