/*
 * Keeps a lock-guarded, in-memory two-way mapping between resource-usage ids and resource ids,
 * with each usage also tracked under a resource manager id. Add records a pair and registers the
 * usage with both the shared clear helper and the manager's set, while lookups by resource keep
 * only the usages that the given manager holds. Clear and DeleteRu remove usages through
 * DeleteRuInternal, which keeps the forward and reverse maps in step. Every non-private member
 * that reads or changes the maps takes _locker, and DeleteRuInternal takes it again, which C# lock
 * allows on the same thread.
 */
namespace SelroLia.DOCs.Model.ResourcesUsed;

using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.ResourcesUsed;

internal sealed class ResourceUsedResourceRelationStorageShared
{
    /// <summary>
    /// Maps each usage id to its single resource id, and _resourceToRuMap holds the reverse, so
    /// both must change together.
    /// </summary>
    private readonly Dictionary<int, int> _resourceUsedMap = new();
    private readonly Dictionary<int, HashSet<int>> _resourceToRuMap = new();
    private readonly SharedStateClearHelper _sharedStateClearHelper = new();
    private readonly Dictionary<int, HashSet<int>> _managerToRuMap = new();
    private readonly object _locker = new();

    internal List<int> GetRuIdByResourceId(int resourceId, int resourceManagerId)
    {
        lock (_locker)
        {
            var currManagerRus = _managerToRuMap.GetDictValueOrDefault(resourceManagerId) ?? new HashSet<int>();
            var resourceRus = _resourceToRuMap.GetDictValueOrDefault(resourceId);

            // This returns only the usages that are linked to the resource and also held by this
            // manager, so an unknown resource or manager gives an empty list.
            return resourceRus?.Where(currManagerRus.Contains).ToList() ?? new List<int>();
        }
    }

    internal int GetResourceIdByRuId(int ruId)
    {
        if (!TryGetResourceIdByRuId(ruId, out var res))
        {
            // -1 means not found, so callers cannot tell it apart from a stored resource id of -1.
            return -1;
        }

        return res;
    }

    internal bool TryGetResourceIdByRuId(int ruId, out int id)
    {
        lock (_locker)
            return _resourceUsedMap.TryGetValue(ruId, out id);
    }

    internal void Clear(int resourceManagerId)
    {
        lock (_locker)
        {
            // Each usage id the helper returns for this manager is removed from all three maps,
            // but the helper's RemoveUsage is not called here, unlike in DeleteRu.
            _sharedStateClearHelper.ClearRm(resourceManagerId).ForEach(x => DeleteRuInternal(x, resourceManagerId));
        }
    }

    internal void AddUsage(IEnumerable<int> ruIds, int resourceManagerId)
    {
        lock (_locker)
        {
            _sharedStateClearHelper.AddUsage(ruIds, resourceManagerId);
            // This only registers ids with the manager and links no resource, so lookups by
            // resource skip these ids until Add records a pair.
            _managerToRuMap.GetOrAdd(resourceManagerId, () => new HashSet<int>()).AddRange(ruIds);
        }
    }

    internal void Add(ProjectResourcesReferenceObject resource, ResourcesUsedReferenceObject usedResource, int resourceManagerId)
    {
        if (resource == null || usedResource == null) return;

        var ruId = usedResource.SystemFields.Id;
        var resId = resource.SystemFields.Id;

        lock (_locker)
        {
            // A later different resource replaces the one recorded for a usage id.
            if (_resourceUsedMap.TryGetValue(ruId, out var oldResId) && oldResId != resId)
                DeleteRuInternal(ruId, resourceManagerId);

            // The delete above also took the usage out of this manager's set, and the add below
            // puts it back.
            _resourceUsedMap[ruId] = resId;
            _resourceToRuMap.GetOrAdd(resId, () => new HashSet<int>()).Add(ruId);

            _sharedStateClearHelper.AddUsage(ruId, resourceManagerId);
            _managerToRuMap.GetOrAdd(resourceManagerId, () => new HashSet<int>()).Add(ruId);
        }
    }

    private void DeleteRuInternal(int id, int resourceManagerId)
    {
        lock (_locker)
        {
            _managerToRuMap.GetDictValueOrDefault(resourceManagerId)?.Remove(id);

            var resId = _resourceUsedMap.GetDictValueOrDefault(id, -1);
            // A negative value means no resource is recorded for the usage, yet the manager set
            // above has already been updated.
            if (resId < 0) return;

            _resourceUsedMap.Remove(id);

            var ruList = _resourceToRuMap.GetDictValueOrDefault(resId);
            if (ruList == null) return;

            ruList.Remove(id);

            // Empty reverse sets are removed so no key is left for a resource that has no usages.
            if (ruList.Count == 0)
            {
                _resourceToRuMap.Remove(resId);
            }
        }
    }

    internal void DeleteRu(int id, int resourceManagerId)
    {
        lock (_locker)
        {
            DeleteRuInternal(id, resourceManagerId);
            _sharedStateClearHelper.RemoveUsage(id, resourceManagerId);
        }
    }
}
