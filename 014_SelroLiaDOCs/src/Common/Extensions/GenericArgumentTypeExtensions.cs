using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Common.Extensions
{
	public static class GenericArgumentTypeExtensions
	{
		/// <summary>
		/// The item type of an array or of a sequence type (IEnumerable&lt;T&gt;), else the first
		/// generic argument of a generic type; null when there is none.
		/// </summary>
		public static Type GetGenericArgumentType(this Type type)
		{
			if (type == null)
				return null;

			if (type.IsArray)
				return type.GetElementType();

			var enumerable = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>)
				? type
				: type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
			if (enumerable != null)
				return enumerable.GetGenericArguments()[0];

			return type.IsGenericType ? type.GetGenericArguments()[0] : null;
		}
	}
}
