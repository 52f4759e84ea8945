/*
 * A search path item that stands for every descendant of an object at any depth. GetValue walks
 * the subtree depth-first and gathers each descendant's values into one collection. IsLoaded and
 * Match hand each child to the next path item, or test the children themselves when this item ends
 * the path. For a complex hierarchy the walk goes through hierarchy links rather than plain child
 * objects. AddToSearchField and AddToLoadSettings switch the server-side search and loading into
 * recursive all-children mode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using Texts = SelroLia.DOCs.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Search.Path
{
	/// <summary>
	/// Элемент пути поиска, обозначающий все дочерние объекты на всех уровнях вложенности
	/// </summary>
	public class AllChildObjectsPathItem : GroupPathItem
	{
		#region Конструкторы

		/// <summary>
		/// When the parent's group is a link group, this item's Group becomes that group's slave
		/// group, so later steps read Group.HierarchyType and Guid from the slave group.
		/// </summary>
		internal AllChildObjectsPathItem(GroupPathItem parent)
			: base(parent, parent.Group.IsLinkGroup ? parent.Group.SlaveGroup : parent.Group)
		{ }

		#endregion

		#region Константы

		/// <summary>
		/// Идентификатор дочерних элементов
		/// </summary>
		internal const string Id = "$AllChildren";

		#endregion

		#region Свойства

		/// <summary>
		/// The localized text is shared by Name and by Serialize in name mode.
		/// </summary>
		internal static string DefaultName => SelroLia.DOCs.Resources.Strings.Texts.AllDescendants;
		/// <summary>
		/// Путь к иконке элемента пути
		/// </summary>
		public override IconImage Icon => IconImage.Get("SpecificationRequirements_small", null);

		/// <summary>
		/// Название параметра
		/// </summary>
		public override string Name => DefaultName;

		/// <summary>
		/// Тип элемента пути
		/// </summary>
		public override PathItemType Type => PathItemType.AllChildObjects;

		/// <summary>
		/// Поддержка поиска по элементу пути
		/// </summary>
		public override SupportSearchTypes SupportSearchType => SupportSearchTypes.Supported;

		#endregion

		#region Методы

		/// <summary>
		/// Клонирует элемент пути. Клонированный элемент по умолчанию не привязан к владельцу.
		/// </summary>
		/// <param name="parent">Владелец, к которому будет присоединен клонированный элемент пути</param>
		protected override PathItem Clone(PathItem parent)
		{
			// The cast throws InvalidCastException unless the new parent is a GroupPathItem;
			// CopyTo then carries the base state over to the copy.
			var item = new AllChildObjectsPathItem((GroupPathItem)parent);
			CopyTo(item);

			return item;
		}

		/// <summary>
		/// Операторы, применимые к элементу пути
		/// </summary>
		protected override List<ComparisonOperator> GetOperators()
		{
			// IsNull and IsNotNull are always offered; IsCurrentUser is added only for a path on
			// the users group, and only when this item's group is not a link group.
			var resultOperators = new List<ComparisonOperator> { ComparisonOperator.IsNull, ComparisonOperator.IsNotNull };

			if (Path != null && Group != null &&
				!Group.IsLinkGroup && Group.Guid == SystemParameterGroups.Users)
			{
				resultOperators.Add(ComparisonOperator.IsCurrentUser);
			}
			return resultOperators;
		}

		internal override void AddToSearchField(SearchField searchField)
		{
			base.AddToSearchField(searchField);

			// The -2 parameter id is set only when this item is the path's current item; any
			// RecursiveSearchField is also switched to the all-children mode.
			if (Path.CurrentItem == this)
				searchField.ParameterId = -2;

			var recursive = searchField as RecursiveSearchField;

			if (recursive != null)
				recursive.RecursiveSearchType = RecursiveSearchType.AllChildren;
		}

		internal override string Serialize(ObjectSerializationMode mode)
		{
			// Name mode gives the localized text, and every other mode gives the fixed
			// "$AllChildren" id.
			return mode == ObjectSerializationMode.Name ? Name : Id;
		}

		internal override PathItem FindCopyInParent(PathItem parent)
		{
			if (parent == null)
				throw new ArgumentNullException(nameof(parent));

			// Throws InvalidOperationException, naming the item type, when the parent has no child
			// of this type.
			return parent.FindChildItem<AllChildObjectsPathItem>(PathItemType.AllChildObjects) ??
				throw new InvalidOperationException(PathItemType.AllChildObjects.EnumToString());
		}

		/// <summary>
		/// Элемент пути поиска может вернуть коллекция элементов
		/// </summary>
		/// <returns><c>true</c> - элемент пути поиска может вернуть коллекция элементов</returns>
		public override bool IsOneToMany()
		{
			return true;
		}

		internal override ObjectValue GetValue(int index, PathCalculationSettings settings, ReferenceObject @object,
			ComplexHierarchyLink link, ReferenceObjectInstance objectInstance)
		{
			List<ObjectValue> values;

			// An object without children yields an empty collection. For a complex hierarchy,
			// distinctSet exists only when settings.Distinct is true, and it skips any hierarchy
			// link id seen before. The list is sized from the loaded counts when the whole subtree
			// is loaded, and from a full recursive load otherwise. For example, 2 loaded children,
			// one with 3 loaded children, give a capacity of 5.
			if (!@object.HasChildren)
			{
				values = new List<ObjectValue>();
			}
			else if (Group.HierarchyType == ReferenceHierarchyType.Complex)
			{
				HashSet<int> distinctSet = settings?.Distinct == true ? new HashSet<int>() : null;

				ReferenceObjectCollection children = @object.Children;
				int capacity = 0;
				if (IsLoaded(children, ref capacity))
				{
					values = new List<ObjectValue>(capacity);
				}
				else
				{
					values = new List<ObjectValue>(children.RecursiveLoadHierarchyLinks().Count);
				}

				foreach (ComplexHierarchyLink childHierarchyLink in children.GetHierarchyLinks())
				{
					AddChild(index, settings, values, childHierarchyLink.ChildObject, childHierarchyLink, distinctSet);
				}
			}
			else
			{
				ReferenceObjectCollection children = @object.Children;
				int capacity = 0;
				if (IsLoaded(children, ref capacity))
				{
					values = new List<ObjectValue>(capacity);
				}
				else
				{
					values = new List<ObjectValue>(children.RecursiveLoad().Count);
				}

				foreach (ReferenceObject childObject in children)
				{
					AddChild(index, settings, values, childObject);
				}
			}

			return new ListObjectValueCollection(values);
		}

		/// <summary>
		/// Adds CountLoaded before checking the state, so on false the total is partial, and
		/// callers then size from a full recursive load instead. Returns false at the first
		/// collection anywhere in the subtree that is not fully loaded.
		/// </summary>
		private static bool IsLoaded(ReferenceObjectCollection objects, ref int capacity)
		{
			capacity += objects.CountLoaded;

			if (objects.State != LoadState.Loaded)
				return false;

			foreach (ReferenceObject childObject in objects)
			{
				if (childObject.HasChildren && !IsLoaded(childObject.Children, ref capacity))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Pre-order walk: each object's values are added before those of its descendants, so the
		/// result follows tree order.
		/// </summary>
		private void AddChild(int index, PathCalculationSettings settings, List<ObjectValue> result, ReferenceObject parent)
		{
			AddValues(index, settings, result, parent, null);

			if (parent.HasChildren)
			{
				foreach (ReferenceObject childObject in parent.Children)
				{
					AddChild(index, settings, result, childObject);
				}
			}
		}

		/// <summary>
		/// With a null set nothing is skipped. Otherwise a link whose id is already in the set is
		/// skipped together with its whole subtree.
		/// </summary>
		private void AddChild(int index, PathCalculationSettings settings, List<ObjectValue> result, ReferenceObject parent, ComplexHierarchyLink link, HashSet<int> checkedHierarchy)
		{
			if (checkedHierarchy != null && !checkedHierarchy.Add(link.Id))
				return;

			AddValues(index, settings, result, parent, link);

			if (parent.HasChildren)
			{
				foreach (ComplexHierarchyLink childHierarchyLink in parent.Children.GetHierarchyLinks())
				{
					AddChild(index, settings, result, childHierarchyLink.ChildObject, childHierarchyLink, checkedHierarchy);
				}
			}
		}

		internal override bool IsLoaded(int index, ReferenceObject @object, ComplexHierarchyLink link)
		{
			// Children that are not loaded give false. When this is the last path item, loaded
			// children are enough. Otherwise each direct child, with its link in a complex
			// hierarchy, must be loaded for the next path item.
			if (@object.Children.State != LoadState.Loaded)
				return false;

			if (Path.Count == index + 1) // Если после AllChildren ничего нет
				return true;

			if (Group.HierarchyType == ReferenceHierarchyType.Complex)
			{
				foreach (ComplexHierarchyLink childHierarchyLink in @object.Children.GetHierarchyLinks())
				{
					if (!Path[index + 1].IsLoaded(index + 1, childHierarchyLink.ChildObject, childHierarchyLink))
						return false;
				}
			}
			else
			{
				foreach (ReferenceObject childObject in @object.Children)
				{
					if (!Path[index + 1].IsLoaded(index + 1, childObject, null))
						return false;
				}
			}

			return true;
		}

		internal override bool Match(int index, ReferenceObject @object, ComplexHierarchyLink link,
			ReferenceObjectInstance objectInstance, ComparisonOperator @operator, object value)
		{
			// запрашиваю дочерние объекты
			@object.Children.Load();

			// When items follow, the object matches if any descendant matches the next item. In a
			// complex hierarchy, direct links are tried first and then all recursively loaded
			// links. A link Guid already tried is skipped, so direct links are not checked twice.
			// The branch is chosen by the object's reference group, not by this item's Group.
			if (Path.Count > index + 1)
			{
				if (@object.Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
				{
					HashSet<Guid> checkFlags = new HashSet<Guid>();

					foreach (ComplexHierarchyLink childHierarchyLink in @object.Children.GetHierarchyLinks())
					{
						if (!checkFlags.Add(childHierarchyLink.Guid))
							continue;

						if (Path[index + 1].Match(
							index + 1, childHierarchyLink.ChildObject, childHierarchyLink, null, @operator, value))
						{
							return true;
						}
					}

					foreach (ComplexHierarchyLink childHierarchyLink in @object.Children.RecursiveLoadHierarchyLinks())
					{
						if (!checkFlags.Add(childHierarchyLink.Guid))
							continue;

						if (Path[index + 1].Match(
							index + 1, childHierarchyLink.ChildObject, childHierarchyLink, null, @operator, value))
						{
							return true;
						}
					}
				}
				else
				{
					foreach (ReferenceObject childObject in @object.Children.RecursiveLoad(false))
					{
						if (Path[index + 1].Match(index + 1, childObject, null, null, @operator, value))
							return true;
					}
				}
				
				return false;
			}

			// As the last path item, IsNull and IsNotNull test only whether a first child exists.
			if (@operator == ComparisonOperator.IsNull || @operator == ComparisonOperator.IsNotNull)
			{
				return @operator.Compare(@object.Children.FirstOrDefault(), null);
			}

			// Direct children are checked first, then only the deeper descendants, since the
			// direct ones are removed with Except. Any other operator yields false.
			if (@operator == ComparisonOperator.IsCurrentUser)
			{
				if (@operator.Compare(@object.Children, null))
					return true;

				// Если в объекте нет пользователя, проверяем вложенные
				List<ReferenceObject> allDescendants = @object.Children.RecursiveLoad(false);
				return @operator.Compare(allDescendants.Except(@object.Children), null);
			}

			return false;
		}

		internal override LoadSettings AddToLoadSettings(LoadSettings loadSettings)
		{
			// Only RelationLoadSettings get recursive child loading; any other settings object is
			// returned unchanged.
			if (loadSettings is RelationLoadSettings relationLoadSettings)
			{
				relationLoadSettings.AddChildrenRecursiveLoad();
			}

			return loadSettings;
		}
		#endregion
	}
}
