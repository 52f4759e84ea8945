/*
 * Represents a one-to-many search path step that expands an object into the hierarchy links to its
 * children. GetValue loads the object's children and collects values for each child link through
 * the inherited AddValues. AddToLoadSettings asks the load settings to load children recursively.
 * Serialize and FindCopyInParent let the step be stored by a fixed identifier or display name and
 * be found again under a parent.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References.Links.Extensions;

namespace SelroLia.DOCs.Model.Search.Path
{
	public class ChildHierarchyLinksPathItem : HierarchyGroupPathItem
	{
		#region Static members

		/// <summary>
		/// Serialized form of this step for both the Id and the Guid modes.
		/// </summary>
		internal const string Id = "$ChildLinks";

		internal static string DefaultName => SelroLia.DOCs.Resources.Strings.Texts.ChildHierarchyLinksText;

		#endregion

		#region Constructors

		internal ChildHierarchyLinksPathItem(GroupPathItem parent, SelroLia.DOCs.Model.Structure.ParameterGroup hierarchyGroup)
			: base(parent, hierarchyGroup)
		{
		}

		#endregion

		#region Properties

		public override PathItemType Type => PathItemType.ChildHierarchyLink;

		public override string Name => DefaultName;

		#endregion

		#region Methods

		/// <summary>
		/// The new parent must be a GroupPathItem, or the cast throws; CopyTo then carries over the
		/// state held by the base classes.
		/// </summary>
		protected override PathItem Clone(PathItem parent)
		{
			var result = new ChildHierarchyLinksPathItem((GroupPathItem)parent, Group);
			CopyTo(result);
			return result;
		}

		public override bool IsOneToMany() => true;

		internal override SelroLia.DOCs.Model.References.ObjectValue GetValue(int index, PathCalculationSettings settings, SelroLia.DOCs.Model.References.ReferenceObject @object, SelroLia.DOCs.Model.References.ComplexHierarchyLink link, SelroLia.DOCs.Model.References.ObjectsInstances.ReferenceObjectInstance objectInstance)
		{
			// With no object given, evaluation starts from the child end of the incoming link.
			if (@object is null)
			{
				@object = link.ChildObject;
			}

			// Children are loaded first so that CountLoaded can size the list's capacity.
			@object.Children.Load();

			var values = new System.Collections.Generic.List<SelroLia.DOCs.Model.References.ObjectValue>(@object.Children.CountLoaded);
			foreach (var childLink in @object.Children.GetHierarchyLinks())
			{
				// Each child link is passed to AddValues with a null object, so values are taken
				// through the link rather than through a separate object.
				AddValues(index, settings, values, null, childLink);
			}

			return new SelroLia.DOCs.Model.References.ListObjectValueCollection(values);
		}

		internal override PathItem FindCopyInParent(PathItem parent)
		{
			if (parent is null)
			{
				throw new System.ArgumentNullException(nameof(parent));
			}

			// The matching item is looked up among the parent's children by type; if it is absent,
			// the exception message is the type's name.
			return parent.FindChildItem<ChildHierarchyLinksPathItem>(Type) ?? throw new System.InvalidOperationException(Type.EnumToString());
		}

		internal override string Serialize(SelroLia.DOCs.Model.Configuration.ObjectSerializationMode mode)
		{
			switch (mode)
			{
				case SelroLia.DOCs.Model.Configuration.ObjectSerializationMode.Id:
				case SelroLia.DOCs.Model.Configuration.ObjectSerializationMode.Guid:
					return Id;
				case SelroLia.DOCs.Model.Configuration.ObjectSerializationMode.Name:
					return DefaultName;
				default:
					// Any mode other than Id, Guid or Name is rejected.
					throw new System.ArgumentOutOfRangeException(nameof(mode), mode, null);
			}
		}

		internal override SelroLia.DOCs.Model.References.LoadSettings AddToLoadSettings(SelroLia.DOCs.Model.References.LoadSettings loadSettings)
		{
			// Recursive child loading is added to any relation settings that come in, whatever the
			// master group is.
			var relationLoadSettings = loadSettings as SelroLia.DOCs.Model.References.RelationLoadSettings;
			if (relationLoadSettings != null)
			{
				relationLoadSettings.AddChildrenRecursiveLoad();
			}

			// For a hierarchy-table master group, no new relation is created. If the owner of the
			// relation settings is itself relation settings, it also gets recursive child loading,
			// and the incoming settings are returned unchanged.
			if (loadSettings.MasterGroup.IsHierarchyTable)
			{
				if (!(relationLoadSettings?.Owner is SelroLia.DOCs.Model.References.RelationLoadSettings relationLoadSettingsOwner))
				{
					return loadSettings;
				}

				relationLoadSettingsOwner.AddChildrenRecursiveLoad();
				return loadSettings;
			}

			// Otherwise a relation for this step's group is added and returned, so later steps
			// build on that relation instead of the incoming settings.
			relationLoadSettings = loadSettings.AddRelation(Group);
			relationLoadSettings.AddChildrenRecursiveLoad();
			return relationLoadSettings;
		}

		#endregion
	}
}
