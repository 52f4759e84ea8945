/*
 * Gives one resource manager a filtered view over a resource cache shared with other managers. The
 * manager's own ids in a VisibleAreaStorage decide which shared entries it can see, while the
 * objects themselves live in ResourcesStorageShared. Adding writes to both, lookups check the
 * local ids before the shared dictionary, and clearing goes through the shared store by manager
 * id.
 */
namespace SelroLia.DOCs.Model.ResourcesUsed
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.References.ProjectResources;

    internal sealed class ResourcesStorage
    {
        readonly ResourcesStorageShared _resourcesStorageShared;
        readonly VisibleAreaStorage _resources;

        readonly int _resourcesManagerId;

        public ResourcesStorage(ResourcesStorageShared resourcesStorageShared, VisibleAreaStorage resourcesVisibleArea,
            int resourcesManagerId)
        {
            _resourcesStorageShared = resourcesStorageShared;
            _resources = resourcesVisibleArea;

            _resourcesManagerId = resourcesManagerId;
        }

        /// <summary>
        /// Records the ids already in the visible area as used by this manager id in the shared
        /// store.
        /// </summary>
        internal void Init()
        {
            _resourcesStorageShared.AddUsage(_resources, _resourcesManagerId);
        }

        public List<ProjectResourcesReferenceObject> AllResources =>
            _resources.Select(x => _resourcesStorageShared.GetResourceById(x)).SkipNulls().ToList();

        internal void Clear()
        {
            _resourcesStorageShared.Clear(_resourcesManagerId);
        }

        internal void Add(IEnumerable<ProjectResourcesReferenceObject> resources)
        {
            resources.Distinct().ForEach(x => TryAdd(x));
        }

        internal bool TryAdd(ProjectResourcesReferenceObject resource)
        {
            // The non-short-circuit | makes both calls run every time, so the id is recorded in
            // both places; the result is true if either side accepted it.
            return _resourcesStorageShared.TryAdd(resource, _resourcesManagerId) |
                   _resources.Add(resource.SystemFields.Id);
        }

        internal ProjectResourcesReferenceObject GetResourceOrDefault(ProjectResourcesReferenceObject resource)
        {
            return GetResourceById(resource.SystemFields.Id) ?? resource;
        }

        internal ProjectResourcesReferenceObject GetResourceById(int resourceId)
        {
            // An entry loaded by another manager stays hidden here: with shared ids 5 and 7 and
            // only 5 local, id 7 gives null.
            if (!_resources.Contains(resourceId))
                return null;

            return _resourcesStorageShared.GetResourceById(resourceId);
        }

        public bool ContainsResource(ProjectResourcesReferenceObject resource)
        {
            if (resource == null)
                return false;

            return ContainsResource(resource.SystemFields.Id);
        }

        bool ContainsResource(int systemFieldsId)
        {
            return GetResourceById(systemFieldsId) != null;
        }
    }
}
