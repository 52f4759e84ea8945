/*
 * Wraps 32-bit unsigned values in four data-contract shapes: single, nullable, array and nullable
 * array, each reporting Type UInt32 and telling its shape through StructureType. Instances are
 * built through the static Create factories, since the constructors are private; the nullable and
 * array factories answer null input with null rather than with a wrapper. Clone gives a copy with
 * its own payload, and UnwrapNullable converts the nullable single wrapper into a plain one.
 */
using System;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class UInt32DynamicData : DynamicData<UInt32>
	{
		private UInt32DynamicData() { }

		public static UInt32DynamicData Create(UInt32 value)
		{
			return new UInt32DynamicData { Value = value };
		}

		public override DynamicDataType Type => DynamicDataType.UInt32;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Simple;

		/// <summary>
		/// EmitDefaultValue off means a stored 0 is not written; reading back restores 0 because
		/// that is the property's default.
		/// </summary>
		[DataMember(Order = 200, EmitDefaultValue = false)]
		public virtual UInt32 Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override UInt32 GetValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(UInt32 value)
		{
			Value = value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull()
		{
			// Always false, since a UInt32 payload is always present.
			return false;
		}

		public sealed override DynamicData<UInt32> Clone()
		{
			return new UInt32DynamicData { Value = Value };
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override string GetString()
		{
			// Formats with invariant culture: 4294967295 gives "4294967295" on any machine.
			return Value.ToString(CultureInfo.InvariantCulture);
		}
	}

	[DataContract]
	public class NullableUInt32DynamicData : DynamicData<UInt32?>
	{
		private NullableUInt32DynamicData() { }

		public static NullableUInt32DynamicData Create(UInt32? value)
		{
			// Returns null for null input, so a wrapper made here never starts empty.
			if (value == null)
			{
				return null;
			}

			return new NullableUInt32DynamicData { Value = value };
		}

		public override DynamicDataType Type => DynamicDataType.UInt32;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Nullable;

		[DataMember(Order = 200, EmitDefaultValue = false)]
		public virtual UInt32? Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue()
		{
			// A null payload boxes to a null reference; 12 boxes to a UInt32, not to a UInt32?.
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override UInt32? GetValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(UInt32? value)
		{
			Value = value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull()
		{
			return Value == null;
		}

		public sealed override DynamicData<UInt32?> Clone()
		{
			return new NullableUInt32DynamicData { Value = Value };
		}

		/// <summary>
		/// A wrapper holding 12 yields a UInt32DynamicData holding 12; an empty one yields null.
		/// </summary>
		public sealed override DynamicData UnwrapNullable()
		{
			if (Value == null)
			{
				return null;
			}

			return UInt32DynamicData.Create(Value.Value);
		}
	}

	[DataContract]
	public class UInt32ArrayDynamicData : ArrayDynamicData<UInt32>
	{
		private UInt32ArrayDynamicData() { }

		public static UInt32ArrayDynamicData Create(UInt32[] value)
		{
			if (value == null)
			{
				return null;
			}

			// The array passed in is kept by reference and is not copied.
			return new UInt32ArrayDynamicData { Value = value };
		}

		public override DynamicDataType Type => DynamicDataType.UInt32;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Array;

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual UInt32[] Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override UInt32[] GetValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(UInt32[] value)
		{
			Value = value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull()
		{
			return Value == null;
		}

		public sealed override DynamicData<UInt32[]> Clone()
		{
			// Array.Clone gives a new array of the same length with the same numbers, so edits to
			// either side stay apart; null clones to null.
			return new UInt32ArrayDynamicData { Value = (UInt32[])Value?.Clone() };
		}
	}

	[DataContract]
	public class NullableUInt32ArrayDynamicData : ArrayDynamicData<UInt32?>
	{
		private NullableUInt32ArrayDynamicData() { }

		public static NullableUInt32ArrayDynamicData Create(UInt32?[] value)
		{
			if (value == null)
			{
				return null;
			}

			return new NullableUInt32ArrayDynamicData { Value = value };
		}

		public override DynamicDataType Type => DynamicDataType.UInt32;
		/// <summary>
		/// Elements may be null here; IsNull still looks only at the array reference.
		/// </summary>
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableArray;

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual UInt32?[] Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override UInt32?[] GetValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(UInt32?[] value)
		{
			// Replaces the array reference with no copy and no null check, so passing null makes
			// IsNull true.
			Value = value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull()
		{
			return Value == null;
		}

		public sealed override DynamicData<UInt32?[]> Clone()
		{
			// Copies the array including its null elements; { 5, null } clones to a separate { 5,
			// null }.
			return new NullableUInt32ArrayDynamicData { Value = (UInt32?[])Value?.Clone() };
		}
	}
}
