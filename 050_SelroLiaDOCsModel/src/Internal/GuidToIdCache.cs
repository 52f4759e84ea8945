/*
 * Maps GUIDs to positive ids under a reader-writer lock, so reads can share it and writes are
 * exclusive. Find resolves a GUID to an item by trying the cached id and checking that the GUID
 * still matches, and falls back to a scan of the given values. A scan hit is stored for later
 * lookups. Clear empties the map under the write lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Resources;

// ReSharper disable once CheckNamespace

namespace SelroLia.DOCs.Model.Internal
{
    internal class GuidToIdCache
    {
        readonly Dictionary<Guid, int> _cache = new Dictionary<Guid, int>();
        readonly ReaderWriterLockSlim _sync = new ReaderWriterLockSlim();

        public bool GetId(Guid guid, out int id)
        {
            using (var readLock = new ReadLockSlimHelper(_sync, 60000))
            {
                return _cache.TryGetValue(guid, out id);
            }
        }

        public void SetId(Guid guid, int id)
        {
            // Ids of zero or below are never stored, so an unsaved object with id 0 cannot enter
            // the cache.
            if (id <= 0)
                return;
            
            using (var writeLock = new WriteLockSlimHelper(_sync, 60000))
            {
                _cache[guid] = id;
            }
        }

        public delegate T FindById<out T>(int id);

        /// <summary>
        /// When the cached id leads to an item with a different GUID, or to null, the scan result
        /// is returned without updating the cache. On a cache miss the scan result is cached,
        /// provided its id is positive.
        /// </summary>
        public T Find<T>(Guid guid, IEnumerable<T> values, FindById<T> findById) where T : GuidDomainObject
        {
            T result = default;

            if (GetId(guid, out int id))
            {
                result = findById(id);

                if (result != null && result.Guid == guid)
                    return result;

                return values.FirstOrDefault(item => item.Guid == guid);
            }
            else
            {
                result = values.FirstOrDefault(item => item.Guid == guid);

                if (result != null)
                {
                    SetId(guid, result.Id);
                }

                return result;
            }
        }

        public void Clear()
        {
            using (var writeLock = new WriteLockSlimHelper(_sync, 60000))
            {
                _cache.Clear();
            }
        }
    }
}
