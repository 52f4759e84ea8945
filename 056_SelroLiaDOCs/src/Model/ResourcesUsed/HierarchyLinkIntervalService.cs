/*
 * Caches, for each pair of parent and child resource ids, the period and incoming number of the
 * hierarchy link between them. Regenerate loads any resource children not yet loaded and rebuilds
 * the whole cache from all links in ResourcesStorage. GetInfo fills misses one pair at a time from
 * the parent's child link, and Clear empties the cache. A link with no start or no end gets
 * MinValue or MaxValue, so a period open on both sides spans the full DateTime range.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.References.ProjectResources;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
    internal sealed class HierarchyLinkIntervalService
    {
        private readonly ResourcesStorage _resourcesStorage;

        public HierarchyLinkIntervalService(ResourcesStorage resourcesStorage)
        {
            _resourcesStorage = resourcesStorage;
        }

        /// <summary>
        /// Cached values for one link, built by CreateLinkInfo.
        /// </summary>
        private class HierarchyLinkInfo
        {
            public readonly Model.References.Projects.TimeInterval Interval;
            public readonly double? IncomingNumber;

            public HierarchyLinkInfo(DateTime start, DateTime end, double? incomingNumber)
            {
                Interval = new Model.References.Projects.TimeInterval(start, end);
                IncomingNumber = incomingNumber;
            }
        }

        /// <summary>
        /// Regenerate assigns a new dictionary here rather than refilling this one; null values
        /// mark pairs known to have no link.
        /// </summary>
        private ConcurrentDictionary<ResourceLinkKey, HierarchyLinkInfo> _hierarchyLinksIntervals = new ConcurrentDictionary<ResourceLinkKey, HierarchyLinkInfo>();
        private readonly object _lockHierarchy = new object();

        internal void Clear()
        {
            lock (_lockHierarchy)
            {
                _hierarchyLinksIntervals.Clear();
            }
        }

        internal void Regenerate()
        {
            // Resources whose children are not loaded are loaded downward first, in one
            // RecursiveLoad call made through the first one's Reference for the whole array, so
            // the links read below are complete.
            var notAllLoadedResources = _resourcesStorage.AllResources
                .Where(r => r.Children.State != Model.References.LoadState.Loaded)
                .ToArray();

            if (notAllLoadedResources.Length > 0)
            {
                notAllLoadedResources[0].Reference.RecursiveLoad(
                    notAllLoadedResources,
                    Model.References.RelationLoadSettings.RecursiveLoadDirection.Down
                );
            }

            // Only ProjectResourcesHierarchyLink links are kept, and when a parent-child pair
            // occurs more than once, Distinct keeps one of them.
            _hierarchyLinksIntervals = new ConcurrentDictionary<ResourceLinkKey, HierarchyLinkInfo>(_resourcesStorage.AllResources
                .SelectMany(r => r.Children.GetHierarchyLinks()).OfType<ProjectResourcesHierarchyLink>()
                .Select(x => new
                {
                    key = new ResourceLinkKey(x.ParentObjectId, x.ChildObjectId),
                    link = x
                })
                .Distinct(x => x.key)
                .ToDictionary(x => x.key, x => CreateLinkInfo(x.link)));
        }

        /// <summary>
        /// Period of the link of resource under parent (an open start or end as MinValue or
        /// MaxValue); false when there is no such link.
        /// </summary>
        internal bool GetHierarchyLinkInterval(ProjectResourcesReferenceObject parent, ProjectResourcesReferenceObject resource, out DateTime point1, out DateTime point2)
        {
            var info = GetInfo(parent, resource);
            // With no link, the outputs are still set to the fully open range, MinValue to
            // MaxValue.
            point1 = info?.Interval.StartTime ?? DateTime.MinValue;
            point2 = info?.Interval.EndTime ?? DateTime.MaxValue;
            return info != null;
        }

        internal double? GetIncomingNumber(ProjectResourcesReferenceObject parent, ProjectResourcesReferenceObject resource)
        {
            return GetInfo(parent, resource)?.IncomingNumber;
        }

        private HierarchyLinkInfo GetInfo(ProjectResourcesReferenceObject parent, ProjectResourcesReferenceObject resource)
        {
            // A null parent means no link; resource is dereferenced below, so it must not be null.
            if (parent == null)
            {
                return null;
            }
            var parentId = parent.SystemFields.Id;
            var key = new ResourceLinkKey(parentId, resource.SystemFields.Id);
            // A miss is resolved from the parent's own child link and stored, including a null
            // when there is no such link, so later calls for the pair skip this lookup until Clear
            // or Regenerate.
            if (!_hierarchyLinksIntervals.TryGetValue(key, out var i))
            {
                var r = _resourcesStorage.GetResourceOrDefault(resource);
                var link = parent.GetChildLink(r) as ProjectResourcesHierarchyLink;
                i = CreateLinkInfo(link);
                _hierarchyLinksIntervals[key] = i;
            }
            return i;
        }

        private HierarchyLinkInfo CreateLinkInfo(ProjectResourcesHierarchyLink link)
        {
            if (link == null)
            {
                return null;
            }

            var start = link.StartDate.IsEmpty ? DateTime.MinValue : link.StartDate.Value;
            var end = link.EndDate.IsEmpty ? DateTime.MaxValue : link.EndDate.Value;
            // A null and an empty incoming number both become null.
            var incomingNumber = link.IncomingNumber.IsNull || link.IncomingNumber.IsEmpty ? (double?) null : link.IncomingNumber.Value;
            return new HierarchyLinkInfo(start, end, incomingNumber);
        }
    }
}
