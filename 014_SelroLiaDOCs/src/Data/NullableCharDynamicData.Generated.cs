/*
 * Wraps a single nullable char as dynamic data that reports type Char and structure Nullable.
 * Create never builds a wrapper around an empty value, but SetValue(null) can still empty an
 * instance, and IsNull then reports true. UnwrapNullable turns a filled instance into a
 * non-nullable char wrapper.
 */
using System;

using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableCharDynamicData : DynamicData<char?>
	{
		private NullableCharDynamicData()
		{ }

		public static NullableCharDynamicData Create(char? value)
		{
			// An empty char? yields null rather than a wrapper, so every instance from Create
			// starts with a value.
			return !value.HasValue ? null : new NullableCharDynamicData { Value = value };
		}

		#region Общие свойства

		public override DynamicDataType Type => DynamicDataType.Char;

		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Nullable;

		#endregion
		#region Реализация

		/// <summary>
		/// EmitDefaultValue = false leaves an empty value out of the serialized output.
		/// </summary>
		[DataMember(Order = 200, EmitDefaultValue = false)]
		public virtual Char? Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override Char? GetValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(Char? value) => Value = value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull() => !Value.HasValue;

		public sealed override DynamicData<Char?> Clone() => new NullableCharDynamicData { Value = Value };

		#endregion
		#region Работа со Nullable-значениями

		public sealed override DynamicData UnwrapNullable()
		{
			// The pattern matches only when Value has a char, so an emptied instance returns null
			// instead of a char wrapper.
			return Value is Char _Value
				? CharDynamicData.Create(_Value)
				: null;
		}

		#endregion
	}
}
