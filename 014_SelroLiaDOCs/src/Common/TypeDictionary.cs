using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Values keyed by type. Get&lt;T&gt;() finds the value of T or, failing that, of its nearest
	/// base type, so one entry for a base class serves all classes derived from it.
	/// </summary>
	public class TypeDictionary<TValue> : Dictionary<Type, TValue>
	{
		public TValue Get<T>() => Get(typeof(T));

		public TValue Get(Type type)
		{
			for (var current = type; current != null; current = current.BaseType)
			{
				if (TryGetValue(current, out var value))
					return value;
			}

			return default;
		}
	}
}
