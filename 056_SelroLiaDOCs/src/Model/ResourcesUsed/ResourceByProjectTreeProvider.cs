/*
 * Builds a resource tree in which each project node lists its child projects that pass the
 * projects filter, then shared-use groups and resource groups for its own resources used.
 * GetRootObjects makes one root node that carries every resource-used record from the manager.
 * GetChildren passes the still-unassigned records down from project to child project, so a record
 * taken by one child project is not handed to a later one. The edit, create and delete checks all
 * work on the reference object that GetReferenceObjectCore resolves for a node.
 */
namespace SelroLia.DOCs.Model.ResourcesUsed
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Model.References;
	using SelroLia.DOCs.Model.Structure;
	using SelroLia.DOCs.Resources;
	using SelroLia.DOCs.References.ProjectManagement;
	using SelroLia.DOCs.References.ProjectResources;
	using SelroLia.DOCs.References.ResourcesUsed;
	using System.Linq;

	public class ResourceByProjectTreeProvider : ResourceObjectProviderBase, IResourceObjectsProvider
	{
		/// <summary>
		/// Set of resource type ids assigned to every project node this provider creates, as the
		/// types counted when that node's value is calculated.
		/// </summary>
		public HashSet<Guid> ResourceTypesIncludedInValueCalculationForProject { get; set; } = new HashSet<Guid>();

		public List<ResourceObject> GetRootObjects(ResourcesManager resourcesManager, ProjectElement projectElement, CancellationToken cancellationToken)
		{
			// The root sees all resource-used records; GetChildren later splits them among child
			// projects.
			var resourcesUsedRefs = resourcesManager.ResourcesUsed.ToList();
			var root = CreateResourceObjectForProject(resourcesManager, projectElement, parent: null, resourcesUsedRefs);

			return new List<ResourceObject> { root };
		}

		public List<ResourceObject> GetRootObjects(
			ResourcesManager resourcesManager, ProjectResourcesReferenceObject resource, CancellationToken cancellationToken)
		{
			// Trees rooted at a single resource are not built by this provider, so the list is
			// always empty.
			return new List<ResourceObject>();
		}

		public List<ResourceObject> GetChildren(ResourceObject parent, CancellationToken cancellationToken)
		{
			var children = new List<ResourceObject>();

			var projectElement = parent.Project;
			if (projectElement == null)
				return children;

			var resourcesUsedRefs = parent.ResourcesUsed;
			var resourcesManager = parent.ResourcesManager;

			// Group and shared-use nodes share their parent's project, so the reference type
			// decides which branch fills the children.
			var refObject = GetReferenceObject(parent);
			if (refObject is ProjectResourcesReferenceObject groupPR)
			{
				FillGroupChildren(children, resourcesManager, projectElement, groupPR, resourcesUsedRefs.ToList(), parent, cancellationToken);
				return children;
			}
			if (refObject is GroupUsedResourcesUsedReferenceObject)
			{
				GroupUsedResourceHelper.FillGroupUsedChildren(children, resourcesManager, resourcesUsedRefs, projectElement, parent, cancellationToken);
				return children;
			}

			// A working copy of the records not yet assigned, which shrinks as each child project
			// claims its own.
			var childRUList = resourcesUsedRefs.ToList();

			foreach (var childProject in projectElement.Children.OfType<ProjectElement>().Where(p => IsMatchingFilter(p, resourcesManager)))
			{
				if (cancellationToken.IsCancellationRequested)
					return children;

				// A child project's records are looked up only in the remaining list, so a record
				// claimed by an earlier sibling cannot show up twice.
				var childResourcesUsed = resourcesManager.GetRUbyProjectWithChildren(childProject, childRUList);
				// Если у элемента есть доч РУ, то убираем их из списка необработанных, что бы в дальнейшем не создавать для них дубли
				if (childResourcesUsed.Count > 0)
				{
					var childResourcesUsedHashSet = new HashSet<int>(childResourcesUsed.Select(ru => ru.Id));
					childRUList = childRUList.Where(ru => !childResourcesUsedHashSet.Contains(ru.Id)).ToList();
				}
				// Если есть РД ведущие в совместное использование и лежащие в проекте, который относится к другому проекту, то удаляем такие РД из списка 
				GroupUsedResourceHelper.RemoveGroupUsedResourcesUsedBelongingOtherProjectElement(childResourcesUsed, resourcesManager.Connection,
					resourcesManager.Storage);
				// The child node gets the records as left after the shared-use records of other
				// project elements were removed.
				var resource = CreateResourceObjectForProject(resourcesManager, childProject, parent, childResourcesUsed);
				children.Add(resource);
			}

			// Если проект не прогружается из кеша, вычисляем РГИ "Совместное использование"
			if (cancellationToken.IsCancellationRequested)
				return children;
			// Only records no child project claimed reach the shared-use groups and, through the
			// unprocessed list, the resource groups.
			GroupUsedResourceHelper.FillGroupsUsed(children, resourcesManager, childRUList, projectElement, parent, RuNotLoadingFromCache);
			FillChildGroups(children, resourcesManager, projectElement, parent, childRUList, cancellationToken);

			return children;
		}

		private List<ResourcesUsedReferenceObject> FillChildGroups(List<ResourceObject> children, ResourcesManager resourcesManager, ProjectElement projectElement,
			ResourceObject parent, List<ResourcesUsedReferenceObject> unprocessedRU, CancellationToken cancellationToken)
		{
			// Group nodes are built from this project's own records, not from those of its
			// subprojects.
			var resourcesUsedRefs = resourcesManager.GetRUbyProject(projectElement);
			var groups = GetGroups(resourcesManager, resourcesUsedRefs);

			if (cancellationToken.IsCancellationRequested)
				return unprocessedRU;

			FillGroups(children, resourcesManager, groups, projectElement, parent, unprocessedRU, RuNotLoadingFromCache, cancellationToken);
			return unprocessedRU;
		}

		private ResourceObject CreateResourceObjectForProject(ResourcesManager resourcesManager,
			ProjectElement projectElement, ResourceObject parent, List<ResourcesUsedReferenceObject> resourcesUsed)
		{
			return new ResourceObject(resourcesManager, resourcesUsed, projectElement, null, parent, default(Guid))
			{
				Name = $"{projectElement}",
				Icon = projectElement.Class.Icon,
				IconKey = ((GuidDomainObject)projectElement.Class).Guid.ToString(),
				HasChildren = HasChildren(projectElement, resourcesManager) || resourcesUsed.Count > 0,
				ResourceTypesIncludedInValueCalculation = ResourceTypesIncludedInValueCalculationForProject,
			};
		}

		/// <summary>
		/// With no filter every project matches; otherwise a project matches when its own id or any
		/// descendant's id is in the filter, e.g. filter {7} matches project 3 whose grandchild has
		/// id 7.
		/// </summary>
		private static bool IsMatchingFilter(ProjectElement projectElement, ResourcesManager resourcesManager)
		{
			var projectsFilter = resourcesManager.ProjectsFilter;
			if (projectsFilter == null)
				return true;

			// Loads the whole subtree downward first, so that FlattenMany below can see every
			// descendant.
			if (projectElement.Children.State == LoadState.NotLoaded)
				projectElement.Reference.RecursiveLoad(new ReferenceObject[] { projectElement }, RelationLoadSettings.RecursiveLoadDirection.Down, null);

			if (projectsFilter.Contains(projectElement.Id))
				return true;

			return projectElement.FlattenMany(p => p.Children).Any(c => projectsFilter.Contains(c.Id));
		}

		/// <summary>
		/// Определяет, содержит ли проект дочерние проекты, проходящие по фильтру
		/// </summary>
		private static bool HasChildren(ProjectElement projectElement, ResourcesManager resourcesManager)
		{
			return resourcesManager.ProjectsMatchingFilter.Any(p => p.Parent == projectElement);
		}


		protected override ReferenceObject GetReferenceObjectCore(ResourceObject resourceObject)
		{
			// A node with the same project as its parent is a group or resource node and resolves
			// to its group or resource; a root node, or a node whose project differs from its
			// parent's, resolves to its project element.
			if (resourceObject.Parent != null && resourceObject.Project == resourceObject.Parent.Project)
				return base.GetReferenceObjectCore(resourceObject) ?? resourceObject.Resource;

			return resourceObject.Project;
		}

		private protected override bool GetHasChildren(ProjectResourcesReferenceObject group, ResourcesManager resourcesManager, List<ResourcesUsedReferenceObject> resourcesUsed)
		{
			// A group has children when at least one record points to a resource other than the
			// group itself.
			return resourcesUsed.Any(ru => resourcesManager.GetResourceIdByRU(ru) != group.SystemFields.Id);
		}

		protected override bool CanCreateCore(ResourceObject resourceObject, ResourceType resourceType)
		{
			if (resourceObject == null)
				return false;

			if (!base.CanCreateCore(resourceObject, resourceType))
				return false;

			var reference = GetReferenceObject(resourceObject);
			if (reference == null)
				return false;

			// Anything can be created under a project node; under a shared-use node only
			// non-expendable resources can be created.
			return reference is ProjectElement || (resourceObject.ResourceType == ResourceType.GroupUsed && resourceType == ResourceType.NonExpendable);
		}

		protected override bool CanEditCore(ResourceObject resourceObject)
		{
			if (!base.CanEditCore(resourceObject))
				return false;

			var reference = GetReferenceObject(resourceObject);
			if (reference == null)
				return false;

			// Resources used can be edited, and so can groups, but only those without children.
			return reference is ResourcesUsedReferenceObject || (reference is ProjectResourcesReferenceObject && !resourceObject.HasChildren);
		}

		protected override bool CanDeleteCore(ResourceObject resourceObject)
		{
			if (!base.CanDeleteCore(resourceObject))
				return false;

			var reference = GetReferenceObject(resourceObject);
			// Every node can be deleted except project nodes.
			return reference != null && !(reference is ProjectElement);
		}
	}
}
