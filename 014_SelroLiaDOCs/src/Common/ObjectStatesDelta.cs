using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// The properties whose values differ between a previous and a current state of an object:
	/// for each property name, Item1 is the previous value and Item2 the current one.
	/// </summary>
	public class ObjectStatesDelta : ICollection<KeyValuePair<string, Tuple<object, object>>>
	{
		private readonly Dictionary<string, Tuple<object, object>> _items = new Dictionary<string, Tuple<object, object>>();

		/// <summary>
		/// The previous value of the property (previous = true, the default) or its current value;
		/// null for a property that did not change (callers then take their own default).
		/// </summary>
		public object this[string name, bool previous = true]
		{
			get
			{
				if (!_items.TryGetValue(name, out var item))
					return null;
				return previous ? item.Item1 : item.Item2;
			}
		}

		public int Count => _items.Count;

		public bool IsReadOnly => false;

		public bool ContainsKey(string name) => _items.ContainsKey(name);

		public bool TryGetValue(string name, out Tuple<object, object> values) => _items.TryGetValue(name, out values);

		public bool Remove(string name) => _items.Remove(name);

		public void Add(string name, object previousValue, object currentValue) => _items[name] = Tuple.Create(previousValue, currentValue);

		/// <summary>
		/// Compares the given properties of previous and current and records those that differ.
		/// Without a previous object, compareWithBlank takes a blank object of current's type
		/// (made by its parameterless constructor) as the previous state; if there is none, or
		/// compareWithBlank is false, every property is recorded with a null previous value.
		/// </summary>
		public void PutDelta(IEnumerable<string> propertyNames, object previous, object current, bool compareWithBlank)
		{
			if (current == null || propertyNames == null)
				return;

			if (previous == null && compareWithBlank)
				previous = CreateBlank(current.GetType());

			foreach (var name in propertyNames)
			{
				var currentValue = GetPropertyValue(current, name);

				if (previous == null)
				{
					Add(name, null, currentValue);
					continue;
				}

				var previousValue = GetPropertyValue(previous, name);
				if (!Equals(previousValue, currentValue))
					Add(name, previousValue, currentValue);
			}
		}

		internal static object GetPropertyValue(object obj, string name)
		{
			var property = obj.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (property == null)
				throw new ArgumentException($"{obj.GetType()} has no property {name}", nameof(name));

			return property.GetValue(obj);
		}

		private static object CreateBlank(Type type)
		{
			if (type.IsAbstract || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
				return null;

			return Activator.CreateInstance(type, true);
		}

		void ICollection<KeyValuePair<string, Tuple<object, object>>>.Add(KeyValuePair<string, Tuple<object, object>> item) => _items[item.Key] = item.Value;

		public void Clear() => _items.Clear();

		bool ICollection<KeyValuePair<string, Tuple<object, object>>>.Contains(KeyValuePair<string, Tuple<object, object>> item) => ((ICollection<KeyValuePair<string, Tuple<object, object>>>)_items).Contains(item);

		void ICollection<KeyValuePair<string, Tuple<object, object>>>.CopyTo(KeyValuePair<string, Tuple<object, object>>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, Tuple<object, object>>>)_items).CopyTo(array, arrayIndex);

		bool ICollection<KeyValuePair<string, Tuple<object, object>>>.Remove(KeyValuePair<string, Tuple<object, object>> item) => ((ICollection<KeyValuePair<string, Tuple<object, object>>>)_items).Remove(item);

		public IEnumerator<KeyValuePair<string, Tuple<object, object>>> GetEnumerator() => _items.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
