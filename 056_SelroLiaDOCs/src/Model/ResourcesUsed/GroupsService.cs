/*
 * Tells, for one resource manager, which group (a parent project resource) each used resource
 * belongs to, and whether a used resource's dates fall outside the period of its resource's link
 * under that group. Group entries are held in GroupsStorageShared, tagged with this manager's id.
 * This class reads them only for ids in its own visible area _ru, so entries outside that area are
 * not seen here. Init registers the ids in _ru at that moment, Add registers new ones, and Clear
 * releases this manager's usage. The date checks read link periods from
 * HierarchyLinkIntervalService.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.ResourcesUsed;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
    internal sealed class GroupsService
    {
        private readonly GroupsStorageShared _storageShared;
        private readonly ResourceManagerState _state;
        private readonly HierarchyLinkIntervalService _hierarchyLinkIntervalService;
        private readonly UsedResourcesStorage _usedResourcesStorage;
        private readonly ResourcesStorage _resourcesStorage;
        private readonly ResourceUsedResourceRelationStorage _resourceUsedResourceRelationStorage;
        /// <summary>
        /// Ids of the used resources this manager can see; every group lookup is filtered through
        /// it.
        /// </summary>
        private readonly VisibleAreaStorage _ru;

        public GroupsService(
            ResourceManagerState state,
            HierarchyLinkIntervalService hierarchyLinkIntervalService,
            UsedResourcesStorage usedResourcesStorage,
            ResourcesStorage resourcesStorage,
            ResourceUsedResourceRelationStorage resourceUsedResourceRelationStorage, 
            GroupsStorageShared storageShared, 
            VisibleAreaStorage usedResourcesVisibleArea)
        {
            _state = state;
            _hierarchyLinkIntervalService = hierarchyLinkIntervalService;
            _usedResourcesStorage = usedResourcesStorage;
            _resourcesStorage = resourcesStorage;
            _resourceUsedResourceRelationStorage = resourceUsedResourceRelationStorage;
            _storageShared = storageShared;
            _ru = usedResourcesVisibleArea;
        }

        internal void Init()
        {
            // Registers only the ids already in _ru at this moment; ids added later are registered
            // through Add.
            _storageShared.AddUsage(_ru, _state.ResourcesManagerId);
        }

        private ProjectResourcesReferenceObject GetGroup(int ruId)
            => TryGetGroup(ruId, out var group) ? group : null;
      
        /// <summary>
        /// Returns false for an id outside _ru, even when the shared store holds a group for it.
        /// </summary>
        private bool TryGetGroup(int ruId, out ProjectResourcesReferenceObject group)
        {
            if (!_ru.Contains(ruId))
            {
                group = default;
                return false;
            }
            return _storageShared.TryGetGroup(ruId, out group);
        }
      
        /// <summary>
        /// Drops ids outside this manager's visible area from the group's list in the shared store.
        /// </summary>
        private List<int> GetRuIdByGroup(ProjectResourcesReferenceObject group)
            => _storageShared.GetRuIdByGroup(group).Where(x => _ru.Contains(x)).ToList();
      
        /// <summary>
        /// The shared TryAdd keeps any group already stored for id, so a second Add with another
        /// group leaves the first in place; the id joins _ru either way.
        /// </summary>
        internal void Add(int id, ProjectResourcesReferenceObject ro)
        {
            _storageShared.TryAdd(id, ro, _state.ResourcesManagerId);
            _ru.Add(id);
        }
      
        internal void Clear()
        {
            _storageShared.Clear(_state.ResourcesManagerId);
        }

        /// <summary>
        /// Replaces the stored group but does not add the id to _ru, so the new group can be read
        /// here only if the id is already visible.
        /// </summary>
        internal void SetGroup(ResourcesUsedReferenceObject resourceUsed, ReferenceObject newGroup)
        {
            _storageShared.SetGroup(resourceUsed, newGroup, _state.ResourcesManagerId);
        }

        /// <summary>
        /// Resources that have children and are related to at least one used resource.
        /// </summary>
        public HashSet<ProjectResourcesReferenceObject> GetResourcesGroupUsed()
        {
            return _resourcesStorage.AllResources
                .Where(r => r.HasChildren)
                .Where(g => _resourceUsedResourceRelationStorage.ContainsResource(g))
                .ToHashSet();
        }

        /// <summary>
        /// Uses only a group stored for the id, with no fallback to the resource's parent.
        /// </summary>
        public ProjectResourcesReferenceObject GetGroupByRUWithoutSearchResourceParent(ResourcesUsedReferenceObject resourceUsed)
        {
            if (resourceUsed == null)
            {
                return null;
            }
            return TryGetGroup(resourceUsed.SystemFields.Id, out var ro) ? ro : null;
        }

        public ProjectResourcesReferenceObject GetGroupByRU(ResourcesUsedReferenceObject resourceUsed)
        {
            if (resourceUsed == null)
            {
                return null;
            }
            return GetGroupByRuId(resourceUsed.SystemFields.Id);
        }

        /// <summary>
        /// Falls back to the parent of the used resource's resource, but only when that resource
        /// has exactly one parent; with no related resource, or with zero or several parents, the
        /// result is null.
        /// </summary>
        public ProjectResourcesReferenceObject GetGroupByRuId(int ruId)
        {
            if (TryGetGroup(ruId, out var g))
            {
                return g;
            }
            var resource = _resourceUsedResourceRelationStorage.GetResourceByRUId(ruId);
            if (resource != null)
            {
                var parents = resource.Parents;
                if (parents.Count() == 1)
                {
                    return resource.Parent as ProjectResourcesReferenceObject;
                }
            }
            
            return null;
        }
        
        /// <summary>
        /// Returns all used resources except those whose stored group is one that holds a start
        /// resource's used resource, other than resourceParent; a null StartResourcesList gives
        /// null.
        /// </summary>
        internal ReadOnlyCollection<ResourcesUsedReferenceObject> GetRuFilteredByResourceParentContext(ProjectResourcesReferenceObject resourceParent)
        {
            if (_state.StartResourcesList == null)
            {
                return null;
            }
            // resourceParent is dereferenced here, so it must not be null.
            int parentId = resourceParent.SystemFields.Id;
            // Example: start used resources 10 and 11; 10 is stored in group G1, which also holds
            // visible id 12, and 11 is in resourceParent; ids 10 and 12 are excluded, while 11 and
            // the ungrouped ones stay.
            var ruIdsToExclude = _resourceUsedResourceRelationStorage.GetRUIdsforResourcesOnly(_state.StartResourcesList.ToArray())
                .Select(GetGroup)
                .Where(x => (ReferenceObject) x != null)
                .Where(x => x.SystemFields.Id != parentId)
                .SelectMany(GetRuIdByGroup)
                .Distinct()
                .ToHashSet();
            return _usedResourcesStorage.ResourcesUsed
                .Where(ru => !ruIdsToExclude.Contains(ru.SystemFields.Id))
                .ToList()
                .AsReadOnly();
        }

        /// <summary>
        /// Returns false without a related resource, or without a group unless checkChildren is
        /// set; with checkChildren and a null group, the overload finds no link for the null parent
        /// and goes straight to the children.
        /// </summary>
        internal bool IsOutOfGroupTimeInclude(ResourcesUsedReferenceObject resourceUsed, bool checkChildren = false)
        {
            var resource = _resourceUsedResourceRelationStorage.GetResourceByRU(resourceUsed);
            var group = GetGroupByRU(resourceUsed);
            if (group == null && !checkChildren || resource is null)
            {
                return false;
            }
            // Both dates are read with .Value, so the used resource is expected to have a start
            // and an end.
            var start = resourceUsed.StartDate.Value;
            var end = resourceUsed.EndDate.Value;
            return IsOutOfGroupTimeInclude(
                resource,
                group,
                start: start,
                end: end,
                checkChildren);
        }

        /// <summary>
        /// True when the resource's link under parent does not cover the whole of start to end, or,
        /// with checkChildren, when the same holds for any descendant under its own direct parent,
        /// checked recursively.
        /// </summary>
        internal bool IsOutOfGroupTimeInclude(
            ProjectResourcesReferenceObject resource,
            ProjectResourcesReferenceObject parent,
            DateTime start,
            DateTime end,
            bool checkChildren = false)
        {
            // A link is tested only if it exists, its ends differ and it is not open on both
            // sides; a link open on one side still counts, with the open end at MinValue or
            // MaxValue.
            if (_hierarchyLinkIntervalService.GetHierarchyLinkInterval(
                    parent: parent,
                    resource: resource,
                    point1: out var p1,
                    point2: out var p2)
                && p1 != p2
                && !(p1 == DateTime.MinValue && p2 == DateTime.MaxValue))
            {
                // Together the three tests return true unless p1 <= start and p2 >= end; e.g. link
                // days 1 to 30 against dates 5 to 40 fails only the p2 < end test, while dates 5
                // to 20 pass all three.
                if (p2 < start || p1 > end) // resEnd < ruStart || resStart > ruEnd
                {
                    return true;
                }
                if (p1 > start) // resStart > ruStart
                {
                    return true;
                }
                if (p2 < end) // resEnd < ruEnd
                {
                    return true;
                }
            }
            // Also reached when the link covers the range or is absent; each child is judged by
            // its link under this resource, not under the original parent.
            return checkChildren
                   && resource.Children.OfType<ProjectResourcesReferenceObject>()
                       .Any(r => IsOutOfGroupTimeInclude(r, resource, start, end, checkChildren: true));
        }

        /// <summary>
        /// Stricter than IsOutOfGroupTimeInclude: children are ignored, and the result is true only
        /// when the link period and the dates do not overlap at all, e.g. link days 1 to 10 against
        /// dates 15 to 20.
        /// </summary>
        internal bool IsFullOutOfGroupTimeInclude(ResourcesUsedReferenceObject resourceUsed)
        {
            var resource = _resourceUsedResourceRelationStorage.GetResourceByRU(resourceUsed);
            var group = GetGroupByRU(resourceUsed);
            if (group == null || resource is null)
            {
                return false;
            }
            var start = resourceUsed.StartDate.Value;
            var end = resourceUsed.EndDate.Value;
            if (_hierarchyLinkIntervalService.GetHierarchyLinkInterval(parent: group, resource: resource, point1: out var p1, point2: out var p2)
                && p1 != p2
                && !(p1 == DateTime.MinValue && p2 == DateTime.MaxValue)
                && (p2 < start || p1 > end)) // resEnd < ruStart || resStart > ruEnd
            {
                return true;
            }
            return false;
        }
    }
}
