/*
 * Two lookups tie CLR types to the concrete dynamic-data wrapper classes. GetKnownTypes lazily
 * yields all 99 wrapper types for serialization, grouped as 17 simple, 16 nullable, 17 array, 16
 * nullable array, 17 list and 16 nullable list. GetDynamicType goes the other way: it peels off an
 * array, Nullable<>, List<> or IReadOnlyList<> layer, then picks the wrapper for the remaining
 * element type by TypeCode. TimeSpan and Guid have no TypeCode of their own, so they are compared
 * by identity instead. Adding a wrapper class means adding it in both methods.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Internal, so only this assembly can ask for the known-type list or the wrapper mapping.
	/// </summary>
	internal static class DynamicDataTypes
	{
        /// <summary>
        /// Возвращает типы динамических данных, доступные для сериализации
        /// </summary>
        public static IEnumerable<System.Type> GetKnownTypes()
        {
			#region simple types
			// Because the method is an iterator, nothing is produced until enumeration, and the
			// scalar kinds come in the same order as the cases of GetLanguageType.
			yield return typeof(BooleanDynamicData);
			yield return typeof(CharDynamicData);
			yield return typeof(SByteDynamicData);
			yield return typeof(ByteDynamicData);
			yield return typeof(Int16DynamicData);
			yield return typeof(UInt16DynamicData);
			yield return typeof(Int32DynamicData);
			yield return typeof(UInt32DynamicData);
			yield return typeof(Int64DynamicData);
			yield return typeof(UInt64DynamicData);
			yield return typeof(SingleDynamicData);
			yield return typeof(DoubleDynamicData);
			yield return typeof(DecimalDynamicData);
			yield return typeof(StringDynamicData);
			yield return typeof(DateTimeDynamicData);
			yield return typeof(TimeSpanDynamicData);
			yield return typeof(GuidDynamicData);
			#endregion
			#region nullable simple types
			// String has no entry in this group or in the other nullable groups, because
			// Nullable<T> accepts only value types; each nullable group therefore has 16 entries.
			yield return typeof(NullableBooleanDynamicData);
			yield return typeof(NullableCharDynamicData);
			yield return typeof(NullableSByteDynamicData);
			yield return typeof(NullableByteDynamicData);
			yield return typeof(NullableInt16DynamicData);
			yield return typeof(NullableUInt16DynamicData);
			yield return typeof(NullableInt32DynamicData);
			yield return typeof(NullableUInt32DynamicData);
			yield return typeof(NullableInt64DynamicData);
			yield return typeof(NullableUInt64DynamicData);
			yield return typeof(NullableSingleDynamicData);
			yield return typeof(NullableDoubleDynamicData);
			yield return typeof(NullableDecimalDynamicData);
			yield return typeof(NullableDateTimeDynamicData);
			yield return typeof(NullableTimeSpanDynamicData);
			yield return typeof(NullableGuidDynamicData);
			#endregion
			#region array types
			// The array wrappers mirror the simple group one for one, string included;
			// GetDynamicType picks from this group for any T[] whose element is not Nullable<T>.
			yield return typeof(BooleanArrayDynamicData);
			yield return typeof(CharArrayDynamicData);
			yield return typeof(SByteArrayDynamicData);
			yield return typeof(ByteArrayDynamicData);
			yield return typeof(Int16ArrayDynamicData);
			yield return typeof(UInt16ArrayDynamicData);
			yield return typeof(Int32ArrayDynamicData);
			yield return typeof(UInt32ArrayDynamicData);
			yield return typeof(Int64ArrayDynamicData);
			yield return typeof(UInt64ArrayDynamicData);
			yield return typeof(SingleArrayDynamicData);
			yield return typeof(DoubleArrayDynamicData);
			yield return typeof(DecimalArrayDynamicData);
			yield return typeof(StringArrayDynamicData);
			yield return typeof(DateTimeArrayDynamicData);
			yield return typeof(TimeSpanArrayDynamicData);
			yield return typeof(GuidArrayDynamicData);
			#endregion
			#region nullable array types
			yield return typeof(NullableBooleanArrayDynamicData);
			yield return typeof(NullableCharArrayDynamicData);
			yield return typeof(NullableSByteArrayDynamicData);
			yield return typeof(NullableByteArrayDynamicData);
			yield return typeof(NullableInt16ArrayDynamicData);
			yield return typeof(NullableUInt16ArrayDynamicData);
			yield return typeof(NullableInt32ArrayDynamicData);
			yield return typeof(NullableUInt32ArrayDynamicData);
			yield return typeof(NullableInt64ArrayDynamicData);
			yield return typeof(NullableUInt64ArrayDynamicData);
			yield return typeof(NullableSingleArrayDynamicData);
			yield return typeof(NullableDoubleArrayDynamicData);
			yield return typeof(NullableDecimalArrayDynamicData); 
			yield return typeof(NullableDateTimeArrayDynamicData);
			yield return typeof(NullableTimeSpanArrayDynamicData);
			yield return typeof(NullableGuidArrayDynamicData);
			#endregion
			#region list types
			// The list wrappers serve both List<T> and IReadOnlyList<T> requests in
			// GetDynamicType, which maps both definitions here.
			yield return typeof(BooleanListDynamicData);
			yield return typeof(CharListDynamicData);
			yield return typeof(SByteListDynamicData);
			yield return typeof(ByteListDynamicData);
			yield return typeof(Int16ListDynamicData);
			yield return typeof(UInt16ListDynamicData);
			yield return typeof(Int32ListDynamicData);
			yield return typeof(UInt32ListDynamicData);
			yield return typeof(Int64ListDynamicData);
			yield return typeof(UInt64ListDynamicData);
			yield return typeof(SingleListDynamicData);
			yield return typeof(DoubleListDynamicData);
			yield return typeof(DecimalListDynamicData);
			yield return typeof(StringListDynamicData);
			yield return typeof(DateTimeListDynamicData);
			yield return typeof(TimeSpanListDynamicData);
			yield return typeof(GuidListDynamicData);
			#endregion
			#region nullable list types
			yield return typeof(NullableBooleanListDynamicData);
			yield return typeof(NullableCharListDynamicData);
			yield return typeof(NullableSByteListDynamicData);
			yield return typeof(NullableByteListDynamicData);
			yield return typeof(NullableInt16ListDynamicData);
			yield return typeof(NullableUInt16ListDynamicData);
			yield return typeof(NullableInt32ListDynamicData);
			yield return typeof(NullableUInt32ListDynamicData);
			yield return typeof(NullableInt64ListDynamicData);
			yield return typeof(NullableUInt64ListDynamicData);
			yield return typeof(NullableSingleListDynamicData);
			yield return typeof(NullableDoubleListDynamicData);
			yield return typeof(NullableDecimalListDynamicData);
			yield return typeof(NullableDateTimeListDynamicData);
			yield return typeof(NullableTimeSpanListDynamicData);
			yield return typeof(NullableGuidListDynamicData);
			#endregion
        }

		/// <summary>
		/// Возвращает конкретный тип реализации динамических данных для указанного типа данных
		/// </summary>
		public static System.Type GetDynamicType(System.Type type)
		{
			// Arrays are tested first; for int?[] the element is int?, which is Nullable<int>, and
			// the path ends at NullableInt32ArrayDynamicData.
			if (type.IsArray)
			{
				// From here on, type holds the element type, so an unsupported array reports its
				// element type in the final exception; for example, Uri[] throws with
				// "System.Uri".
				type = type.GetElementType();
				// Both IsGenericType and the Nullable<> definition are needed, so an array of
				// another generic type, such as List<int>[], goes to the plain branch, matches
				// nothing there and throws with the element's name.
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Nullable<>))
				{
					// Nullable массив
					type = type.GetGenericArguments()[0];
					// TypeCode is taken from the inner value type, and an enum reports the
					// TypeCode of its underlying integer type, so an array of a nullable int-based
					// enum maps to NullableInt32ArrayDynamicData.
					switch (System.Type.GetTypeCode(type))
					{
						case System.TypeCode.Boolean: return typeof(NullableBooleanArrayDynamicData);
						case System.TypeCode.Char: return typeof(NullableCharArrayDynamicData);
						case System.TypeCode.SByte: return typeof(NullableSByteArrayDynamicData);
						case System.TypeCode.Byte: return typeof(NullableByteArrayDynamicData);
						case System.TypeCode.Int16: return typeof(NullableInt16ArrayDynamicData);
						case System.TypeCode.UInt16: return typeof(NullableUInt16ArrayDynamicData);
						case System.TypeCode.Int32: return typeof(NullableInt32ArrayDynamicData);
						case System.TypeCode.UInt32: return typeof(NullableUInt32ArrayDynamicData);
						case System.TypeCode.Int64: return typeof(NullableInt64ArrayDynamicData);
						case System.TypeCode.UInt64: return typeof(NullableUInt64ArrayDynamicData);
						case System.TypeCode.Single: return typeof(NullableSingleArrayDynamicData);
						case System.TypeCode.Double: return typeof(NullableDoubleArrayDynamicData);
						case System.TypeCode.Decimal: return typeof(NullableDecimalArrayDynamicData); 
						case System.TypeCode.DateTime: return typeof(NullableDateTimeArrayDynamicData);
					}
					// TimeSpan and Guid have TypeCode.Object, so the switch cannot match them and
					// they are compared directly; any other Object-coded type falls through to the
					// exception.
					if (type == typeof(System.TimeSpan))
						return typeof(NullableTimeSpanArrayDynamicData);
					else if (type == typeof(System.Guid))
						return typeof(NullableGuidArrayDynamicData);
				}
				else
				{
					// With no Nullable layer, string is accepted here, and an enum element maps by
					// its underlying integer type as in every switch.
					switch (System.Type.GetTypeCode(type))
					{
						case System.TypeCode.Boolean: return typeof(BooleanArrayDynamicData);
						case System.TypeCode.Char: return typeof(CharArrayDynamicData);
						case System.TypeCode.SByte: return typeof(SByteArrayDynamicData);
						case System.TypeCode.Byte: return typeof(ByteArrayDynamicData);
						case System.TypeCode.Int16: return typeof(Int16ArrayDynamicData);
						case System.TypeCode.UInt16: return typeof(UInt16ArrayDynamicData);
						case System.TypeCode.Int32: return typeof(Int32ArrayDynamicData);
						case System.TypeCode.UInt32: return typeof(UInt32ArrayDynamicData);
						case System.TypeCode.Int64: return typeof(Int64ArrayDynamicData);
						case System.TypeCode.UInt64: return typeof(UInt64ArrayDynamicData);
						case System.TypeCode.Single: return typeof(SingleArrayDynamicData);
						case System.TypeCode.Double: return typeof(DoubleArrayDynamicData);
						case System.TypeCode.Decimal: return typeof(DecimalArrayDynamicData);
						case System.TypeCode.String: return typeof(StringArrayDynamicData);
						case System.TypeCode.DateTime: return typeof(DateTimeArrayDynamicData);
					}
					if (type == typeof(System.TimeSpan))
						return typeof(TimeSpanArrayDynamicData);
					else if (type == typeof(System.Guid))
						return typeof(GuidArrayDynamicData);
				}
			}
			else if (type.IsGenericType)
			{
				// Any generic definition other than Nullable<>, List<> or IReadOnlyList<> falls
				// through this block without reassigning type, so the exception names the full
				// generic type.
				var genericTypeDefinition = type.GetGenericTypeDefinition();
				// A Nullable<T> argument is always a value type, so this switch has no String
				// case.
				if (genericTypeDefinition == typeof(System.Nullable<>))
				{
					// Nullable значение
					type = type.GetGenericArguments()[0];
					// For example, DateTime? gives TypeCode.DateTime and
					// NullableDateTimeDynamicData, and a nullable enum maps by its underlying
					// type.
					switch (System.Type.GetTypeCode(type))
					{
						case System.TypeCode.Boolean: return typeof(NullableBooleanDynamicData);
						case System.TypeCode.Char: return typeof(NullableCharDynamicData);
						case System.TypeCode.SByte: return typeof(NullableSByteDynamicData);
						case System.TypeCode.Byte: return typeof(NullableByteDynamicData);
						case System.TypeCode.Int16: return typeof(NullableInt16DynamicData);
						case System.TypeCode.UInt16: return typeof(NullableUInt16DynamicData);
						case System.TypeCode.Int32: return typeof(NullableInt32DynamicData);
						case System.TypeCode.UInt32: return typeof(NullableUInt32DynamicData);
						case System.TypeCode.Int64: return typeof(NullableInt64DynamicData);
						case System.TypeCode.UInt64: return typeof(NullableUInt64DynamicData);
						case System.TypeCode.Single: return typeof(NullableSingleDynamicData);
						case System.TypeCode.Double: return typeof(NullableDoubleDynamicData);
						case System.TypeCode.Decimal: return typeof(NullableDecimalDynamicData); 
						case System.TypeCode.DateTime: return typeof(NullableDateTimeDynamicData);
					}
					// TimeSpan? and Guid? reach these identity checks; a nullable of any other
					// struct skips both and throws with that struct's name.
					if (type == typeof(System.TimeSpan))
						return typeof(NullableTimeSpanDynamicData);
					else if (type == typeof(System.Guid))
						return typeof(NullableGuidDynamicData);
				}
				else if (genericTypeDefinition == typeof(System.Collections.Generic.List<>) || genericTypeDefinition == typeof(System.Collections.Generic.IReadOnlyList<>))
				{
					// List
					type = type.GetGenericArguments()[0];
					// List<T> and IReadOnlyList<T> share one path and both map to list wrappers;
					// List<Guid?> unwraps to Guid? and then Guid, misses every TypeCode case and
					// matches the Guid test, giving NullableGuidListDynamicData.
					if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Nullable<>))
					{
						// Nullable список
						type = type.GetGenericArguments()[0];
						switch (System.Type.GetTypeCode(type))
						{
							case System.TypeCode.Boolean: return typeof(NullableBooleanListDynamicData);
							case System.TypeCode.Char: return typeof(NullableCharListDynamicData);
							case System.TypeCode.SByte: return typeof(NullableSByteListDynamicData);
							case System.TypeCode.Byte: return typeof(NullableByteListDynamicData);
							case System.TypeCode.Int16: return typeof(NullableInt16ListDynamicData);
							case System.TypeCode.UInt16: return typeof(NullableUInt16ListDynamicData);
							case System.TypeCode.Int32: return typeof(NullableInt32ListDynamicData);
							case System.TypeCode.UInt32: return typeof(NullableUInt32ListDynamicData);
							case System.TypeCode.Int64: return typeof(NullableInt64ListDynamicData);
							case System.TypeCode.UInt64: return typeof(NullableUInt64ListDynamicData);
							case System.TypeCode.Single: return typeof(NullableSingleListDynamicData);
							case System.TypeCode.Double: return typeof(NullableDoubleListDynamicData);
							case System.TypeCode.Decimal: return typeof(NullableDecimalListDynamicData); 
							case System.TypeCode.DateTime: return typeof(NullableDateTimeListDynamicData);
						}
						if (type == typeof(System.TimeSpan))
							return typeof(NullableTimeSpanListDynamicData);
						else if (type == typeof(System.Guid))
							return typeof(NullableGuidListDynamicData);
					}
					else
					{
						// A List<string> or IReadOnlyList<string> lands in the String case here
						// and gives StringListDynamicData.
						switch (System.Type.GetTypeCode(type))
						{
							case System.TypeCode.Boolean: return typeof(BooleanListDynamicData);
							case System.TypeCode.Char: return typeof(CharListDynamicData);
							case System.TypeCode.SByte: return typeof(SByteListDynamicData);
							case System.TypeCode.Byte: return typeof(ByteListDynamicData);
							case System.TypeCode.Int16: return typeof(Int16ListDynamicData);
							case System.TypeCode.UInt16: return typeof(UInt16ListDynamicData);
							case System.TypeCode.Int32: return typeof(Int32ListDynamicData);
							case System.TypeCode.UInt32: return typeof(UInt32ListDynamicData);
							case System.TypeCode.Int64: return typeof(Int64ListDynamicData);
							case System.TypeCode.UInt64: return typeof(UInt64ListDynamicData);
							case System.TypeCode.Single: return typeof(SingleListDynamicData);
							case System.TypeCode.Double: return typeof(DoubleListDynamicData);
							case System.TypeCode.Decimal: return typeof(DecimalListDynamicData);
							case System.TypeCode.String: return typeof(StringListDynamicData);
							case System.TypeCode.DateTime: return typeof(DateTimeListDynamicData);
						}
						if (type == typeof(System.TimeSpan))
							return typeof(TimeSpanListDynamicData);
						else if (type == typeof(System.Guid))
							return typeof(GuidListDynamicData);
					}
				}
			}
			else
			{
				// Простой тип
				switch (System.Type.GetTypeCode(type))
				{
					// Reached by any type that is neither an array nor generic. An enum maps by
					// its underlying type, so a byte-based enum gives ByteDynamicData, while
					// classes and structs other than TimeSpan and Guid end in the exception.
					case System.TypeCode.Boolean: return typeof(BooleanDynamicData);
					case System.TypeCode.Char: return typeof(CharDynamicData);
					case System.TypeCode.SByte: return typeof(SByteDynamicData);
					case System.TypeCode.Byte: return typeof(ByteDynamicData);
					case System.TypeCode.Int16: return typeof(Int16DynamicData);
					case System.TypeCode.UInt16: return typeof(UInt16DynamicData);
					case System.TypeCode.Int32: return typeof(Int32DynamicData);
					case System.TypeCode.UInt32: return typeof(UInt32DynamicData);
					case System.TypeCode.Int64: return typeof(Int64DynamicData);
					case System.TypeCode.UInt64: return typeof(UInt64DynamicData);
					case System.TypeCode.Single: return typeof(SingleDynamicData);
					case System.TypeCode.Double: return typeof(DoubleDynamicData);
					case System.TypeCode.Decimal: return typeof(DecimalDynamicData);
					case System.TypeCode.String: return typeof(StringDynamicData);
					case System.TypeCode.DateTime: return typeof(DateTimeDynamicData);
				}
				if (type == typeof(System.TimeSpan))
					return typeof(TimeSpanDynamicData);
				else if (type == typeof(System.Guid))
					return typeof(GuidDynamicData);
			}

			// Every unmatched path ends here. The message is the FullName of type as last
			// reassigned: the innermost element type for arrays, nullables and lists, or the type
			// itself otherwise. A null argument never gets this far, since it fails with
			// NullReferenceException at the first IsArray check.
			throw new System.NotSupportedException(type.FullName);
		}
    }
}
