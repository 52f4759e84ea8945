using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.IO.Serialization;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using static SelroLia.DOCs.Model.References.LoadSettings;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Search.Path.LoadOptions
{
	/// <summary>
	/// Группа параметров загрузки объектов.
	/// </summary>
	public sealed class LoadOptionsGroupPathItem : PathItem
	{
		internal LoadOptionsGroupPathItem(GroupPathItem parent)
			: base(parent)
		{
			if (parent == null)
				throw new ArgumentNullException(nameof(parent));
		}

		/// <summary>
		/// Имя элемента пути.
		/// </summary>
		public override String Name => DefaultName;

		/// <summary>
		/// Тип элемента пути.
		/// </summary>
		public override PathItemType Type => PathItemType.LoadOptionsGroup;

		/// <summary>
		/// Возвращает коллекцию дочерних элементов пути.
		/// </summary>
		/// <returns>Коллекция дочерних элементов пути.</returns>
		protected override List<PathItem> GetItems()
		{
			// Parameters that cannot be offered here, such as the root object for a group without
			// hierarchy, are left out, so the list can be shorter than the enum.
			var allValues = AdvancedEnumsExtensions.EnumHelper<LoadOptionsParameter>.AllValues;
			var result = new List<PathItem>(allValues.Length);
			foreach (var parameter in allValues)
			{
				if (TryCreatePathItem(parameter, out var pathItem))
					result.Add(pathItem);
			}

			return result;
		}

		internal override String Serialize(ObjectSerializationMode mode)
		{
			return mode switch
			{
				ObjectSerializationMode.Name => Name,
				_ => Id
			};
		}

		/// <summary>
		/// Создаёт дочерний элемент по параметру поиска <paramref name="searchParameter"/>.
		/// </summary>
		/// <param name="searchParameter">Параметр поиска.</param>
		/// <returns>Дочерний элемент или null, если его не удалось создать.</returns>
		protected override PathItem TryCreateChildItem(Object searchParameter)
		{
			// Item types are accepted as well as parameters. A root object request on a group
			// without hierarchy falls through to the final null.
			if (searchParameter is PathItemType type && type == PathItemType.LoadOptionsRootObject)
			{
				var group = Path.MasterGroup;
				if (group.HasHierarchy)
				{
					return new LoadOptionsRootObjectPathItem(this, group);
				}
			}
			else if (searchParameter is PathItemType type1 && type1 == PathItemType.LoadOptionsSortField)
			{
				return new LoadOptionsSortFieldPathItem(this, Path.MasterGroup);
			}
			else if (searchParameter is LoadOptionsParameter valueType && TryCreatePathItem(valueType, out var pathItem))
			{
				return pathItem;
			}
			else if (searchParameter is String strValue)
			{
				// The enum member name is tried first, then the localized display name, so a
				// serialized id and a name typed by a user both resolve.
				if (Enum.TryParse(strValue, out valueType) && TryCreatePathItem(valueType, out pathItem))
					return pathItem;

				foreach (var item in AdvancedEnumsExtensions.EnumHelper<LoadOptionsParameter>.AllValues.Select(p => new { Parameter  = p, Name = p.GetName() }))
				{
					if (item.Name != strValue)
						continue;

					if (TryCreatePathItem(item.Parameter, out pathItem))
						return pathItem;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns false only for the root object when the master group has no hierarchy. Every
		/// other parameter, including unknown ones, gets a plain parameter item.
		/// </summary>
		private Boolean TryCreatePathItem(LoadOptionsParameter parameter, out PathItem pathItem)
		{
			switch (parameter)
			{
				case LoadOptionsParameter.RootObject:
					var group = Path.MasterGroup;
					if (group.HasHierarchy)
					{
						pathItem = new LoadOptionsRootObjectPathItem(this, group);
						return true;
					}
					break;

				case LoadOptionsParameter.SortField:
					pathItem = new LoadOptionsSortFieldPathItem(this, Path.MasterGroup);
					return true;

				default:
					pathItem = new LoadOptionsParameterPathItem(this, parameter);
					return true;
			}

			pathItem = null;
			return false;
		}

		/// <summary>
		/// The group itself is never compared; terms are built only on its children.
		/// </summary>
		protected override List<ComparisonOperator> GetOperators()
		{
			return new List<ComparisonOperator>(0);
		}

		/// <summary>
		/// Существует реальное значение данного элемента пути или оно вычисляется из токена элемента пути показывает - вычисляемый или реальный.
		/// </summary>
		public override SupportSearchTypes SupportSearchType => SupportSearchTypes.SupportedByChildren;

		/// <summary>
		/// Создает копию элемента.
		/// </summary>
		/// <param name="parent">Родительский элемент.</param>
		protected override PathItem Clone(PathItem parent)
		{
			var result = new LoadOptionsGroupPathItem((GroupPathItem)parent);
			CopyTo(result);

			return result;
		}

		/// <summary>
		/// Возвращает элемент дерева пути, который является копией текущего.
		/// </summary>
		/// <param name="parent">Родитель элемента.</param>
		/// <returns>Элемент дерева пути, который является копией текущего.</returns>
		internal override PathItem FindCopyInParent(PathItem parent)
		{
			if (parent == null)
				throw new ArgumentNullException(nameof(parent));

			return parent.FindChildItem<LoadOptionsGroupPathItem>(PathItemType.LoadOptionsGroup) ??
				   throw new InvalidOperationException(PathItemType.LoadOptionsGroup.EnumToString());
		}

		/// <summary>
		/// The child is looked up by enum name first, mapping root object and sort field to their
		/// own item classes. Otherwise it falls back to the display name before deferring to the
		/// base.
		/// </summary>
		internal override Boolean AddItem(String name, Boolean throwOnError)
		{
			var result = FindChildItem<PathItem>(name, items =>
				{
					if (Enum.TryParse(name, out LoadOptionsParameter parameter))
					{
						if (parameter == LoadOptionsParameter.RootObject)
							return items.OfType<LoadOptionsRootObjectPathItem>().FirstOrDefault();

						if (parameter == LoadOptionsParameter.SortField)
							return items.OfType<LoadOptionsSortFieldPathItem>().FirstOrDefault();

						return items.OfType<LoadOptionsParameterPathItem>().FirstOrDefault(i => i.Parameter == parameter);
					}

					return items.FirstOrDefault(i => i.Name == name);
				});

			if (result != null)
			{
				Path.Add(result);
				return true;
			}

			return base.AddItem(name, throwOnError);
		}

		/// <summary>
		/// Определяет равенство текущего экземпляра с другим объектом того же типа.
		/// </summary>
		/// <param name="other">Объект для сравнения.</param>
		/// <returns>Возвращает True, если заданный объект равен этому объекту; в противном случае возвращается False.</returns>
		protected override Boolean EqualsCore(PathItem other) => true;

		/// <summary>
		/// Вычисляет хеш-код для текущего объекта.
		/// </summary>
		/// <returns>Хеш-код для текущего объекта.</returns>
		protected override Int32 GetHashCodeCore()
		{
			return Type.GetHashCode();
		}

		/// <summary>
		/// The non-name serialization form is this fixed id, so it must stay stable for saved paths
		/// to load.
		/// </summary>
		internal const string Id = "$LoadOptions";

		internal static String DefaultName => Resources.Strings.Texts.LoadOptions;
	}
}
