/*
 * Scopes the shared store that links resources to used resources (RUs) to one resource manager,
 * identified by _resourcesManagerId, and to two visible areas: the RU ids in _ru and the resource
 * ids in _resources. Lookups go through the shared store and are then trimmed to these visible
 * areas, so a manager only sees relations for RUs it holds. Add and DeleteRu update the shared
 * store and _ru together. Init registers the RUs already present in _ru, and AcceptFilters narrows
 * the used-resources storage to the RUs that match the current filters.
 */
namespace SelroLia.DOCs.Model.ResourcesUsed;

using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.ResourcesUsed;

internal sealed class ResourceUsedResourceRelationStorage
{
    private readonly ResourcesStorage _resourcesStorage;
    private readonly UsedResourcesStorage _usedResourcesStorage;
    private readonly ResourceUsedResourceRelationStorageShared _storageShared;
    private readonly VisibleAreaStorage _ru;
    private readonly VisibleAreaStorage _resources;
    private readonly int _resourcesManagerId;

    public ResourceUsedResourceRelationStorage(
        ResourcesStorage resourcesStorage,
        UsedResourcesStorage usedResourcesStorage,
        ResourceUsedResourceRelationStorageShared storageShared,
        VisibleAreaStorage usedResourcesVisibleArea,
        VisibleAreaStorage resourcesVisibleArea,
        int resourcesManagerId)
    {
        _resourcesStorage = resourcesStorage;
        _usedResourcesStorage = usedResourcesStorage;
        _storageShared = storageShared;
        _ru = usedResourcesVisibleArea;
        _resources = resourcesVisibleArea;
        _resourcesManagerId = resourcesManagerId;
    }

    internal void Init()
    {
        // Registers every RU id that is in _ru when this is called; RUs added later reach the
        // shared store one at a time through Add.
        _storageShared.AddUsage(_ru, _resourcesManagerId);
    }

    public HashSet<int> ResourcesFilter { get; set; }

    public HashSet<int> GroupUsedFilter { get; set; }

    /// <summary>
    /// Null means there is no resource filter; a non-null filter still counts as inactive when it
    /// holds exactly the ids of all resources.
    /// </summary>
    public bool IsResourcesFilterActive => ResourcesFilter != null && CheckFilterActive();

    private bool CheckFilterActive()
    {
        var all = _resourcesStorage.AllResources.Select(x => x.SystemFields.Id).ToHashSet();
        
        // Example: with resources {1,2,3}, the filter {1,2,3} is inactive, while {1,2} and
        // {1,2,3,4} are active because their contents or counts differ.
        return all.Count != ResourcesFilter.Count || all.Except(ResourcesFilter).Any();
    }

    internal void AcceptFilters()
    {
        if (ResourcesFilter != null)
        {
            // An RU is kept when its resource is in ResourcesFilter or when the RU id itself is in
            // GroupUsedFilter; an RU with no stored resource gets -1 from the shared store.
            var ruLeft = _ru
                .Where(ru => ResourcesFilter.Contains(_storageShared.GetResourceIdByRuId(ru))
                    || GroupUsedFilter != null && GroupUsedFilter.Contains(ru))
                .ToHashSet();

            _usedResourcesStorage.AcceptFilter(ruLeft, true);
        }
    }

    internal List<int> GetRUIdsforResourcesId(params int[] rId)
    {
        // Resource ids outside the visible area are dropped first, the shared store returns only
        // this manager's RUs, and the result is trimmed to _ru; nothing removes duplicates, so an
        // id passed twice yields its RUs twice.
        return rId
            .Where(_resources.Contains)
            .SelectMany(x => _storageShared.GetRuIdByResourceId(x, _resourcesManagerId))
            .Where(_ru.Contains)
            .ToList();
    }

    internal List<int> GetRUIdsforResourcesOnly(params ProjectResourcesReferenceObject[] resources)
    {
        return GetRUIdsforResourcesId(resources.Select(x => x.SystemFields.Id).ToArray());
    }

