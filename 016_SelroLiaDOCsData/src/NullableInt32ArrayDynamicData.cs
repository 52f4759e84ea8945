/*
 * Wraps an array of optional Int32 values for data-contract serialization. Only a null array is
 * refused by Create, and null elements are kept.
 */
using System;

using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableInt32ArrayDynamicData : ArrayDynamicData<Int32?>
	{
		private NullableInt32ArrayDynamicData()
		{
		}

		public static NullableInt32ArrayDynamicData Create(Int32?[] value)
		{
			return value == null ? null : new NullableInt32ArrayDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Int32?[] Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Int32?[] GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(Int32?[] value)
		{
			Value = value;
		}

		public sealed override DynamicData<Int32?[]> Clone()
		{
			// The clone holds the same entries, nulls included, in a new array. Writing to one
			// array leaves the other unchanged.
			return new NullableInt32ArrayDynamicData
			{
				Value = (Int32?[])Value?.Clone()
			};
		}
	}
}
