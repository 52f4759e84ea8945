using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Common.Extensions
{
	/// <summary>
	/// Type checks used when deciding how query results are materialized.
	/// </summary>
	public static class TypeCollectionExtensions
	{
		/// <summary>
		/// True when the type is or implements ICollection&lt;X&gt;; itemType is X.
		/// </summary>
		public static bool TryGetCollectionItemType(this Type type, out Type itemType)
		{
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ICollection<>))
			{
				itemType = type.GetGenericArguments()[0];
				return true;
			}

			foreach (var face in type.GetInterfaces())
			{
				if (face.IsGenericType && face.GetGenericTypeDefinition() == typeof(ICollection<>))
				{
					itemType = face.GetGenericArguments()[0];
					return true;
				}
			}

			itemType = null;
			return false;
		}

		/// <summary>
		/// True for primitives, enums, strings and the other types of the System namespace that a
		/// single column can hold (decimal, DateTime, Guid, TimeSpan, byte[] ...), also when nullable.
		/// </summary>
		public static bool IsSystemType(this Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type.IsArray)
				return type.GetElementType().IsSystemType();

			return type.IsPrimitive || type.IsEnum || type.Namespace == "System";
		}
	}
}
