/*
 * Holds one access id per group and object pair, shared across threads. Negative ids are dropped,
 * and TryAdd keeps the first id stored for a pair. Get returns 0 when the pair is missing, which
 * looks the same as a stored 0; TryGet tells the two apart.
 */
using System;
using System.Collections.Concurrent;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.DatabaseObjects.Cache.References
{
    public sealed class ObjectAccessesCache
    {
        public void Add(Int32 groupId, Int32 objectId, Int32 accessId)
        {
            if (accessId < 0)
            {
                return;
            }

            ObjectKey key = new ObjectKey(groupId, objectId);
            _values.TryAdd(key, accessId);
        }

        public Boolean TryGet(Int32 groupId, Int32 objectId, out Int32 accessId)
        {
            ObjectKey key = new ObjectKey(groupId, objectId);
            return _values.TryGetValue(key, out accessId);
        }

        public Int32 Get(Int32 groupId, Int32 objectId)
        {
            return TryGet(groupId, objectId, out Int32 result) ? result : 0;
        }

        private readonly ConcurrentDictionary<ObjectKey, Int32> _values = new ConcurrentDictionary<ObjectKey, Int32>();
    }
}
