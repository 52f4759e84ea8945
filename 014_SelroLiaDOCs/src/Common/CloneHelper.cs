using System;
using System.Collections;
using System.Collections.Generic;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Deep copy for query parts. Null, strings and value types come back as they are; an object
	/// implementing IFixedForClone gets the fixedForCloning flag before it is cloned; ICloneable
	/// objects clone themselves; arrays, lists, dictionaries and sets are copied with each item
	/// cloned the same way. Other objects are shared.
	/// </summary>
	public static class CloneHelper
	{
		public static object Clone(object value, bool fixedForCloning)
		{
			switch (value)
			{
				case null:
					return null;
				case string _:
				case ValueType _:
					return value;
				case IFixedForClone fixedValue when value is ICloneable:
					bool previous = fixedValue.FixedForCloning;
					fixedValue.FixedForCloning = fixedForCloning;
					try
					{
						return ((ICloneable)value).Clone();
					}
					finally
					{
						fixedValue.FixedForCloning = previous;
					}
				case Array array:
					var arrayCopy = (Array)array.Clone();
					for (int i = 0; i < arrayCopy.Length; i++)
						arrayCopy.SetValue(Clone(array.GetValue(i), fixedForCloning), i);
					return arrayCopy;
				case ICloneable cloneable:
					return cloneable.Clone();
				case IList list:
					var listCopy = (IList)Activator.CreateInstance(value.GetType());
					foreach (object item in list)
						listCopy.Add(Clone(item, fixedForCloning));
					return listCopy;
				case IDictionary dictionary:
					var dictionaryCopy = (IDictionary)Activator.CreateInstance(value.GetType());
					foreach (DictionaryEntry entry in dictionary)
						dictionaryCopy.Add(entry.Key, Clone(entry.Value, fixedForCloning));
					return dictionaryCopy;
			}

			Type type = value.GetType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(HashSet<>))
			{
				object comparer = type.GetProperty(nameof(HashSet<object>.Comparer)).GetValue(value);
				object setCopy = Activator.CreateInstance(type, comparer);
				var add = type.GetMethod(nameof(HashSet<object>.Add));
				foreach (object item in (IEnumerable)value)
					add.Invoke(setCopy, new[] { Clone(item, fixedForCloning) });
				return setCopy;
			}

			return value;
		}
	}
}
