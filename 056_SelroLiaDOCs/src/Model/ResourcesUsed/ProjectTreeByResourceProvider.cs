/*
 * Builds a resource-by-project tree in which a resource node expands into root projects and a
 * project node expands into its child projects. Group children come first. Each project's usages
 * are then collected together with its descendants' usages, and removed from the shared list, so a
 * usage goes to the first project that claims it; the iteration order therefore decides placement.
 * A project node is expandable when some of its usages belong to a descendant project.
 * CanCreateCore allows creation at the root and under group-used nodes.
 */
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
	public class ProjectTreeByResourceProvider : ByResourceProviderBase
	{
		public override List<ResourceObject> GetChildren(ResourceObject parent, CancellationToken cancellationToken)
		{
			var children = new List<ResourceObject>();

			var resourcesManager = parent.ResourcesManager;
			var parentResource = parent.Resource;
			var parentProject = parent.Project;
			var rusUsed = parent.ResourcesUsed;
			var resourceType = parent.ResourceType;

			// This working copy is narrowed as projects claim usages; the caller's collection is
			// not changed.
			var rus = rusUsed.ToList();

			FillGroupChildren(children, resourcesManager, parentProject, parentResource, rus, parent, cancellationToken);

			// The node's reference object decides which branch is taken: a resource expands into
			// root projects, and a project expands into its child projects.
			var resourceObject = GetReferenceObjectCore(parent);

			if (resourceObject is ProjectResourcesReferenceObject)
			{
				var projectsUsed = resourcesManager.GetRootProjectsUsed().OfType<ProjectElement>();

				foreach (var projectElementUsed in projectsUsed)
				{
					if (cancellationToken.IsCancellationRequested)
						return children;
					
					var currentRus = resourcesManager.GetRUbyProjectWithChildren(projectElementUsed, rus);
					var ruHashSet = currentRus.Select(ru => ru.SystemFields.Id).ToHashSet();
					// Claimed usages are removed by id before the group-used filter, so usages
					// that the filter drops are still kept from later projects.
					rus = rus.Where(ru => ruHashSet.Contains(ru.SystemFields.Id) == false).ToList();

					GroupUsedResourceHelper.RemoveGroupUsedResourcesUsedBelongingOtherProjectElement(currentRus, resourcesManager.Connection, resourcesManager.Storage);
					// A project left with no usages after filtering gets no node.
					if (currentRus.Count == 0)
						continue;

					var projResourceObject = CreateResourceObjectForProject(resourcesManager, projectElementUsed, parentResource, parent, currentRus, System.Guid.Empty);
					children.Add(projResourceObject);
				}
			}
			else if (resourceObject is ProjectElement)
			{
				foreach (var childProjectElement in parentProject.Children.OfType<ProjectElement>())
				{
					if (cancellationToken.IsCancellationRequested)
						return children;

					var currentRus = resourcesManager.GetRUbyProjectWithChildren(childProjectElement, rus);

					// The empty check comes before the removal here, which gives the same result,
					// since an empty set removes nothing.
					if (currentRus.Count == 0)
						continue;
					
					var ruHashSet = currentRus.Select(ru => ru.SystemFields.Id).ToHashSet();
					rus = rus.Where(ru => ruHashSet.Contains(ru.SystemFields.Id) == false).ToList();

					GroupUsedResourceHelper.RemoveGroupUsedResourcesUsedBelongingOtherProjectElement(currentRus, resourcesManager.Connection, resourcesManager.Storage);
					if (currentRus.Count == 0)
						continue;

					var projResourceObject = CreateResourceObjectForProject(resourcesManager, childProjectElement, parentResource, parent, currentRus, System.Guid.Empty);
					children.Add(projResourceObject);
				}
			}
			else if (resourceType == ResourceType.GroupUsed)
			{
				// Group-used nodes are expanded by the helper, and every child is marked
				// expandable.
				GroupUsedResourceHelper.FillGroupUsedChildren(children, resourcesManager, parent.ResourcesUsed, parent.Project, parent, cancellationToken);
				children.ForEach(x => x.HasChildren = true);
			}

			return children;
		}

		private static ResourceObject CreateResourceObjectForProject(ResourcesManager resourcesManager, ProjectElement projectElement, 
			ProjectResourcesReferenceObject resource, ResourceObject parent, List<ResourcesUsedReferenceObject> resourcesUsed, System.Guid ruNotLoadingFromCache)
		{
			var projResourceObject = new ResourceObject(resourcesManager, resourcesUsed, projectElement, resource, parent, ruNotLoadingFromCache)
			{
				Name = projectElement.ToString(),
				Icon = projectElement.Class.Icon,
				IconKey = projectElement.Class.Guid.ToString(),
				HasChildren = resourcesUsed.Any(ru => resourcesManager.GetProjectIdByRU(ru) != projectElement.SystemFields.Id),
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

			// A node that repeats its parent's resource stands for a project; any other node,
			// including a root, stands for its resource.
			if (resourceObject.Parent != null && resourceObject.Parent.Resource == resourceObject.Resource)
			{
				return resourceObject.Project;
			}
			else
			{
				return resourceObject.Resource;
			}
		}

		protected override bool CanCreateCore(ResourceObject resourceObject, ResourceType resourceType)
		{
			if (resourceObject == null)
				return true;

			if (!base.CanCreateCore(resourceObject, resourceType))
				return false;

			var parentRo = resourceObject.Parent;

			if (parentRo == null)
			{
				// At the root, a group-used node accepts only non-expendable resources, and any
				// other root accepts every type.
				return resourceObject.ResourceType == ResourceType.GroupUsed ? resourceType == ResourceType.NonExpendable : true;
			}
			else if (parentRo.ResourceType == ResourceType.GroupUsed)
			{
				// Directly under a group-used node, only non-expendable resources can be created;
				// deeper nodes allow nothing.
				return resourceType == ResourceType.NonExpendable;
			}

			return false;
		}
	}
}
