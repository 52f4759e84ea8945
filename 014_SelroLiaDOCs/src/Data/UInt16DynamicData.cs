/*
 * Gives UInt16 values the same six wrapper shapes used for TimeSpan: single, nullable, array,
 * nullable array, list and list of nullables, all reporting Type UInt16 and differing by
 * StructureType. Each wrapper holds its payload in a virtual Value property that the sealed
 * GetValue, SetValue, IsNull and GetWrappedValue overrides read or write, so a subclass that
 * overrides Value changes what they see. Construction goes through the static Create methods;
 * Clone produces an independent payload copy, and UnwrapNullable maps the nullable single shape to
 * the plain one.
 */
using System;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class UInt16DynamicData : DynamicData<UInt16>
	{
		private UInt16DynamicData() { }

		public static UInt16DynamicData Create(UInt16 value)
		{
			return new UInt16DynamicData { Value = value };
		}

		public override DynamicDataType Type => DynamicDataType.UInt16;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Simple;

		/// <summary>
		/// Zero counts as the default, so a wrapper holding 0 writes no Value member at all; a
		/// reader of that data sees Value left at 0.
		/// </summary>
		[DataMember(Order = 200, EmitDefaultValue = false)]
		public virtual UInt16 Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override UInt16 GetValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(UInt16 value)
		{
			Value = value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull()
		{
			// UInt16 is a value type, so this shape has no null state to report.
			return false;
		}

		public sealed override DynamicData<UInt16> Clone()
		{
			return new UInt16DynamicData { Value = Value };
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override string GetString()
		{
			// Invariant culture keeps the digits free of any culture setting: 65535 always gives
			// "65535" and 0 gives "0".
			return Value.ToString(CultureInfo.InvariantCulture);
		}
	}

	[DataContract]
	public class NullableUInt16DynamicData : DynamicData<UInt16?>
	{
		private NullableUInt16DynamicData() { }

		public static NullableUInt16DynamicData Create(UInt16? value)
		{
			// Create(null) returns null instead of an empty wrapper, so callers must check the
			// result; Create(7) returns a wrapper whose IsNull is false.
			if (value == null)
			{
				return null;
			}

			return new NullableUInt16DynamicData { Value = value };
		}

		public override DynamicDataType Type => DynamicDataType.UInt16;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Nullable;

		/// <summary>
		/// A wrapper with no value writes no Value member, but a wrapper holding 0 still writes it,
		/// because the default of UInt16? is null, not 0.
		/// </summary>
		[DataMember(Order = 200, EmitDefaultValue = false)]
		public virtual UInt16? Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue()
		{
			// Returns null when empty, otherwise a boxed UInt16, so a caller can test the result
			// with "is UInt16".
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override UInt16? GetValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(UInt16? value)
		{
			// Null is accepted here even though Create rejects it, after which IsNull returns
			// true.
			Value = value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull()
		{
			return Value == null;
		}

		public sealed override DynamicData<UInt16?> Clone()
		{
			return new NullableUInt16DynamicData { Value = Value };
		}

		/// <summary>
		/// For 300 this returns a new UInt16DynamicData holding 300; for an emptied wrapper it
		/// returns null, never a wrapper holding 0.
		/// </summary>
		public sealed override DynamicData UnwrapNullable()
		{
			if (Value == null)
			{
				return null;
			}

			return UInt16DynamicData.Create(Value.Value);
		}
	}

	[DataContract]
	public class UInt16ArrayDynamicData : ArrayDynamicData<UInt16>
	{
		private UInt16ArrayDynamicData() { }

		public static UInt16ArrayDynamicData Create(UInt16[] value)
		{
			if (value == null)
			{
				return null;
			}

			// The wrapper keeps the caller's array reference; use Clone when an independent array
			// is needed.
			return new UInt16ArrayDynamicData { Value = value };
		}

		public override DynamicDataType Type => DynamicDataType.UInt16;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Array;

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual UInt16[] Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override UInt16[] GetValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(UInt16[] value)
		{
			Value = value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull()
		{
			return Value == null;
		}

		public sealed override DynamicData<UInt16[]> Clone()
		{
			// Array.Clone copies every UInt16 element into a new array, so the two wrappers share
			// nothing; a null payload stays null in the clone.
			return new UInt16ArrayDynamicData { Value = (UInt16[])Value?.Clone() };
		}
	}

	[DataContract]
	public class NullableUInt16ArrayDynamicData : ArrayDynamicData<UInt16?>
	{
		private NullableUInt16ArrayDynamicData() { }

		public static NullableUInt16ArrayDynamicData Create(UInt16?[] value)
		{
			if (value == null)
			{
				return null;
			}

			return new NullableUInt16ArrayDynamicData { Value = value };
		}

		public override DynamicDataType Type => DynamicDataType.UInt16;
		/// <summary>
		/// Here both the array and any element can be null: IsNull reports only on the array, so {
		/// null, null } is not null.
		/// </summary>
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableArray;

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual UInt16?[] Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override UInt16?[] GetValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(UInt16?[] value)
		{
			Value = value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull()
		{
			return Value == null;
		}

		public sealed override DynamicData<UInt16?[]> Clone()
		{
			return new NullableUInt16ArrayDynamicData { Value = (UInt16?[])Value?.Clone() };
		}
	}

	[DataContract]
	public class UInt16ListDynamicData : ListDynamicData<UInt16>
	{
		private UInt16ListDynamicData() { }

		public static UInt16ListDynamicData Create(List<UInt16> value)
		{
			if (value == null)
			{
				return null;
			}

			// Stored without copying, so items added to the caller's list later appear in this
			// wrapper.
			return new UInt16ListDynamicData { Value = value };
		}

		public override DynamicDataType Type => DynamicDataType.UInt16;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.List;

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<UInt16> Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override List<UInt16> GetValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(List<UInt16> value)
		{
			Value = value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull()
		{
			return Value == null;
		}

		public sealed override DynamicData<List<UInt16>> Clone()
		{
			// ToList builds a new list with the same items in the same order.
			return new UInt16ListDynamicData { Value = Value?.ToList() };
		}
	}

	[DataContract]
	public class NullableUInt16ListDynamicData : ListDynamicData<UInt16?>
	{
		private NullableUInt16ListDynamicData() { }

		public static NullableUInt16ListDynamicData Create(List<UInt16?> value)
		{
			if (value == null)
			{
				return null;
			}

			return new NullableUInt16ListDynamicData { Value = value };
		}

		public override DynamicDataType Type => DynamicDataType.UInt16;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableList;

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<UInt16?> Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override List<UInt16?> GetValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(List<UInt16?> value)
		{
			Value = value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull()
		{
			return Value == null;
		}

		public sealed override DynamicData<List<UInt16?>> Clone()
		{
			// Copies the nullable items, nulls included, into a new list; a list of { 1, null }
			// clones to a separate { 1, null }.
			return new NullableUInt16ListDynamicData { Value = Value?.ToList() };
		}
	}
}
