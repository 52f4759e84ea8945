/*
 * Represents the object-instance step of a search path that sits under a group item. When reading
 * values or matching conditions, it passes a referenced object instance on to the next path item,
 * or it uses the instance itself when this item is last in the path. When matching without a given
 * instance, it tries every instance of the object and succeeds if any one matches. It also
 * requests a relation in instance-mode load settings, serializes to a fixed id or display name,
 * and extends the search field's parameter path with the link id that matches the path's last
 * entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search.Path
{
	/// <summary>
	/// Элемент пути для экземпляров объекта.
	/// </summary>
	public class ObjectInstancePathItem : GroupPathItem
	{
		internal const string Id = "$ObjectInstance";

		private static readonly IconImage _icon = IconImage.Get("ObjectInstance_small");

		internal static string DefaultName => Texts.ObjectInstanceText;

		/// <summary>
		/// The base receives the description of the parent group's instances reference, so the
		/// parent must be a group item whose group has instance info.
		/// </summary>
		internal ObjectInstancePathItem(GroupPathItem parent)
			: base(parent, parent.Group.InstancesGroupInfo.InstancesReference.Description)
		{
		}

		/// <summary>
		/// Пиктограмма для отображения в пользовательском интерфейсе.
		/// </summary>
		public override IconImage Icon => _icon;

		/// <summary>
		/// Имя элемента пути.
		/// </summary>
		public override string Name => DefaultName;

		/// <summary>
		/// Тип элемента пути.
		/// </summary>
		public override PathItemType Type => PathItemType.ObjectInstance;

		/// <summary>
		/// Параметр поддерживается поиском.
		/// </summary>
		public override SupportSearchTypes SupportSearchType => SupportSearchTypes.NotSupported;

		public override bool IsOneToMany() => false;

		/// <summary>
		/// Index is this item's position in Path; with three items and index 1 the call moves on to
		/// Path[2], passing the instance as the object and no link or instance; at index 2 the
		/// instance itself is wrapped as the value.
		/// </summary>
		internal override ObjectValue GetValue(int index, PathCalculationSettings settings, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance)
		{
			if (objectInstance == null)
				return ObjectValue.Null;

			return Path.Count > index + 1
				? Path[index + 1].GetValue(index + 1, settings, objectInstance, null, null)
				: new ReferenceObjectValue(objectInstance);
		}

		internal override bool Match(int index, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance, ComparisonOperator @operator, object value)
		{
			if (objectInstance == null)
			{
				// With no instance given, each instance of the object is checked, and each
				// recursive call takes the branch below.
				IEnumerable<ReferenceObjectInstance> objectInstances = @object.GetObjectInstances();
				// A null or empty instance list matches nothing.
				if (objectInstances.IsNullOrEmpty())
					return false;

				return objectInstances.Any(a => Match(index, null, link, a, @operator, value));
			}

			return Path.Count > index + 1
				? Path[index + 1].Match(index + 1, objectInstance, null, null, @operator, value)
				: @operator.Compare(objectInstance, value);
		}

		protected override PathItem Clone(PathItem parent)
		{
			// The parent must be a GroupPathItem, because the constructor reads its group.
			var instance = new ObjectInstancePathItem(parent as GroupPathItem);
			CopyTo(instance);

			return instance;
		}

		internal override PathItem FindCopyInParent(PathItem parent)
		{
			if (parent is null)
				throw new ArgumentNullException(nameof(parent));

			// Throws, with the item type as the message, when the parent has no instance child.
			return parent.FindChildItem<ObjectInstancePathItem>(PathItemType.ObjectInstance) ?? throw new InvalidOperationException(PathItemType.ObjectInstance.EnumToString());
		}

		internal override LoadSettings AddToLoadSettings(LoadSettings loadSettings)
		{
			// Returns null when instance mode is off, so no relation is requested.
			return loadSettings.UseInstanceMode ? loadSettings.AddRelation(this.Group) : null;
		}

		internal override string Serialize(ObjectSerializationMode mode)
		{
			return mode == ObjectSerializationMode.Name 
				? Name
				: Id;
		}

		internal override void AddToSearchField(SearchField searchField)
		{
			var path = searchField.PathToParameter;

			// An empty path gets no link id before the base call.
			if (path.Count > 0)
			{
				var last = path.Last();

				var info = Group.InstancesGroupInfo;

				// A path ending at the master reference gets the link to objects, and one ending
				// at its hierarchy group gets the link to hierarchy; any other ending adds
				// nothing.
				if (last == info.MasterReferenceId)
					searchField.PathToParameter.Add(info.LinkToObjectId);
				else if (last == info.MasterReference.HierarchyGroupId)
					searchField.PathToParameter.Add(info.LinkToHierarchyId);
			}

			// The base runs last, so anything it adds comes after the link id.
			base.AddToSearchField(searchField);
		}
	}
}