    internal List<ResourcesUsedReferenceObject> GetRUforResourcesOnly(params ProjectResourcesReferenceObject[] resources)
    {
        var ids = GetRUIdsforResourcesOnly(resources);

        return _usedResourcesStorage.GetRusByIds(ids.ToArray());
    }

    internal void Clear()
    {
        _storageShared.Clear(_resourcesManagerId);
    }

    internal void Add(ProjectResourcesReferenceObject resource, ResourcesUsedReferenceObject usedResource)
    {
        // With a null resource but a non-null usedResource, the shared store records nothing, yet
        // the RU id still enters _ru.
        if (usedResource == null) return;
        _storageShared.Add(resource, usedResource, _resourcesManagerId);
        _ru.Add(usedResource.SystemFields.Id);
    }

    internal void DeleteRu(int id)
    {
        _storageShared.DeleteRu(id, _resourcesManagerId);
        _ru.Remove(id);
    }

    public List<ResourcesUsedReferenceObject> GetRUforResourceOnly(ProjectResourcesReferenceObject resource)
        => GetRUforResourcesOnly(new ProjectResourcesReferenceObject[] {resource});

    internal bool ContainsResource(ProjectResourcesReferenceObject resource)
        => GetRUforResourceOnly(resource).Any();

    internal bool TryGetResourceIdByRuId(int ruId, out int id)
    {
        // RUs outside this manager's visible area report no resource, even when the shared store
        // maps them.
        if (!_ru.Contains(ruId))
        {
            id = -1;
            return false;
        }
        return _storageShared.TryGetResourceIdByRuId(ruId, out id);
    }

    internal bool TryGetResourceIdByRu(ResourcesUsedReferenceObject ru, out int id)
    {
        if (ru == null)
        {
            id = -1;
            return false;
        }
        
        return TryGetResourceIdByRuId(ru.SystemFields.Id, out id);
    }

    public ProjectResourcesReferenceObject GetResourceByRU(ResourcesUsedReferenceObject resourceUsed)
    {
        if (!TryGetResourceIdByRu(resourceUsed, out var res))
        {
            return null;
        }

        return _resourcesStorage.GetResourceById(res);
    }

    public ProjectResourcesReferenceObject GetResourceByRUId(int ruId)
    {
        if (!TryGetResourceIdByRuId(ruId, out var res))
        {
            return null;
        }

        return _resourcesStorage.GetResourceById(res);
    }

    /// <summary>
    /// Nulls from RUs without a visible resource are dropped, and repeated resources are collapsed
    /// by Distinct.
    /// </summary>
    public List<ProjectResourcesReferenceObject> GetResourcesByRU(IEnumerable<ResourcesUsedReferenceObject> resourcesUsed)
        => resourcesUsed.Select(GetResourceByRU)
            .Where(ru => ru != null)
            .Distinct()
            .ToList();

    public List<ProjectResourcesReferenceObject> GetResourcesByRUIds(IEnumerable<int> resourcesUsedIds)
        => resourcesUsedIds.Select(GetResourceByRUId)
            .Where(ru => ru != null)
            .Distinct()
            .ToList();

    /// <summary>
    /// Returns -1 both for a null RU and for one that has no resource visible to this manager.
    /// </summary>
    public int GetResourceIdByRU(ResourcesUsedReferenceObject resourceUsed)
    {
        if (resourceUsed == null)
        {
            return -1;
        }

        if (TryGetResourceIdByRu(resourceUsed, out var id))
        {
            return id;
        }

        return -1;
    }

    /// <summary>
    /// Maps every RU in the visible area to its resource, so the result lists the resources used by
    /// at least one visible RU.
    /// </summary>
    public List<ProjectResourcesReferenceObject> GetResourcesInUsing()
        => _ru.Select(GetResourceByRUId)
            .SkipNulls()
            .Distinct()
            .ToList();
}
