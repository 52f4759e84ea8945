/*
 * Represents a search path step that yields one value per parent hierarchy link of a reference
 * object. GetValue loads the object's parents, passes each loaded link to the base AddValues and
 * wraps the results in a list collection. AddToLoadSettings requests recursive parent loading so
 * those links are present when values are computed.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Search.Path
{
	/// <summary> Элемент пути, представляющий связи с родителями </summary>
	public class ParentHierarchyLinksPathItem : HierarchyGroupPathItem
	{
		internal const string Id = "$ParentLinks";

		internal static string DefaultName => SelroLia.DOCs.Resources.Strings.Texts.ParentHierarchyLinksText;

		internal ParentHierarchyLinksPathItem(GroupPathItem parent, ParameterGroup hierarchyGroup) : base(parent, hierarchyGroup)
		{
		}

		/// <inheritdoc/>
		public override PathItemType Type => PathItemType.ParentHierarchyLink;

		public override string Name => DefaultName;

		/// <inheritdoc/>
		protected override PathItem Clone(PathItem parent)
		{
			// The clone keeps the same Group under the new parent, and CopyTo carries over the
			// remaining state.
			var newItem = new ParentHierarchyLinksPathItem((GroupPathItem)parent, Group);
			CopyTo(newItem);
			return newItem;
		}

		/// <inheritdoc/>
		public override bool IsOneToMany() => true;

		/// <inheritdoc/>
		internal override ObjectValue GetValue(int index, PathCalculationSettings settings, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance)
		{
			// With no object given, the child end of the incoming link is used, so that child's
			// parents are read.
			if (@object is null) @object = link.ChildObject;
			@object.Parents.Load();

			// Parents are loaded first so that CountLoaded sizes the list to the loaded links.
			var values = new List<ObjectValue>(@object.Parents.CountLoaded);

			foreach (var loadedParentLink in @object.Parents.GetHierarchyLinks())
			{
				AddValues(index, settings, values, null, loadedParentLink);
			}

			return new ListObjectValueCollection(values);
		}

		/// <inheritdoc/>
		internal override PathItem FindCopyInParent(PathItem parent)
		{
			if (parent is null) throw new ArgumentNullException(nameof(parent));

			// Throws with the enum's text when the parent has no child of this type.
			return parent.FindChildItem<ParentHierarchyLinksPathItem>(Type) ??
				throw new InvalidOperationException(Type.EnumToString());
		}

		/// <inheritdoc/>
		internal override string Serialize(ObjectSerializationMode mode) => mode switch
		{
			ObjectSerializationMode.Guid => Id,
			ObjectSerializationMode.Id => Id,
			ObjectSerializationMode.Name => DefaultName,
			_ => throw new ArgumentOutOfRangeException(nameof(mode), mode, null),
		};

		/// <inheritdoc/>
		internal override LoadSettings AddToLoadSettings(LoadSettings loadSettings)
		{
			var setting = loadSettings as RelationLoadSettings;
			if (setting != null)
			{
				setting.AddParentsRecursiveLoad();
			}

			// For a hierarchy-table master group, the owning relation settings also get recursive
			// parent loading, and the given settings are returned unchanged.
			if (loadSettings.MasterGroup.IsHierarchyTable)
			{
				(setting?.Owner as RelationLoadSettings)?.AddParentsRecursiveLoad();
				return loadSettings;
			}

			// Otherwise a relation for Group is added, and that new setting is returned.
			setting = loadSettings.AddRelation(Group);
			setting.AddParentsRecursiveLoad();

			return setting;
		}
	}
}
