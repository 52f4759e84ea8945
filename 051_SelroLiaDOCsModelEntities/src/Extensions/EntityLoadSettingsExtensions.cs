/*
 * Merges a requested recursive hierarchy direction into EntityLoadSettings and renders a settings
 * tree as text. Parents and Children combine into All instead of replacing each other.
 */
using SelroLia.DOCs.Common.Helpers.TextTables;
using SelroLia.DOCs.Model.Entities.Internal;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Entities.Extensions
{
	public static class EntityLoadSettingsExtensions
	{
		/// <summary>
		/// None becomes Parents and Children becomes All; Parents and All stay unchanged.
		/// </summary>
		public static void AddParentsRecursiveLoad(this EntityLoadSettings loadSettings)
		{
			switch (loadSettings.HierarchyDirection)
			{
				case RelationLoadSettings.RecursiveLoadDirection.None:
					loadSettings.HierarchyDirection = RelationLoadSettings.RecursiveLoadDirection.Parents;
					break;
				case RelationLoadSettings.RecursiveLoadDirection.Children:
					loadSettings.HierarchyDirection = RelationLoadSettings.RecursiveLoadDirection.All;
					break;
			}
		}

		/// <summary>
		/// None becomes Children and Parents becomes All; Children and All stay unchanged.
		/// </summary>
		public static void AddChildrenRecursiveLoad(this EntityLoadSettings loadSettings)
		{
			switch (loadSettings.HierarchyDirection)
			{
				case RelationLoadSettings.RecursiveLoadDirection.None:
					loadSettings.HierarchyDirection = RelationLoadSettings.RecursiveLoadDirection.Children;
					break;
				case RelationLoadSettings.RecursiveLoadDirection.Parents:
					loadSettings.HierarchyDirection = RelationLoadSettings.RecursiveLoadDirection.All;
					break;
			}
		}

		public static void AddRecursiveLoad(this EntityLoadSettings loadSettings, RelationLoadSettings.RecursiveLoadDirection loadDirection)
		{
			switch (loadDirection)
			{
				case RelationLoadSettings.RecursiveLoadDirection.Children:
					AddChildrenRecursiveLoad(loadSettings);
					break;
				case RelationLoadSettings.RecursiveLoadDirection.Parents:
					AddParentsRecursiveLoad(loadSettings);
					break;
				// Any other value, including None or All, overwrites the current direction, so
				// passing None clears it.
				default:
					loadSettings.HierarchyDirection = loadDirection;
					break;
			}
		}

		/// <summary>
		/// Child nodes come from Links. A link node whose master group name is A, whose link group
		/// name is B, and which has a static reference, 3 parameters and 2 hierarchy parameters,
		/// prints as "A -&gt; B [static] (5)".
		/// </summary>
		public static string GetVisualization(this EntityLoadSettings loadSettings)
		{
			return TreeToTextConversionHelper<EntityLoadSettings>.TreeToText(loadSettings, s => s.Links, s =>
			{
				var name = s.MasterGroup?.Name ?? "AnyReference";
				if (s is EntityLinkLoadSettings linkSetting)
				{
					name += $" -> {linkSetting.LinkGroup.Name}";
					if (linkSetting.StaticReference != null)
						name += " [static]";
				}
				var settings = s.GetParametersForSettings().Count + s.GetHierarchyParametersForSettings().Count;
				return $"{name} ({settings})";
			}, true);
		}
	}
}
