/*
 * Wraps an array of optional SByte values as a data-contract value. Only a null array makes Create
 * return null, and Clone produces a separate array.
 */
using System;

using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableSByteArrayDynamicData : ArrayDynamicData<SByte?>
	{
		private NullableSByteArrayDynamicData()
		{
		}

		public static NullableSByteArrayDynamicData Create(SByte?[] value)
		{
			return value == null ? null : new NullableSByteArrayDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual SByte?[] Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override SByte?[] GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(SByte?[] value)
		{
			Value = value;
		}

		public sealed override DynamicData<SByte?[]> Clone()
		{
			// Each SByte? entry is copied as it is, so {-1, null} becomes a new {-1, null}. A null
			// Value stays null.
			return new NullableSByteArrayDynamicData
			{
				Value = (SByte?[])Value?.Clone()
			};
		}
	}
}
