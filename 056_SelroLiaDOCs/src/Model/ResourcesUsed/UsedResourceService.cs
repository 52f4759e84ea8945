/*
 * Answers queries that match used-resource records against the project resource tree.
 * GroupsService gives a record's group, UsedResourcesStorage holds all records, and
 * ResourceUsedResourceRelationStorage links records to resources or resource ids and lists
 * resources in use. The service keeps no state beyond these three collaborators.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.ResourcesUsed;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
    internal sealed class UsedResourceService
    {
        private readonly GroupsService _groupsService;
        private readonly UsedResourcesStorage _usedResourcesStorage;
        private readonly ResourceUsedResourceRelationStorage _resourceUsedResourceRelationStorage;

        public UsedResourceService(
            GroupsService groupsService,
            UsedResourcesStorage usedResourcesStorage,
            ResourceUsedResourceRelationStorage resourceUsedResourceRelationStorage)
        {
            _groupsService = groupsService;
            _usedResourcesStorage = usedResourcesStorage;
            _resourceUsedResourceRelationStorage = resourceUsedResourceRelationStorage;
        }

        /// <summary>
        /// Keeps each stored record that has no group or a group outside the given set, and
        /// collects its linked resource. Records without a resource are dropped, and repeats
        /// collapse in the set.
        /// </summary>
        public HashSet<ProjectResourcesReferenceObject> GetResourcesNotInGroups(HashSet<ProjectResourcesReferenceObject> groups)
        {
            var resources = new HashSet<ProjectResourcesReferenceObject>();
            foreach (var ru in _usedResourcesStorage.ResourcesUsed)
            {
                var group = _groupsService.GetGroupByRU(ru);
                if (group == null || !groups.Contains(group))
                {
                    var resource = _resourceUsedResourceRelationStorage.GetResourceByRU(ru);
                    if (resource != null && !resources.Contains(resource))
                        resources.Add(resource);
                }
            }

            return resources;
        }

        public List<ResourcesUsedReferenceObject> GetRUWithChildrenForResource(
            ProjectResourcesReferenceObject @group,
            ICollection<ResourcesUsedReferenceObject> resourcesUsed)
        {
            // Holds the given resource plus every descendant reached by RecursiveLoad. Records are
            // matched by group against this set, and by direct resource id in the first pass.
            var ids = new HashSet<int>(group
                .Children.RecursiveLoad().Select(ro => ro.SystemFields.Id)) { group.SystemFields.Id };

            var rus = new List<ResourcesUsedReferenceObject>();

            rus.AddRange(
                resourcesUsed
                    .Where(ru => _resourceUsedResourceRelationStorage.GetResourceIdByRU(ru) == group.SystemFields.Id));

            // The two passes append independently, so a record linked to the resource whose group
            // is also in the subtree appears twice.
            rus.AddRange(
                resourcesUsed.Where(
                    ru =>
                    {
                        var groupByRu = _groupsService.GetGroupByRU(ru);
                        return groupByRu != null && ids.Contains(groupByRu.SystemFields.Id);
                    }));

            return rus;
        }

        internal List<ResourcesUsedReferenceObject> GetRUWithChildrenForResource(ResourceContext context, ICollection<ResourcesUsedReferenceObject> resourcesUsed)
        {
            HashSet<int> ids;
            if (context.ResourceGroup == null && context.ExcludedResources.Count == 0)
            {
                return GetRUWithChildrenForResource(context.Resource, resourcesUsed);
            }
            
            if (context.ExcludedResources.Count == 0)
            {
                ids = new HashSet<int>(context.Resource
                    .Children.RecursiveLoad().Select(ro => ro.SystemFields.Id)) { context.Resource.SystemFields.Id };
            }
            else
            {
                ids = new HashSet<int>();
                var resourceContexts = new Queue<ResourceContext>();
                resourceContexts.Enqueue(context);
                // Breadth-first walk. A context excluded relative to the starting context is
                // neither recorded nor expanded, so its subtree is skipped. A false from ids.Add
                // stops re-expansion of a resource already seen.
                while (resourceContexts.Count > 0)
                {
                    var currentContext = resourceContexts.Dequeue();
                    if (!currentContext.IsExcluded(context)
                        && ids.Add(currentContext.Resource.SystemFields.Id)
                        && currentContext.Resource.HasChildren)
                    {
                        foreach (var child in currentContext.Resource.Children.OfType<ProjectResourcesReferenceObject>())
                        {
                            resourceContexts.Enqueue(new ResourceContext(child, false, currentContext.Resource));
                        }
                    }
                }
            }

            var rus = new List<ResourcesUsedReferenceObject>();

            rus.AddRange(
                resourcesUsed
                    .Where(ru =>
                    {
                        var resourceIdByRu = _resourceUsedResourceRelationStorage.GetResourceIdByRU(ru);
                        // A record on the resource itself passes, narrowed to the context's group
                        // when one is set. Any other record needs both its group and its resource
                        // in ids. Each record is tested once.
                        if (resourceIdByRu == context.Resource.SystemFields.Id)
                        {
                            if (context.ResourceGroup != null)
                            {
                                var groupByRu = _groupsService.GetGroupByRU(ru);
                                return groupByRu != null && groupByRu.SystemFields.Id == context.ResourceGroup.SystemFields.Id;
                            }

                            return true;
                        }

                        var groupRu = _groupsService.GetGroupByRU(ru);
                        return groupRu != null &&
                               ids.Contains(groupRu.SystemFields.Id) &&
                               ids.Contains(resourceIdByRu);
                    }));

            return rus;
        }

        internal List<ProjectResourcesReferenceObject> GetRootResources()
        {
            var resources = 
                _resourceUsedResourceRelationStorage.GetResourcesInUsing();

            return RootsHelper.GetRoots(resources);
        }
    }
}
