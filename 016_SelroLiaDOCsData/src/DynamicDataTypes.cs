/*
 * Maps a CLR type to the DynamicData wrapper type that holds it, and lists every such wrapper. The
 * supported shapes are T, Nullable<T>, T[], Nullable<T>[], List<T> and List<Nullable<T>>. T is one
 * of sixteen value types (bool, char, the eight integer types, float, double, decimal, DateTime,
 * TimeSpan, Guid) or string, and string has no Nullable forms. GetKnownTypes yields the same 99
 * types that GetDynamicType can return, so a wrapper added to one method belongs in the other as
 * well. Any other type makes GetDynamicType throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Holds no state; both methods are lookups and can be called in any order.
	/// </summary>
	static class DynamicDataTypes
	{
		/// <summary>
		/// Iterator method: nothing runs until the result is enumerated, and each enumeration
		/// yields the 99 types again in a fixed order, as six groups of 17 or 16.
		/// </summary>
		public static IEnumerable<Type> GetKnownTypes()
		{
			// Scalar wrappers, 17 types including String.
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

			// Nullable scalars, 16 types; there is no String form because Nullable<T> needs a
			// value type.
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

			// Array wrappers, 17 types including String[].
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

			// Wrappers for arrays of Nullable<T>, 16 types.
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

			// List<T> wrappers, 17 types including List<string>.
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

			// List<Nullable<T>> wrappers, 16 types.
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
		}

		/// <summary>
		/// Tests for an array first, then for a Nullable&lt;&gt; or List&lt;&gt; generic, then for
		/// a plain type. Each branch strips one layer, either the array element or a generic
		/// argument, and then switches on the TypeCode of what remains. For example,
		/// typeof(List&lt;int?&gt;) enters the List&lt;&gt; branch, unwraps to int? and then to
		/// int, and returns NullableInt32ListDynamicData. Only one level of wrapping is understood:
		/// int[][] and List&lt;int&gt;[] reach an inner switch with TypeCode.Object and throw.
		/// </summary>
		public static Type GetDynamicType(Type type)
		{
			// IsArray is true for any array type, so the element type decides the wrapper.
			if (type.IsArray)
			{
				// Because type is reassigned, the NotSupportedException at the end names the
				// element type, not the array type.
				type = type.GetElementType();

				// An element type such as int? lands here. Nullable<> is matched by its generic
				// definition because each closed form, such as Nullable<int>, is a distinct Type.
				if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Nullable<>)))
				{
					// Nullable<T> has exactly one generic argument, so index 0 is T.
					type = type.GetGenericArguments()[0];

					// Nullable<T> requires a value type, so this switch needs no String case.
					switch (Type.GetTypeCode(type))
					{
						case TypeCode.Boolean:
							return typeof(NullableBooleanArrayDynamicData);
						case TypeCode.Char:
							return typeof(NullableCharArrayDynamicData);
						case TypeCode.SByte:
							return typeof(NullableSByteArrayDynamicData);
						case TypeCode.Byte:
							return typeof(NullableByteArrayDynamicData);
						case TypeCode.Int16:
							return typeof(NullableInt16ArrayDynamicData);
						case TypeCode.UInt16:
							return typeof(NullableUInt16ArrayDynamicData);
						case TypeCode.Int32:
							return typeof(NullableInt32ArrayDynamicData);
						case TypeCode.UInt32:
							return typeof(NullableUInt32ArrayDynamicData);
						case TypeCode.Int64:
							return typeof(NullableInt64ArrayDynamicData);
						case TypeCode.UInt64:
							return typeof(NullableUInt64ArrayDynamicData);
						case TypeCode.Single:
							return typeof(NullableSingleArrayDynamicData);
						case TypeCode.Double:
							return typeof(NullableDoubleArrayDynamicData);
						case TypeCode.Decimal:
							return typeof(NullableDecimalArrayDynamicData);
						case TypeCode.DateTime:
							return typeof(NullableDateTimeArrayDynamicData);
						// TimeSpan and Guid report TypeCode.Object, so they cannot have case
						// labels of their own; they are matched by direct Type comparison instead.
						default:
							if (type == typeof(TimeSpan))
								return typeof(NullableTimeSpanArrayDynamicData);

							if (type == typeof(Guid))
								return typeof(NullableGuidArrayDynamicData);
							// Leaving the switch falls through to the throw at the end of the
							// method.
							break;
					}
				}
				else
				{
					// Plain element types, including string[], which maps to
					// StringArrayDynamicData.
					switch (Type.GetTypeCode(type))
					{
						case TypeCode.Boolean:
							return typeof(BooleanArrayDynamicData);
						case TypeCode.Char:
							return typeof(CharArrayDynamicData);
						case TypeCode.SByte:
							return typeof(SByteArrayDynamicData);
						case TypeCode.Byte:
							return typeof(ByteArrayDynamicData);
						case TypeCode.Int16:
							return typeof(Int16ArrayDynamicData);
						case TypeCode.UInt16:
							return typeof(UInt16ArrayDynamicData);
						case TypeCode.Int32:
							return typeof(Int32ArrayDynamicData);
						case TypeCode.UInt32:
							return typeof(UInt32ArrayDynamicData);
						case TypeCode.Int64:
							return typeof(Int64ArrayDynamicData);
						case TypeCode.UInt64:
							return typeof(UInt64ArrayDynamicData);
						case TypeCode.Single:
							return typeof(SingleArrayDynamicData);
						case TypeCode.Double:
							return typeof(DoubleArrayDynamicData);
						case TypeCode.Decimal:
							return typeof(DecimalArrayDynamicData);
						case TypeCode.String:
							return typeof(StringArrayDynamicData);
						case TypeCode.DateTime:
							return typeof(DateTimeArrayDynamicData);
						// Same TimeSpan and Guid check as in the nullable array branch.
						default:
							if (type == typeof(TimeSpan))
								return typeof(TimeSpanArrayDynamicData);

							if (type == typeof(Guid))
								return typeof(GuidArrayDynamicData);
							break;
					}
				}
			}
			else
			{
				// Only Nullable<> and List<> generics are handled. Any other generic, such as
				// Dictionary<int,string>, passes neither test, keeps its own type, and reaches the
				// throw with its own full name.
				if (type.IsGenericType)
				{
					// Computed once so that the Nullable<> and List<> comparisons can both use it.
					Type genericType = type.GetGenericTypeDefinition();

					if (genericType == typeof(Nullable<>))
					{
						// Strips Nullable<> to its single argument, so int? becomes int.
						type = type.GetGenericArguments()[0];

						// The same table as the scalar switch below, without String.
						switch (Type.GetTypeCode(type))
						{
							case TypeCode.Boolean:
								return typeof(NullableBooleanDynamicData);
							case TypeCode.Char:
								return typeof(NullableCharDynamicData);
							case TypeCode.SByte:
								return typeof(NullableSByteDynamicData);
							case TypeCode.Byte:
								return typeof(NullableByteDynamicData);
							case TypeCode.Int16:
								return typeof(NullableInt16DynamicData);
							case TypeCode.UInt16:
								return typeof(NullableUInt16DynamicData);
							case TypeCode.Int32:
								return typeof(NullableInt32DynamicData);
							case TypeCode.UInt32:
								return typeof(NullableUInt32DynamicData);
							case TypeCode.Int64:
								return typeof(NullableInt64DynamicData);
							case TypeCode.UInt64:
								return typeof(NullableUInt64DynamicData);
							case TypeCode.Single:
								return typeof(NullableSingleDynamicData);
							case TypeCode.Double:
								return typeof(NullableDoubleDynamicData);
							case TypeCode.Decimal:
								return typeof(NullableDecimalDynamicData);
							case TypeCode.DateTime:
								return typeof(NullableDateTimeDynamicData);
							default:
								if (type == typeof(TimeSpan))
									return typeof(NullableTimeSpanDynamicData);

								if (type == typeof(Guid))
									return typeof(NullableGuidDynamicData);
								break;
						}
					}
					else if (genericType == typeof(List<>))
					{
						// The element type of the list, which may itself be Nullable<>; that is
						// tested next.
						type = type.GetGenericArguments()[0];
						
						// List<int?> is unwrapped twice, first the list and then Nullable, and
						// returns a Nullable…ListDynamicData type.
						if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Nullable<>)))
						{
							// Second unwrap: the list element int? becomes int.
							type = type.GetGenericArguments()[0];

							switch (Type.GetTypeCode(type))
							{
								case TypeCode.Boolean:
									return typeof(NullableBooleanListDynamicData);
								case TypeCode.Char:
									return typeof(NullableCharListDynamicData);
								case TypeCode.SByte:
									return typeof(NullableSByteListDynamicData);
								case TypeCode.Byte:
									return typeof(NullableByteListDynamicData);
								case TypeCode.Int16:
									return typeof(NullableInt16ListDynamicData);
								case TypeCode.UInt16:
									return typeof(NullableUInt16ListDynamicData);
								case TypeCode.Int32:
									return typeof(NullableInt32ListDynamicData);
								case TypeCode.UInt32:
									return typeof(NullableUInt32ListDynamicData);
								case TypeCode.Int64:
									return typeof(NullableInt64ListDynamicData);
								case TypeCode.UInt64:
									return typeof(NullableUInt64ListDynamicData);
								case TypeCode.Single:
									return typeof(NullableSingleListDynamicData);
								case TypeCode.Double:
									return typeof(NullableDoubleListDynamicData);
								case TypeCode.Decimal:
									return typeof(NullableDecimalListDynamicData);
								case TypeCode.DateTime:
									return typeof(NullableDateTimeListDynamicData);
								default:
									if (type == typeof(TimeSpan))
										return typeof(NullableTimeSpanListDynamicData);

									if (type == typeof(Guid))
										return typeof(NullableGuidListDynamicData);
									break;
							}
						}
						else
						{
							// Non-nullable list elements; List<string> maps to
							// StringListDynamicData.
							switch (Type.GetTypeCode(type))
							{
								case TypeCode.Boolean:
									return typeof(BooleanListDynamicData);
								case TypeCode.Char:
									return typeof(CharListDynamicData);
								case TypeCode.SByte:
									return typeof(SByteListDynamicData);
								case TypeCode.Byte:
									return typeof(ByteListDynamicData);
								case TypeCode.Int16:
									return typeof(Int16ListDynamicData);
								case TypeCode.UInt16:
									return typeof(UInt16ListDynamicData);
								case TypeCode.Int32:
									return typeof(Int32ListDynamicData);
								case TypeCode.UInt32:
									return typeof(UInt32ListDynamicData);
								case TypeCode.Int64:
									return typeof(Int64ListDynamicData);
								case TypeCode.UInt64:
									return typeof(UInt64ListDynamicData);
								case TypeCode.Single:
									return typeof(SingleListDynamicData);
								case TypeCode.Double:
									return typeof(DoubleListDynamicData);
								case TypeCode.Decimal:
									return typeof(DecimalListDynamicData);
								case TypeCode.String:
									return typeof(StringListDynamicData);
								case TypeCode.DateTime:
									return typeof(DateTimeListDynamicData);
								default:
									if (type == typeof(TimeSpan))
										return typeof(TimeSpanListDynamicData);

									if (type == typeof(Guid))
										return typeof(GuidListDynamicData);
									break;
							}
						}
					}
				}
				else
				{
					// Type.GetTypeCode reports an enum as its underlying type, so an enum backed
					// by int returns Int32DynamicData. The same holds in every switch above, so
					// int-backed enum arrays and lists map to the Int32 wrappers.
					switch (Type.GetTypeCode(type))
					{
						case TypeCode.Boolean:
							return typeof(BooleanDynamicData);
						case TypeCode.Char:
							return typeof(CharDynamicData);
						case TypeCode.SByte:
							return typeof(SByteDynamicData);
						case TypeCode.Byte:
							return typeof(ByteDynamicData);
						case TypeCode.Int16:
							return typeof(Int16DynamicData);
						case TypeCode.UInt16:
							return typeof(UInt16DynamicData);
						case TypeCode.Int32:
							return typeof(Int32DynamicData);
						case TypeCode.UInt32:
							return typeof(UInt32DynamicData);
						case TypeCode.Int64:
							return typeof(Int64DynamicData);
						case TypeCode.UInt64:
							return typeof(UInt64DynamicData);
						case TypeCode.Single:
							return typeof(SingleDynamicData);
						case TypeCode.Double:
							return typeof(DoubleDynamicData);
						case TypeCode.Decimal:
							return typeof(DecimalDynamicData);
						// Only a plain string, not inside an array or List<>, reaches
						// StringDynamicData.
						case TypeCode.String:
							return typeof(StringDynamicData);
						case TypeCode.DateTime:
							return typeof(DateTimeDynamicData);
						default:
							if (type == typeof(TimeSpan))
								return typeof(TimeSpanDynamicData);

							if (type == typeof(Guid))
								return typeof(GuidDynamicData);
							break;
					}
				}
			}

			// Reached whenever no case returned. The message uses the FullName of type as last
			// reassigned, so typeof(List<Uri>) throws with "System.Uri" rather than the name of
			// the list.
			throw new NotSupportedException(type.FullName);
		}
	}
}
