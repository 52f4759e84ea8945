/*
 * Wraps an Int32 array for data-contract serialization. The array is stored by reference on Create
 * and SetValue, and copied only by Clone.
 */
using System;

using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class Int32ArrayDynamicData : ArrayDynamicData<Int32>
	{
		private Int32ArrayDynamicData()
		{
		}

		public static Int32ArrayDynamicData Create(Int32[] value)
		{
			return value == null ? null : new Int32ArrayDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Int32[] Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Int32[] GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(Int32[] value)
		{
			Value = value;
		}

		public sealed override DynamicData<Int32[]> Clone()
		{
			// The copy holds the same Int32 values in a new array, for example {1, 2} becomes a
			// distinct {1, 2}. A null array stays null.
			return new Int32ArrayDynamicData
			{
				Value = (Int32[])Value?.Clone()
			};
		}
	}
}
