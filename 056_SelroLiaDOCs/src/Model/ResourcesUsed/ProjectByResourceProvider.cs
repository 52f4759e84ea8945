/*
 * Builds the child nodes of a resources-used tree, and the kind of children depends on the parent
 * node's type. A group-used node gets group children from a helper, then one node for each
 * project-and-name bucket of rows that have no resource. A resource node gets one leaf for each
 * used project, split further when that project's rows fall into several groups, and then
 * FillGroupChildren adds its nodes. When the base reference lookup returns null, a node maps to
 * its resource or, if it shares its parent's resource, to its project. Creation is allowed only at
 * the root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.ResourcesUsed;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
	public class ProjectByResourceProvider : ByResourceProviderBase
	{
		public override List<ResourceObject> GetChildren(ResourceObject parent, CancellationToken cancellationToken)
		{
			// A node flagged as having no children gets an empty list without any lookup.
			return parent.HasChildren ? GetChildrenInternal(parent, cancellationToken) : new List<ResourceObject>();
		}

		internal List<ResourceObject> GetChildrenInternal(ResourceObject parent, CancellationToken cancellationToken)
		{
			List<ResourceObject> children = new List<ResourceObject>();

			if (parent.ResourceType == ResourceType.GroupUsed)
			{
				GroupUsedResourceHelper.FillGroupUsedChildren(children, parent.ResourcesManager, parent.ResourcesUsed, parent.Project, parent, cancellationToken);
				// Every child the helper filled is marked expandable; this runs before
				// FillOtherChildren, so only the helper's children are touched here.
				children.ForEach(x => x.HasChildren = true);

				FillOtherChildren(children, parent, cancellationToken);
			}
			else
			{
				FillResourceChildren(children, parent, cancellationToken);
			}

			return children;
		}

		private void FillOtherChildren(List<ResourceObject> children, ResourceObject parent, CancellationToken cancellationToken)
		{
			// Rows that are not group-used references and have no resource are bucketed first by
			// project, then by Name, and each inner list becomes one candidate node; for example,
			// project A rows named X, X, Y give two buckets.
			var tuples = parent.ResourcesUsed
				.Where(x => x.Class.IsGroupUsedResourcesUsedReference == false && x.Resource == null)
				.GroupBy(x => x.Project)
				.Select(x => (x.Key, x.GroupBy(y => y.Name).Select(y => y.ToList()).ToArray()))
				.ToArray();

			foreach (var tuple in tuples)
			{
				var projectElement = tuple.Key;

				foreach (var sameNamesRus in tuple.Item2)
				{
					// Cancellation returns with the children already added, so the caller gets a
					// partial list rather than an exception.
					if (cancellationToken.IsCancellationRequested)
						return;

					// Every row in the bucket was filtered to a null Resource, so the bucket is
					// skipped unless the ResourceObject itself resolves one.
					var resourceObject = new ResourceObject(projectElement.ResourcesManager, sameNamesRus, projectElement, null, parent, RuNotLoadingFromCache)
					{
						HasChildren = true,
					};

					var resource = resourceObject.Resource;

					if (resource == null)
						continue;

					projectElement.ResourcesManager.GetIconForResource(resource, out var icon, out var iconKey);

					// The display name comes from the resolved resource text and replaces whatever
					// the constructor set.
					resourceObject.Name = resource.ToString();
					resourceObject.Icon = icon;
					resourceObject.IconKey = iconKey;

					if (resourceObject.Resource != null)
					{
						children.Add(resourceObject);
					}
				}
			}
		}

		private void FillResourceChildren(List<ResourceObject> children, ResourceObject parent, CancellationToken cancellationToken)
		{
			var parentResource = parent.Resource;

			// A resource node with no resource yields no children, and FillGroupChildren is not
			// reached.
			if (parentResource == null)
				return;

			var resourcesManager = parent.ResourcesManager;
			var projectElement = parent.Project;
			var rusUsed = parent.ResourcesUsed;

			// Only rows whose resource id matches the parent's are kept, keyed by project id, so
			// each project below gets its rows with one dictionary lookup.
			var dictRus = rusUsed
				.Where(x => resourcesManager.GetResourceIdByRU(x) == parentResource.SystemFields.Id)
				.GroupBy(resourcesManager.GetProjectIdByRU)
				.ToDictionary(x => x.Key, x => x.ToArray());

			foreach (var projectElementUsed in resourcesManager.ProjectsUsed.OfType<ProjectElement>())
			{
				if (cancellationToken.IsCancellationRequested)
					return;

				// A project with no matching rows gets an empty array, and rows that fail
				// CheckRUComponents are then dropped.
				var rus = dictRus
					.GetDictValueOrDefault(projectElementUsed.SystemFields.Id, Array.Empty<ResourcesUsedReferenceObject>())
					.Where(ru => resourcesManager.CheckRUComponents(ru, parentResource, projectElementUsed))
					.ToList();

				if (rus.Count == 0)
					continue;

				// The helper can remove rows from the list in place, hence the second emptiness
				// check.
				GroupUsedResourceHelper.RemoveGroupUsedResourcesUsedBelongingOtherProjectElement(rus, resourcesManager.Connection, resourcesManager.Storage);

				if (rus.Count == 0)
					continue;

				var groupedRusByResource = rus
					.GroupBy(resourcesManager.GetGroupByRU)
					.ToList();

				// When rows split into several groups, each group gets a leaf that uses the group
				// key as its resource and appends the key text to the name, as in "Project (key)";
				// with one group, a single leaf uses the parent's resource and all rows.
				if (groupedRusByResource.Count > 1)
				{
					foreach (var groupRu in groupedRusByResource)
					{
						var projResourceObject = CreateResourceObjectForProject(resourcesManager, projectElementUsed ?? projectElement, groupRu.Key, parent, groupRu.ToList(),
							RuNotLoadingFromCache);

						if (groupRu.Key != null)
						{
							projResourceObject.Name += string.Format(" ({0})", groupRu.Key);
						}

						children.Add(projResourceObject);
					}
				}
				else
				{
					var projResourceObject = CreateResourceObjectForProject(resourcesManager, projectElementUsed ?? projectElement, parentResource, parent, rus,
						RuNotLoadingFromCache);

					children.Add(projResourceObject);
				}
			}

			// Group children come after all project leaves and receive every row of the parent,
			// not just the filtered ones.
			FillGroupChildren(children, resourcesManager, projectElement, parentResource, rusUsed.ToList(), parent, cancellationToken);
		}

		private static ResourceObject CreateResourceObjectForProject(ResourcesManager resourcesManager, ProjectElement projectElement,
			ProjectResourcesReferenceObject resource,
			ResourceObject parent, List<ResourcesUsedReferenceObject> resourcesUsed, Guid ruNotLoadingFromCache)
		{
			// Leaves take the project's name and class icon, use the class Guid as the icon key,
			// and never expand.
			var projResourceObject = new ResourceObject(resourcesManager, resourcesUsed, projectElement, resource, parent, ruNotLoadingFromCache)
			{
				Name = projectElement.ToString(),
				Icon = projectElement.Class.Icon,
				IconKey = projectElement.Class.Guid.ToString(),
				HasChildren = false
			};

			return projResourceObject;
		}

		protected override ReferenceObject GetReferenceObjectCore(ResourceObject resourceObject)
		{
			var reference = base.GetReferenceObjectCore(resourceObject);
			if (reference != null)
				return reference;

			if (resourceObject == null)
				return null;

			// A child whose resource differs from its parent's resolves to that resource; a child
			// that shares it, such as a single-group project leaf, resolves to its project.
			if (resourceObject.Parent != null)
			{
				if (resourceObject.Parent.Resource != resourceObject.Resource)
				{
					return resourceObject.Resource;
				}
				else
				{
					return resourceObject.Project;
				}
			}
			else
			{
				return resourceObject.Resource;
			}
		}

		protected override bool CanCreateCore(ResourceObject resourceObject, ResourceType resourceType)
		{
			// With no node given, creation is allowed without consulting the base check.
			if (resourceObject == null)
				return true;

			if (!base.CanCreateCore(resourceObject, resourceType))
				return false;

			// Создавать можно только в корне.
			return resourceObject.Parent == null;
		}
	}
}
