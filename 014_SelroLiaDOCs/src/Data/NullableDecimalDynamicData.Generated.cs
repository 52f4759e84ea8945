/*
 * Wraps a single nullable decimal as dynamic data that reports type Decimal and structure
 * Nullable. Create never wraps an empty value, but SetValue(null) can empty an instance later,
 * after which IsNull is true. UnwrapNullable converts a filled instance into a decimal wrapper
 * with structure Simple, whose text form uses the invariant culture.
 */
using System;

using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableDecimalDynamicData : DynamicData<Decimal?>
	{
		private NullableDecimalDynamicData()
		{ }

		public static NullableDecimalDynamicData Create(Decimal? value)
		{
			// An empty decimal? yields null, so a wrapper from Create always starts filled. A zero
			// value still gets a wrapper.
			return !value.HasValue ? null : new NullableDecimalDynamicData { Value = value };
		}

		#region Общие свойства

		public override DynamicDataType Type => DynamicDataType.Decimal;

		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Nullable;

		#endregion
		#region Реализация

		/// <summary>
		/// EmitDefaultValue = false leaves an empty value out of the serialized output.
		/// </summary>
		[DataMember(Order = 200, EmitDefaultValue = false)]
		public virtual Decimal? Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override Decimal? GetValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(Decimal? value) => Value = value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull() => !Value.HasValue;

		public sealed override DynamicData<Decimal?> Clone() => new NullableDecimalDynamicData { Value = Value };

		#endregion
		#region Работа со Nullable-значениями

		public sealed override DynamicData UnwrapNullable()
		{
			// The pattern matches only a filled Value, so 2.5m unwraps to a decimal wrapper
			// holding 2.5m, while an emptied instance returns null.
			return Value is Decimal _Value
				? DecimalDynamicData.Create(_Value)
				: null;
		}

		#endregion
	}
}
