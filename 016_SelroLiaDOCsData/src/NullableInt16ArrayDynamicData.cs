/*
 * Wraps an array of optional Int16 values as a data-contract value. Create rejects only a null
 * array, not null elements, and Clone returns a separate array.
 */
using System;

using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableInt16ArrayDynamicData : ArrayDynamicData<Int16?>
	{
		private NullableInt16ArrayDynamicData()
		{
		}

		public static NullableInt16ArrayDynamicData Create(Int16?[] value)
		{
			return value == null ? null : new NullableInt16ArrayDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Int16?[] Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Int16?[] GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(Int16?[] value)
		{
			Value = value;
		}

		public sealed override DynamicData<Int16?[]> Clone()
		{
			// Array.Clone copies each Int16? as it is, so {3, null} becomes a new {3, null}.
			// Changes to either array stay apart.
			return new NullableInt16ArrayDynamicData
			{
				Value = (Int16?[])Value?.Clone()
			};
		}
	}
}
