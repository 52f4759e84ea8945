using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.IO.Serialization;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Search.Path.LoadOptions
{
	/// <summary>
	/// Параметр загрузки объектов, представляющий поле сортировки.
	/// </summary>
	public sealed class LoadOptionsSortFieldPathItem : GroupPathItem
	{
		internal LoadOptionsSortFieldPathItem(LoadOptionsGroupPathItem parent, ParameterGroup group)
			: base(parent, group)
		{
			if (parent == null)
				throw new ArgumentNullException(nameof(parent));
		}

		/// <summary>
		/// Имя элемента пути.
		/// </summary>
		public override String Name => LoadOptionsParameter.SortField.GetName();

		/// <summary>
		/// Тип элемента пути.
		/// </summary>
		public override PathItemType Type => PathItemType.LoadOptionsSortField;

		/// <summary>
		/// Children are built for the group the sort runs on: system parameters first, then
		/// one-link tables by name, then ordinary parameters by name. Non-reference groups offer
		/// nothing to sort by.
		/// </summary>
		protected override List<PathItem> GetItems(GroupPathItem parent, ParameterGroup group)
		{
			var items = new List<PathItem>();
			if (group == null || parent == null || !group.IsReference)
				return items;
			
			items.Add(new SystemParametersPathItem(parent));

            foreach (var table in group.GetToOneTables().OrderBy(t => t.Name))
			{
				items.Add(new GroupPathItem(parent, table));
			}

			items.AddRange(group.Parameters
				.Where(p => !(p.IsSystem || p.IsExtended))
				.OrderBy(p => p.ToString())
				.Select(p => new ParameterPathItem(parent, p)));

            return items;
		}

		/// <summary>
		/// Serialized by the enum name so that the parent's AddItem can find it again through
		/// Enum.TryParse.
		/// </summary>
		internal override String Serialize(ObjectSerializationMode mode)
		{
			return mode switch
			{
				ObjectSerializationMode.Name => Name,
				_ => LoadOptionsParameter.SortField.EnumToString()
			};
		}

		protected override PathItem Clone(PathItem parent)
		{
			var result = new LoadOptionsSortFieldPathItem((LoadOptionsGroupPathItem)parent, Group);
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

			return parent.FindChildItem<LoadOptionsSortFieldPathItem>(PathItemType.LoadOptionsSortField) ??
				   throw new InvalidOperationException(PathItemType.LoadOptionsSortField.EnumToString());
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
		/// Sorting does not filter, so every object matches.
		/// </summary>
		internal override Boolean Match(Int32 index, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance, ComparisonOperator @operator, Object value)
		{
			return true;
		}
	}
}
