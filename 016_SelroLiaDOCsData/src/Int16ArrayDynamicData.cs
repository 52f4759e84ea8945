/*
 * Wraps an Int16 array as a data-contract value. Create stores the caller's array, GetValue and
 * SetValue pass that same reference, and Clone gives a separate copy.
 */
using System;

using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class Int16ArrayDynamicData : ArrayDynamicData<Int16>
	{
		private Int16ArrayDynamicData()
		{
		}

		public static Int16ArrayDynamicData Create(Int16[] value)
		{
			// Null input yields no wrapper. A non-null array is kept by reference.
			return value == null ? null : new Int16ArrayDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Int16[] Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Int16[] GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(Int16[] value)
		{
			Value = value;
		}

		public sealed override DynamicData<Int16[]> Clone()
		{
			// Array.Clone copies each Int16, so writing to the clone's array leaves this one
			// unchanged. A null array stays null.
			return new Int16ArrayDynamicData
			{
				Value = (Int16[])Value?.Clone()
			};
		}
	}
}
