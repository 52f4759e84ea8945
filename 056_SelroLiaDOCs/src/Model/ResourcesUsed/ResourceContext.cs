/*
 * Describes a project resource either on its own or inside a resource group, with a lazily created
 * list of other contexts that this one excludes.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.References.ProjectResources;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
	internal class ResourceContext
	{
		public ResourceContext(ProjectResourcesReferenceObject resource, bool isGroupUsedRu, ProjectResourcesReferenceObject resourceGroup = null)
		{
			Resource = resource;
			ResourceGroup = resourceGroup;
			IsGroupUsedRu = isGroupUsedRu;
		}

		private List<ResourceContext> _excludedResources;
		public bool IsGroupUsedRu { get; private set; }
		public ProjectResourcesReferenceObject Resource { get; private set; }
		public ProjectResourcesReferenceObject ResourceGroup { get; set; }
		public List<ResourceContext> ExcludedResources => _excludedResources ?? (_excludedResources = new List<ResourceContext>());

		public bool IsSame(ResourceContext other)
		{
			if (Resource.SystemFields.Id != other.Resource.SystemFields.Id) return false;
			// A missing group counts as -1, so two contexts with the same resource and no group
			// are the same, while resource 5 in group 7 differs from resource 5 alone.
			var g = ResourceGroup != null ? ResourceGroup.SystemFields.Id : -1;
			var og = other.ResourceGroup != null ? other.ResourceGroup.SystemFields.Id : -1;
			return g == og;
		}
		public bool IsExcluded(ResourceContext context)
		{
			// Checks whether this context appears in the given context's exclusion list, not the
			// reverse.
			return context.ExcludedResources.Any(c => c.IsSame(this));
		}
	}
}
