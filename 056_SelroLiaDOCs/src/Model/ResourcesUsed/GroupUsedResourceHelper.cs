/*
 * Turns resource-usage records into ResourceObject tree nodes for groups, and removes records for
 * groups the owning project element no longer uses. GetGroupsUsed copies the caller's list and
 * passes the copy to FillGroupsUsed. FillGroupsUsed buckets records by group GUID, removes each
 * bucket from that list and makes one node per bucket that has a planned group record.
 * FillGroupUsedChildren builds child nodes for the resources that GetGroupUsedResources returns,
 * which omits resources already reached through a root group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.References.PlanningCategories;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.ResourcesUsed;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
	static class GroupUsedResourceHelper
	{
		public static List<ResourceObject> GetGroupsUsed(ResourcesManager resourcesManager, List<ResourcesUsedReferenceObject> resourcesUsed, ProjectElement projectElement, ResourceObject parent = null, Guid ruNotLoadingFromCache = new Guid())
		{
			var result = new List<ResourceObject>();

			// The copy is needed because FillGroupsUsed removes grouped records from the list it
			// is given; without it the caller's list would lose them.
			FillGroupsUsed(result, resourcesManager, resourcesUsed.ToList(), projectElement, parent, ruNotLoadingFromCache);

			return result;
		}

		public static void FillGroupsUsed(List<ResourceObject> resourceObjects, ResourcesManager resourcesManager, List<ResourcesUsedReferenceObject> tmpResUsed, ProjectElement projectElement, ResourceObject parent = null, Guid ruNotLoadingFromCache = new Guid())
		{
			// This returns early when there is no group-used record, even if non-expendable
			// records carry a group GUID.
			if(tmpResUsed.OfType<GroupUsedResourcesUsedReferenceObject>().ToList().Count == 0)
				return;

			var groupUsedResUsed = tmpResUsed.Where(x =>
				x is NonExpendableResourcesUsedReferenceObject && ((NonExpendableResourcesUsedReferenceObject) x).GroupUsed.Value != Guid.Empty ||
				x is GroupUsedResourcesUsedReferenceObject && ((GroupUsedResourcesUsedReferenceObject) x).GroupUsed.Value != Guid.Empty)
				.ToArray();

			// Each key is a group GUID, and its list holds the group's own records together with
			// the non-expendable records that point at it.
			var groupUsedInfo = new Dictionary<Guid, List<ResourcesUsedReferenceObject>>();
			groupUsedResUsed.ForEach(ru => {
				var nonExpRu = ru as NonExpendableResourcesUsedReferenceObject;
				if(nonExpRu != null)
				{
					groupUsedInfo.GetOrAdd(nonExpRu.GroupUsed.GetGuid(), () => new List<ResourcesUsedReferenceObject>()).Add(ru);
					return;
				}

				var grRU = ru as GroupUsedResourcesUsedReferenceObject;
				if(grRU != null)
				{
					groupUsedInfo.GetOrAdd(grRU.GroupUsed.GetGuid(), () => new List<ResourcesUsedReferenceObject>()).Add(ru);
					return;
				}
			});

			groupUsedInfo.ForEach(x => {
				var children = x.Value;

				var ruHashSet = children.ConvertToHashSet(ru => ru.SystemFields.Id);
				// The whole bucket is removed from tmpResUsed even when no node is built below, so
				// only ungrouped records remain for the caller.
				tmpResUsed.RemoveAll(ru => ruHashSet.Contains(ru.SystemFields.Id));


				// Only a planned group record can head a node, so a bucket without one produces
				// nothing.
				var groupUsedRUOrPlannedRU = children.FirstOrDefault(a => a is GroupUsedResourcesUsedReferenceObject && a.IsPlanned);

				if (groupUsedRUOrPlannedRU == null)
					return;

				// The node takes its name and icon from the group record. With one group record
				// and two non-expendable records, HasChildren is true; with only the group record
				// it is false.
				var resourceObject = new ResourceObject(resourcesManager, children, projectElement, null, parent, ruNotLoadingFromCache: GetResourceUsedNotLoadingFromCache(children, ruNotLoadingFromCache))
				{
					Name = groupUsedRUOrPlannedRU.Name,
					Icon = groupUsedRUOrPlannedRU.Class.Icon,
					IconKey = groupUsedRUOrPlannedRU.Class.Guid.ToString(),
					HasChildren = children.Where(ru => !ru.Class.IsGroupUsedResourcesUsedReference).Count() > 0,
				};

				resourceObjects.Add(resourceObject);
			});
		}

		public static void FillGroupUsedChildren(List<ResourceObject> children, ResourcesManager resourcesManager, List<ResourcesUsedReferenceObject> resourcesUsed, ProjectElement projectElement, ResourceObject parent, CancellationToken cancellationToken)
		{
			// Resources come from the parent's own usages. On cancellation the loop stops and
			// leaves the nodes added so far.
			foreach(var resource in GetGroupUsedResources(resourcesManager, parent.ResourcesUsed))
			{
				if(cancellationToken.IsCancellationRequested)
					return;

				var ru = resourcesManager.GetRUWithChildrenForResource(resource, resourcesUsed);
				IconImage iconImage;
				string iconKey;

				resourcesManager.GetIconForResource(resource, out iconImage, out iconKey);
				var resourceObject = new ResourceObject(resourcesManager, ru, projectElement, null, parent)
				{ 
					Name = resource.Name,
					Icon = iconImage,
					IconKey = iconKey.ToString(),
					HasChildren = ru.GroupBy(x => x.Resource).Count() > 1,
				};

				// Nodes whose Resource is null are not added.
				if(resourceObject.Resource != null)
					children.Add(resourceObject);
			}
		}

		/// <summary>
		/// Returns the GUID to skip only when it is non-empty and one of the bucket's records has
		/// that Guid; otherwise returns Guid.Empty.
		/// </summary>
		private static Guid GetResourceUsedNotLoadingFromCache(List<ResourcesUsedReferenceObject> resourcesUsed, Guid resourceUsedToSkip)
		{
			if(resourceUsedToSkip == new Guid() || !resourcesUsed.Any(x => x.Guid == resourceUsedToSkip))
				return Guid.Empty;

			return resourceUsedToSkip;
		}

		public static void RemoveGroupUsedResourcesUsedBelongingOtherProjectElement(List<ResourcesUsedReferenceObject> resourcesUsed, ServerConnection connection, ReferencesStorage storage = null)
		{
			// Yields one entry per group GUID, paired with the project of the first record in that
			// group that has a project, or null if none has one.
			var projectElementInfo = resourcesUsed
				.OfType<NonExpendableResourcesUsedReferenceObject>()
				.Where(x => x.GroupUsed.Value != Guid.Empty)
				.GroupBy(x => x.GroupUsed.GetGuid())
				.Select(x => (Key: x.Key, Value: x.FirstOrDefault(a => a.Project != null)?.Project))
				.Distinct(x => x.Key)
				.ToList();

			var planningCategory = PlanningCategoriesHelper.GetPlanCategory(connection, storage);

			foreach(var projectElementByGroupUsedGuid in projectElementInfo)
			{
				// Groups with no project are left as they are.
				if(projectElementByGroupUsedGuid.Value == null)
					continue;

				var groupUsedResourcesUsed = projectElementByGroupUsedGuid.Value.GetGroupUsedGroupUsedResourceUsages(projectElementByGroupUsedGuid.Key, planningCategory);

				// When the project element reports no group usages for this GUID in the planning
				// category, every non-expendable record tagged with that GUID is removed from the
				// caller's list in place.
				if(groupUsedResourcesUsed.Count() == 0)
				{
					resourcesUsed.RemoveAll(x => 
					{
						var nonExpRU = x as NonExpendableResourcesUsedReferenceObject;
						return nonExpRU != null && nonExpRU.GroupUsed.GetGuid() == projectElementByGroupUsedGuid.Key;
					});
				}
			}
		}

		public static List<ProjectResourcesReferenceObject> GetGroupUsedResources(ResourcesManager resourcesManager, List<ResourcesUsedReferenceObject> resourcesUsed)
		{
			var allGroupResUsed = resourcesUsed
				.Select(resourcesManager.GetResourceByRU)
				.SkipNulls()
				.Distinct()
				.ToArray();

			// Only resources with children can act as groups, so RootsHelper.GetRoots is given
			// just these.
			var hasChildrenGroups = allGroupResUsed
				.Where(x => x.HasChildren)
				.ToArray();

			var rootGroups = RootsHelper.GetRoots(hasChildrenGroups).ToArray();

			// Gathers the resources reached through each root group's usages, excluding the roots
			// themselves.
			var resourcesInGroup = rootGroups
				.SelectMany(x => resourcesManager.GetRUWithChildrenForResource(x, resourcesUsed))
				.Where(x => x.Resource != null && x.Resource.NotOneOf(rootGroups))
				.Select(x => x.Resource)
				.OfType<ProjectResourcesReferenceObject>()
				.ToArray();

			// If root group G and its member R are both used, only G is returned.
			var resultResource = allGroupResUsed.Except(resourcesInGroup).ToList();

			return resultResource;
		}
		
	}
}
