/*
 * Wraps an SByte array as a data-contract value. Create and SetValue keep the given reference,
 * while Clone copies the elements into a new array.
 */
using System;

using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class SByteArrayDynamicData : ArrayDynamicData<SByte>
	{
		private SByteArrayDynamicData()
		{
		}

		public static SByteArrayDynamicData Create(SByte[] value)
		{
			return value == null ? null : new SByteArrayDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual SByte[] Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override SByte[] GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(SByte[] value)
		{
			Value = value;
		}

		public sealed override DynamicData<SByte[]> Clone()
		{
			// Array.Clone yields a new array of the same SByte values, for example {-2, 3} becomes
			// a distinct {-2, 3}. Null stays null.
			return new SByteArrayDynamicData
			{
				Value = (SByte[])Value?.Clone()
			};
		}
	}
}
