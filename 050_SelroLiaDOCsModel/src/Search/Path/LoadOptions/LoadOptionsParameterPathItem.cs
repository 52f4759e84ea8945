/*
 * Leaf path item for one scalar load option (Offset, Count or OnlyChildrenObjects) under the
 * load-options group. It has no children, offers only the Equal operator, and accepts and matches
 * every value. It still takes part in serialization, term parsing and path copying. Term values
 * travel as text: integers for Offset and Count, Boolean strings for OnlyChildrenObjects.
 */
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
	/// Параметр загрузки объектов.
	/// </summary>
	public sealed class LoadOptionsParameterPathItem : PathItem
	{
		internal LoadOptionsParameterPathItem(LoadOptionsGroupPathItem parent, LoadOptionsParameter parameter)
			: base(parent)
		{
			if (parent == null)
				throw new ArgumentNullException(nameof(parent));

			Parameter = parameter;
		}

		/// <summary>
		/// Имя элемента пути.
		/// </summary>
		public override String Name => Parameter.GetName();

		/// <summary>
		/// Тип элемента пути.
		/// </summary>
		public override PathItemType Type => PathItemType.LoadOptionsParameter;

		/// <summary>
		/// Параметр загрузки объектов.
		/// </summary>
		public LoadOptionsParameter Parameter { get; }

		/// <summary>
		/// Возвращает коллекцию дочерних элементов пути.
		/// </summary>
		/// <returns>Коллекция дочерних элементов пути.</returns>
		protected override List<PathItem> GetItems()
		{
			return new List<PathItem>();
		}

		/// <summary>
		/// Name mode writes the localized display text; any other mode writes the enum identifier,
		/// which the group's AddItem turns back into this item through Enum.TryParse.
		/// </summary>
		internal override String Serialize(ObjectSerializationMode mode)
		{
			return mode switch
			{
				ObjectSerializationMode.Name => Name,
				_ => Parameter.EnumToString()
			};
		}

		protected override List<ComparisonOperator> GetOperators()
		{
			return new List<ComparisonOperator> { ComparisonOperator.Equal };
		}

		protected override PathItem Clone(PathItem parent)
		{
			var result = new LoadOptionsParameterPathItem((LoadOptionsGroupPathItem)parent, Parameter);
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

			// The copy in another tree is found by matching Parameter, not by reference; if no
			// sibling has the same option, this throws with the option's identifier.
			return parent.FindChildItem<LoadOptionsParameterPathItem>(Parameter, items => items.FirstOrDefault(i => i.Parameter == Parameter)) ??
				   throw new InvalidOperationException(Parameter.EnumToString());
		}

		internal override Boolean IsValidTermValue(Object value, ReferenceObjectTerm term, Boolean throwOnError)
		{
			return true;
		}

		internal override String SerializeTermValue(Object value, ObjectSerializationMode mode)
		{
			if (value == null)
				return null;

			switch (Parameter)
			{
				case LoadOptionsParameter.Offset:
				case LoadOptionsParameter.Count:
					// A value that is not Int32 becomes "0" instead of failing, e.g. 25 gives "25"
					// and a string gives "0".
					return value is Int32 index ? index.ToString() : "0";

				case LoadOptionsParameter.OnlyChildrenObjects:
					// A value that is not Boolean becomes "False".
					return value is Boolean enabled ? enabled.ToString() : Boolean.FalseString;

				default:
					// Only Offset, Count and OnlyChildrenObjects have a text form here; the group
					// builds separate item types for RootObject and SortField.
					throw new NotSupportedException(Parameter.EnumToString());
			}
		}

		internal override Object ParseTermValue(String value)
		{
			switch (Parameter)
			{
				case LoadOptionsParameter.Offset:
				case LoadOptionsParameter.Count:
					// Null or unparsable text falls back to 0, e.g. "10" gives 10 and "abc" gives
					// 0.
					return value != null && Int32.TryParse(value, out var result) ? result : 0;

				case LoadOptionsParameter.OnlyChildrenObjects:
					// Boolean.TryParse accepts "true" or "False" in any letter case.
					return value != null && Boolean.TryParse(value, out var result1) ? result1 : (Object) 0;

				default:
					return null;
			}
		}

		/// <summary>
		/// Equality rests on Parameter alone, matching GetHashCodeCore below, so two items for the
		/// same option are equal whichever tree they sit in.
		/// </summary>
		protected override Boolean EqualsCore(PathItem obj)
		{
			return obj is LoadOptionsParameterPathItem that && that.Parameter == Parameter;
		}

		protected override Int32 GetHashCodeCore() => Parameter.GetHashCode();

		internal override Boolean Match(Int32 index, ReferenceObject @object, ComplexHierarchyLink link,
			ReferenceObjectInstance objectInstance, ComparisonOperator @operator, Object value)
		{
			// Every object passes, whatever the operator and value, so a term on a load option
			// never excludes an object during matching.
			return true;
		}
	}
}
