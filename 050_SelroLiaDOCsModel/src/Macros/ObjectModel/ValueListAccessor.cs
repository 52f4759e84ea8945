/*
 * Wraps a parameter's value list for macros in English and Russian forms. CreateInstance of
 * ValueList or СписокЗначений maps each ListValue to an item wrapper and keeps the results in a
 * read-only AccessorCollection. Item wrappers expose the name and value of their ListValue. The
 * list wrapper offers count, index and enumeration in source order. All wrappers derive from
 * MarshalByRefObject and return null from InitializeLifetimeService, which gives them an unlimited
 * remoting lease.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Коллекция объектов-обёрток.
	/// </summary>
	public class AccessorCollection<T> : ReadOnlyCollection<T>
	{
		/// <summary>
		/// ReadOnlyCollection wraps the given list rather than copying it, so changes to that list
		/// show through.
		/// </summary>
		public AccessorCollection(IList<T> items)
			: base(items)
		{
		}
	}

	/// <summary>
	/// Объект-обёртка над элементом списка значений параметра.
	/// </summary>
	public abstract class ValueListItemAccessor : MarshalByRefObject
	{
		protected ValueListItemAccessor(ListValue listValue)
		{
			// A null ListValue is refused here, so ToString and the properties use it without
			// checks; CreateInstance returns null before reaching this constructor.
			ListValue = listValue ?? throw new ArgumentNullException(nameof(listValue));
		}

		internal ListValue ListValue { get; }

		public override string ToString()
		{
			return ListValue.ToString();
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}

	/// <summary>
	/// Объект-обёртка над списком значений параметра.
	/// </summary>
	public abstract class ValueListAccessor<TItem> : MarshalByRefObject, IEnumerable<TItem>
		where TItem : ValueListItemAccessor
	{
		private readonly AccessorCollection<TItem> _items;

		protected ValueListAccessor(AccessorCollection<TItem> items)
		{
			_items = items ?? throw new ArgumentNullException(nameof(items));
		}

		public int Count => _items.Count;

		public TItem this[int index] => _items[index];

		public IEnumerator<TItem> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		internal delegate TList CreateInstanceDelegate<TList>(ParameterValueList valueList);
	}

	[TypeInfo(Language.EN, "Value list item")]
	public class ValueListItem : ValueListItemAccessor
	{
		private ValueListItem(ListValue listValue)
			: base(listValue)
		{
		}

		[Info(Language.EN)]
		public string Name => ListValue.Name;

		[Info(Language.EN)]
		public object Value => ListValue.Value;

		public static ValueListItem CreateInstance(ListValue listValue)
		{
			return listValue == null ? null : new ValueListItem(listValue);
		}
	}

	[TypeInfo(Language.RU, "Значение списка", Key = "ValueListItem")]
	public class ЗначениеСписка : ValueListItemAccessor
	{
		private ЗначениеСписка(ListValue listValue)
			: base(listValue)
		{
		}

		/// <summary>
		/// The Key ties each Russian member to its English counterpart, Name and Value here.
		/// </summary>
		[Info(Language.RU, "Имя", Key = "Name")]
		public string Имя => ListValue.Name;

		[Info(Language.RU, "Значение", Key = "Value")]
		public object Значение => ListValue.Value;

		public static ЗначениеСписка CreateInstance(ListValue listValue)
		{
			return listValue == null ? null : new ЗначениеСписка(listValue);
		}
	}

	[TypeInfo(Language.EN, "Value list")]
	public class ValueList : ValueListAccessor<ValueListItem>
	{
		public ValueList(AccessorCollection<ValueListItem> items)
			: base(items)
		{
		}

		/// <summary>
		/// Null for a null value list.
		/// </summary>
		public static ValueList CreateInstance(ParameterValueList valueList)
		{
			// Items are wrapped eagerly in list order; the ToList copy means later changes to the
			// value list are not seen by this wrapper.
			return valueList == null ? null : new ValueList(new AccessorCollection<ValueListItem>(valueList.Select(ValueListItem.CreateInstance).ToList()));
		}
	}

	[TypeInfo(Language.RU, "Список значений", Key = "ValueList")]
	public class СписокЗначений : ValueListAccessor<ЗначениеСписка>
	{
		public СписокЗначений(AccessorCollection<ЗначениеСписка> items)
			: base(items)
		{
		}

		public static СписокЗначений CreateInstance(ParameterValueList valueList)
		{
			// Same mapping as ValueList.CreateInstance, with Russian item wrappers.
			return valueList == null ? null : new СписокЗначений(new AccessorCollection<ЗначениеСписка>(valueList.Select(ЗначениеСписка.CreateInstance).ToList()));
		}
	}
}
