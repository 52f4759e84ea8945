/*
 * Represents one style set: a named record whose element styles are kept as a to-many link under
 * the ElementStyles relation key. Each lookup method asks that link for its styles as one style
 * type and walks them in the order the link returns them. It hands back the first style whose
 * Match accepts the input, so that order sets priority, and null means no style applies.
 * Single-instance styles such as the chart style just take the first one, and new element styles
 * are created into the same link.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.References.HighlightedDateTypes;
using SelroLia.DOCs.References.Labels;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.PlanningCategories;
using SelroLia.DOCs.References.ResourcesUsed;
using SelroLia.DOCs.References.Styles;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Parameters.ProjectManagement;
using SelroLia.DOCs.Model.Structure;
using System.Linq;

namespace SelroLia.DOCs.References.StyleSets
{
	public class StyleSetObject : SpecialReferenceObject<StyleSetsReference>
	{
		/// <summary>
		/// Guid keys of the style set's own parameters, read through the indexer by the properties
		/// below.
		/// </summary>
		public class FieldKeys
		{
			public static readonly Guid Name = new Guid("50f06b44-ab47-4c8e-b185-9e0ec17c2d1d");
			public static readonly Guid Description = new Guid("aa1043e0-25c9-4182-9e98-02a86b8e0659");
			public static readonly Guid IsInSettings = new Guid("645f262a-dc92-4b4d-8702-50d19639b658");
			public static readonly Guid IsInherited = new Guid("99632aef-4fdf-41ca-ab1d-199154c6cd34");
		}

		public class RelationKeys
		{
			public static readonly Guid ElementStyles = new Guid("ddafd37c-49e2-42ca-b0ea-ba56d32847e6");
		}

		/// <summary>
		/// Shared by every lookup here; the generic type picks which kind of linked style is
		/// returned.
		/// </summary>
		private IEnumerable<T> GetElementStyles<T>() where T : StyleReferenceObject
		{
			return Links.ToMany[RelationKeys.ElementStyles].GetLinkedObjects<T>();
		}

		/// <summary>
		/// Yields lazily and in a fixed order: paths from element styles, then link styles, then
		/// label styles, then resources styles. Nothing is read until the caller enumerates.
		/// </summary>
		public IEnumerable<ReferencePath> GetPathInStyleMatching()
		{
			foreach (var elementStyle in GetElementStyles<StyleElementObject>())
			{
				foreach (var path in elementStyle.GetPathInStyleMatching())
				{
					yield return path;
				}
			}

			foreach (var linkStyle in GetElementStyles<StyleLinkObject>())
			{
				foreach (var path in linkStyle.GetPathInStyleMatching())
				{
					yield return path;
				}
			}

			foreach (var labelStyle in GetElementStyles<StyleLabelObject>())
			{
				foreach (var path in labelStyle.GetPathInStyleMatching())
				{
					yield return path;
				}
			}

			foreach (var resourcesStyle in GetElementStyles<StyleResourcesObject>())
			{
				foreach (var path in resourcesStyle.GetPathInStyleMatching())
				{
					yield return path;
				}
			}
		}

		public T GetElementStyle<T>(ProjectElement projectElement, AdditionalStyleSelectionInfo additionalStyleSelectionInfo)
			where T : BaseStyleElementObject
		{
			if (projectElement == null)
			{
				return null;
			}

			// The element is passed through the style-matching storage before matching. When no
			// storage is found, the null-conditional makes projectElement null, and the method
			// returns null instead of matching the unwrapped element.
			var styleMatchingStorage = projectElement.Reference.FindStorageInReference();
			projectElement = styleMatchingStorage?.Append(projectElement);
			if (projectElement == null)
			{
				return null;
			}

			// First match wins, so when two styles both match an element, the one earlier in the
			// link is used.
			foreach (var styleElement in GetElementStyles<T>())
			{
				if (styleElement.Match(projectElement, additionalStyleSelectionInfo))
				{
					return styleElement;
				}
			}

			return null;
		}

		public StyleLinkObject GetLinkStyle(IDependency dependency, bool isConnectedWithControlPointProjection, AdditionalStyleSelectionInfo additionalStyleSelectionInfo)
		{
			if (dependency == null)
			{
				return null;
			}

			foreach (var style in GetElementStyles<StyleLinkObject>())
			{
				if (style.Match(dependency, isConnectedWithControlPointProjection, additionalStyleSelectionInfo))
				{
					return style;
				}
			}

			return null;
		}

		public StyleLabelObject GetLabelStyle(LabelObject label)
		{
			if (label == null)
			{
				return null;
			}

			foreach (var style in GetElementStyles<StyleLabelObject>())
			{
				if (style.Match(label))
				{
					return style;
				}
			}

			return null;
		}

		public StyleHighlightedDateObject GetHighlightedDateStyle(HighlightedDateType highlightedDateType)
		{
			if (highlightedDateType == null)
			{
				return null;
			}

			foreach (var style in GetElementStyles<StyleHighlightedDateObject>())
			{
				if (style.Match(highlightedDateType))
				{
					return style;
				}
			}

			return null;
		}

		public StyleChartObject GetChartStyle()
		{
			return GetElementStyles<StyleChartObject>().FirstOrDefault();
		}

		/// <summary>
		/// Unlike the other lookups there is no null guard, so all arguments, including the
		/// optional resources-used object, go straight to each style's Match.
		/// </summary>
		public StyleResourcesObject GetResourcesStyle(PlanningCategory category, bool hasCollisions, ProjectElement projectElement, ResourcesUsedReferenceObject ru = null)
		{
			foreach (var style in GetElementStyles<StyleResourcesObject>())
			{
				if (style.Match(category, hasCollisions, projectElement, ru))
				{
					return style;
				}
			}

			return null;
		}

		public ResourceUsagesOrderStyleObject GetResourceUsagesOrderStyle()
		{
			return GetElementStyles<ResourceUsagesOrderStyleObject>().FirstOrDefault();
		}

		public GroupUsedStyleObject GetGroupUsedStyle()
		{
			return GetElementStyles<GroupUsedStyleObject>().FirstOrDefault();
		}

		internal StyleSetObject(StyleSetsReference reference) : base(reference)
		{
		}

		/// <summary>
		/// Hides the base Class with a typed view; the cast throws if the class is not a
		/// StyleSetType.
		/// </summary>
		public new StyleSetType Class => (StyleSetType)base.Class;

		public StringParameter Name => (StringParameter)this[FieldKeys.Name];

		public StringParameter Description => (StringParameter)this[FieldKeys.Description];

		public BooleanParameter IsInSettings => (BooleanParameter)this[FieldKeys.IsInSettings];

		public BooleanParameter IsInherited => (BooleanParameter)this[FieldKeys.IsInherited];

		public ReferenceObjectCollection ElementStyles => Links.ToMany[RelationKeys.ElementStyles].Objects;

		/// <summary>
		/// Creates a style in the ElementStyles list from a class Guid through CreateListObject.
		/// The overload below instead goes to the link's reference and creates the object from a
		/// class object.
		/// </summary>
		public ReferenceObject CreateElementStyle(Guid listObjectClass)
		{
			return CreateListObject(RelationKeys.ElementStyles, listObjectClass);
		}

		public ReferenceObject CreateElementStyle(ClassObject listObjectClass)
		{
			return Links.ToMany[RelationKeys.ElementStyles].LinkReference.CreateReferenceObject(listObjectClass);
		}
	}
}
