using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;

namespace SelroLia.DOCs.Model.Entities.Path
{
	/// <summary>
	/// Adds to entity load settings what one path step needs loaded, as the model's path items add
	/// it to object load settings; returns the settings the next step extends, or null when the
	/// step cannot be loaded through load settings.
	/// </summary>
	internal static class PathLoadSettingsCalculation
	{
		public static EntityLoadSettings Add(PathItem item, EntityLoadSettings loadSettings)
		{
			switch (item)
			{
				case ParameterPathItem parameterPath:
					loadSettings.Add(parameterPath.Parameter);
					return loadSettings;

				case LinkedObjectPathItem:
				case ObjectRemarksPathItem:
				case ObjectInstancePathItem:
					return null;

				case ApplicabilityPathItem:
					return loadSettings.AddApplicabilityEntity();

				case StartProductPathItem:
					return loadSettings.AddStartProductEntity();

				case EndProductPathItem:
					return loadSettings.AddEndProductEntity();

				case AllChildObjectsPathItem:
				case ChildObjectsPathItem:
					if (loadSettings is EntityLinkLoadSettings)
						AddChildren(loadSettings);
					return loadSettings;

				case AllParentObjectsPathItem:
					if (loadSettings is EntityLinkLoadSettings)
						AddParents(loadSettings);
					return loadSettings;

				case ChildHierarchyLinksPathItem childHierarchyPath:
					return AddHierarchy(childHierarchyPath.Group, loadSettings, AddChildren);

				case ParentHierarchyLinksPathItem parentHierarchyPath:
					return AddHierarchy(parentHierarchyPath.Group, loadSettings, AddParents);

				case LinkPathItem linkPath:
					return loadSettings.AddLink(linkPath.Group);

				case GroupPathItem groupPath:
					return groupPath.Group.IsTableOneToMany ? loadSettings.AddLink(groupPath.Group) : loadSettings;

				default:
					return loadSettings;
			}
		}

		/// <summary>
		/// For settings of the hierarchy rows the recursive load goes on the settings that own
		/// them; otherwise the hierarchy is added as a link and loads recursively itself.
		/// </summary>
		private static EntityLoadSettings AddHierarchy(Structure.ParameterGroup group, EntityLoadSettings loadSettings, System.Action<EntityLoadSettings> addDirection)
		{
			if (loadSettings is EntityLinkLoadSettings)
				addDirection(loadSettings);

			if (loadSettings.MasterGroup.IsHierarchyTable)
			{
				if (loadSettings is EntityLinkLoadSettings { Owner: EntityLinkLoadSettings owner })
					addDirection(owner);

				return loadSettings;
			}

			var linkSettings = loadSettings.AddLink(group);
			if (linkSettings != null)
				addDirection(linkSettings);

			return linkSettings;
		}

		private static void AddChildren(EntityLoadSettings loadSettings)
		{
			switch (loadSettings.HierarchyDirection)
			{
				case RelationLoadSettings.RecursiveLoadDirection.NotLoad:
					loadSettings.HierarchyDirection = RelationLoadSettings.RecursiveLoadDirection.Children;
					break;
				case RelationLoadSettings.RecursiveLoadDirection.Parents:
					loadSettings.HierarchyDirection = RelationLoadSettings.RecursiveLoadDirection.ChildrenParents;
					break;
			}
		}

		private static void AddParents(EntityLoadSettings loadSettings)
		{
			switch (loadSettings.HierarchyDirection)
			{
				case RelationLoadSettings.RecursiveLoadDirection.NotLoad:
					loadSettings.HierarchyDirection = RelationLoadSettings.RecursiveLoadDirection.Parents;
					break;
				case RelationLoadSettings.RecursiveLoadDirection.Children:
					loadSettings.HierarchyDirection = RelationLoadSettings.RecursiveLoadDirection.ChildrenParents;
					break;
			}
		}
	}
}
