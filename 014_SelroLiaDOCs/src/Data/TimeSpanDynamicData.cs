/*
 * Wraps TimeSpan values in six data-contract classes that differ only in shape: single, nullable,
 * array, nullable array, list and list of nullables. All report the same Type and tell their shape
 * through StructureType; each keeps its payload in one Value member, read typed through GetValue
 * or boxed through GetWrappedValue. Every constructor is private, so callers build instances
 * through the static Create factories, which return null instead of a wrapper when handed null.
 * Clone copies the payload, and UnwrapNullable turns a nullable single value into the plain one.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Single TimeSpan that can never be null; StructureType Simple sets it apart from the five
	/// other TimeSpan shapes below, which share the same Type.
	/// </summary>
	[DataContract]
	public class TimeSpanDynamicData : DynamicData<TimeSpan>
	{
		private TimeSpanDynamicData() { }

		/// <summary>
		/// No null check is needed here since TimeSpan is a value type, so every call yields a
		/// wrapper.
		/// </summary>
		public static TimeSpanDynamicData Create(TimeSpan value)
		{
			return new TimeSpanDynamicData { Value = value };
		}

		public override DynamicDataType Type => DynamicDataType.TimeSpan;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Simple;

		/// <summary>
		/// With EmitDefaultValue off, a value of TimeSpan.Zero is left out of the serialized form;
		/// reading such data back leaves Value at its default, which is again TimeSpan.Zero, so the
		/// round trip holds.
		/// </summary>
		[DataMember(Order = 200, EmitDefaultValue = false)]
		public virtual TimeSpan Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override TimeSpan GetValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(TimeSpan value)
		{
			Value = value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull()
		{
			return false;
		}

		public sealed override DynamicData<TimeSpan> Clone()
		{
			return new TimeSpanDynamicData { Value = Value };
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override string GetString()
		{
			// TimeSpan's parameterless ToString uses its constant format, which does not vary by
			// culture: 90 minutes gives "01:30:00" and 1 day 2 hours gives "1.02:00:00".
			return Value.ToString();
		}
	}

	[DataContract]
	public class NullableTimeSpanDynamicData : DynamicData<TimeSpan?>
	{
		private NullableTimeSpanDynamicData() { }

		public static NullableTimeSpanDynamicData Create(TimeSpan? value)
		{
			// A null input yields no wrapper at all, so a wrapper made here always starts with a
			// value; only a later SetValue(null) can empty it.
			if (value == null)
			{
				return null;
			}

			return new NullableTimeSpanDynamicData { Value = value };
		}

		public override DynamicDataType Type => DynamicDataType.TimeSpan;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Nullable;

		[DataMember(Order = 200, EmitDefaultValue = false)]
		public virtual TimeSpan? Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue()
		{
			// Boxing a nullable gives a null reference when it has no value, and a boxed TimeSpan,
			// not a boxed nullable, when it has one.
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override TimeSpan? GetValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(TimeSpan? value)
		{
			Value = value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull()
		{
			return Value == null;
		}

		public sealed override DynamicData<TimeSpan?> Clone()
		{
			return new NullableTimeSpanDynamicData { Value = Value };
		}

		/// <summary>
		/// Converts to the Simple shape: a wrapper holding 5 seconds yields a new
		/// TimeSpanDynamicData holding 5 seconds, while an emptied wrapper yields null rather than
		/// a zero TimeSpan.
		/// </summary>
		public sealed override DynamicData UnwrapNullable()
		{
			if (Value == null)
			{
				return null;
			}

			return TimeSpanDynamicData.Create(Value.Value);
		}
	}

	[DataContract]
	public class TimeSpanArrayDynamicData : ArrayDynamicData<TimeSpan>
	{
		private TimeSpanArrayDynamicData() { }

		public static TimeSpanArrayDynamicData Create(TimeSpan[] value)
		{
			if (value == null)
			{
				return null;
			}

			// The caller's array is stored as is, not copied, so later changes to that array show
			// through GetValue and GetWrappedValue.
			return new TimeSpanArrayDynamicData { Value = value };
		}

		public override DynamicDataType Type => DynamicDataType.TimeSpan;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Array;

		/// <summary>
		/// A null array is left out when serializing, but an empty array is not a default value and
		/// is written.
		/// </summary>
		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual TimeSpan[] Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override TimeSpan[] GetValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(TimeSpan[] value)
		{
			Value = value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull()
		{
			return Value == null;
		}

		public sealed override DynamicData<TimeSpan[]> Clone()
		{
			// Array.Clone makes a shallow copy, which for TimeSpan elements means a fully separate
			// array: writing clone[0] leaves the original untouched. A null payload clones to a
			// wrapper holding null.
			return new TimeSpanArrayDynamicData { Value = (TimeSpan[])Value?.Clone() };
		}
	}

	[DataContract]
	public class NullableTimeSpanArrayDynamicData : ArrayDynamicData<TimeSpan?>
	{
		private NullableTimeSpanArrayDynamicData() { }

		public static NullableTimeSpanArrayDynamicData Create(TimeSpan?[] value)
		{
			if (value == null)
			{
				return null;
			}

			return new NullableTimeSpanArrayDynamicData { Value = value };
		}

		public override DynamicDataType Type => DynamicDataType.TimeSpan;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableArray;

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual TimeSpan?[] Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override TimeSpan?[] GetValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(TimeSpan?[] value)
		{
			Value = value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull()
		{
			return Value == null;
		}

		public sealed override DynamicData<TimeSpan?[]> Clone()
		{
			return new NullableTimeSpanArrayDynamicData { Value = (TimeSpan?[])Value?.Clone() };
		}
	}

	[DataContract]
	public class TimeSpanListDynamicData : ListDynamicData<TimeSpan>
	{
		private TimeSpanListDynamicData() { }

		public static TimeSpanListDynamicData Create(List<TimeSpan> value)
		{
			if (value == null)
			{
				return null;
			}

			return new TimeSpanListDynamicData { Value = value };
		}

		public override DynamicDataType Type => DynamicDataType.TimeSpan;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.List;

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<TimeSpan> Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override List<TimeSpan> GetValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(List<TimeSpan> value)
		{
			Value = value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull()
		{
			return Value == null;
		}

		public sealed override DynamicData<List<TimeSpan>> Clone()
		{
			// ToList copies the items into a new list, so adding to or removing from the clone's
			// list leaves the original's list unchanged; a null list clones to a wrapper holding
			// null.
			return new TimeSpanListDynamicData { Value = Value?.ToList() };
		}
	}

	[DataContract]
	public class NullableTimeSpanListDynamicData : ListDynamicData<TimeSpan?>
	{
		private NullableTimeSpanListDynamicData() { }

		public static NullableTimeSpanListDynamicData Create(List<TimeSpan?> value)
		{
			if (value == null)
			{
				return null;
			}

			return new NullableTimeSpanListDynamicData { Value = value };
		}

		public override DynamicDataType Type => DynamicDataType.TimeSpan;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableList;

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<TimeSpan?> Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override List<TimeSpan?> GetValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(List<TimeSpan?> value)
		{
			Value = value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull()
		{
			return Value == null;
		}

		public sealed override DynamicData<List<TimeSpan?>> Clone()
		{
			return new NullableTimeSpanListDynamicData { Value = Value?.ToList() };
		}
	}
}
