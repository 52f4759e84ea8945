/*
 * Holds one dictionary of resource objects by id, shared by several resource managers. It records
 * which manager ids use which resource ids, so clearing one manager removes only the ids its usage
 * helper reports for it. Every access to the dictionary and the helper happens under a single
 * lock.
 */
namespace SelroLia.DOCs.Model.ResourcesUsed
{
    using System.Collections.Generic;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Model.References;
    using SelroLia.DOCs.References.ProjectResources;

    internal sealed class ResourcesStorageShared
    {
        readonly ReferencesStorage _referenceCache;
        readonly Dictionary<int, ProjectResourcesReferenceObject> _resources = new Dictionary<int, ProjectResourcesReferenceObject>();

        readonly SharedStateClearHelper _sharedStateClearHelper = new SharedStateClearHelper();
        readonly object _locker = new object();

        public ResourcesStorageShared(ReferencesStorage referenceCache)
        {
            _referenceCache = referenceCache;
        }

        internal IEnumerable<int> AllResourcesId
        {
            get
            {
                lock (_locker)
                {
                    return _resources.Keys;
                }
            }
        }

        internal ProjectResourcesReferenceObject GetResourceById(int resourceId)
        {
            lock (_locker)
            {
                return _resources.GetDictValueOrDefault(resourceId);
            }
        }

        internal void AddUsage(IEnumerable<int> ids, int resourceManagerId)
        {
            lock (_locker)
            {
                _sharedStateClearHelper.AddUsage(ids, resourceManagerId);
            }
        }

        internal bool TryAdd(ProjectResourcesReferenceObject resource, int resourceManagerId)
        {
            // The object returned by the reference cache replaces the argument before locking, so
            // the stored value and its key come from it.
            resource = _referenceCache.Append(resource, updateIfLoaded: false);
            lock (_locker)
            {
                var key = resource.SystemFields.Id;

                // Usage is recorded even when the id is already present, so a second manager
                // adding the same resource is still tracked.
                _sharedStateClearHelper.AddUsage(key, resourceManagerId);

                return _resources.TryAdd(key, resource);
            }
        }

        internal void Clear(int resourceManagerId)
        {
            lock (_locker)
            {
                // Only ids returned by ClearRm for this manager are removed from the dictionary.
                _sharedStateClearHelper.ClearRm(resourceManagerId).ForEach(x => _resources.Remove(x));
            }
        }
    }
}
