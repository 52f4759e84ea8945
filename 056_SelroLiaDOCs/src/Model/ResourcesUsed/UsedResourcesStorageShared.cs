/*
 * Holds the resource objects of all managers in one dictionary keyed by id, with a helper
 * recording which manager uses which ids so that clearing one manager removes the ids the helper
 * returns for it. Every dictionary and helper access runs under one lock. Objects pass through the
 * reference cache before being stored, and GetRuById gives null for unknown ids.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.References.ResourcesUsed;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
    internal sealed class UsedResourcesStorageShared
    {
        private readonly ReferencesStorage _referenceCache;
        private readonly Dictionary<int, ResourcesUsedReferenceObject> _resourcesUsed = new Dictionary<int, ResourcesUsedReferenceObject>();
        private readonly SharedStateClearHelper _sharedStateClearHelper = new SharedStateClearHelper();
        private readonly object _locker = new object();
        public UsedResourcesStorageShared(ReferencesStorage referenceCache)
        {
            _referenceCache = referenceCache;
        }
        public void AddUsage(IEnumerable<int> ids, int resourceManagerId)
        {
            lock (_locker) { _sharedStateClearHelper.AddUsage(ids, resourceManagerId); }
        }

        internal bool TryAdd(ResourcesUsedReferenceObject ru, int resourceManagerId, bool skipChangingObjectCheck)
        {
            // Append runs outside the lock; the object it returns is the one stored.
            ru = _referenceCache.Append(ru, true, skipChangingObjectCheck);
            lock (_locker)
            {
                var key = ru.SystemFields.Id;
                // Usage is recorded even when the id already exists, in which case TryAdd keeps
                // the earlier object and returns false.
                _sharedStateClearHelper.AddUsage(key, resourceManagerId);
                return _resourcesUsed.TryAdd(key, ru);
            }
        }

        internal bool TryRemoveRu(int resourceKey, int resourceManagerId)
        {
            lock (_locker)
            {
                if (_resourcesUsed.Remove(resourceKey))
                {
                    // Usage is only dropped when the dictionary actually held the id.
                    _sharedStateClearHelper.RemoveUsage(resourceKey, resourceManagerId);
                    return true;
                }
                return false;
            }
        }

        internal void Clear(int resourceManagerId)
        {
            lock (_locker)
            {
                foreach (var key in _sharedStateClearHelper.ClearRm(resourceManagerId))
                    _resourcesUsed.Remove(key);
            }
        }

        internal bool TryUpdate(ResourcesUsedReferenceObject ru)
        {
            ru = _referenceCache.Append(ru, true, false);
        
            // Only ids already present are replaced; the check and the write take the lock
            // separately.
            if (Contains(ru))
            {
                lock (_locker)
                {
                    _resourcesUsed[ru.SystemFields.Id] = ru;
                }
                return true;
            }
            return false;
        }

        private bool Contains(ResourcesUsedReferenceObject ru)
        {
            if (ru == null)
                return false;
            return Contains(ru.SystemFields.Id);
        }
        
        internal bool Contains(int ruId)
        {
			lock (_locker)
            {
                return this._resourcesUsed.ContainsKey(ruId);
            }
        }

        internal ResourcesUsedReferenceObject GetRuById(int id)
        {
            lock (_locker)
            {
                if (_resourcesUsed.TryGetValue(id, out var ru))
                    return ru;
                return null;
            }
        }
    }
}
