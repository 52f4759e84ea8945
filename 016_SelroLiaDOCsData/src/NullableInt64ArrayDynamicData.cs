/*
 * Wraps an array of optional Int64 values as a data-contract value. Create refuses a null array
 * but keeps null elements, and Clone copies the array.
 */
using System;

using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableInt64ArrayDynamicData : ArrayDynamicData<Int64?>
	{
		private NullableInt64ArrayDynamicData()
		{
		}

		public static NullableInt64ArrayDynamicData Create(Int64?[] value)
		{
			return value == null ? null : new NullableInt64ArrayDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Int64?[] Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Int64?[] GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(Int64?[] value)
		{
			Value = value;
		}

		public sealed override DynamicData<Int64?[]> Clone()
		{
			// Array.Clone copies each Int64? into a new array, for example {5, null} becomes a
			// distinct {5, null}. A null Value stays null.
			return new NullableInt64ArrayDynamicData
			{
				Value = (Int64?[])Value?.Clone()
			};
		}
	}
}
