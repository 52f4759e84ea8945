/*
 * Wraps an array of 64-bit unsigned integers as a data-contract object; Create returns null for a
 * null array, and the accessors share the Value property.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.Serialization;
	using System.Xml.Serialization;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Serialization;
	
	[DataContract]
	public class UInt64ArrayDynamicData : ArrayDynamicData<UInt64>
	{
		private UInt64ArrayDynamicData()
		{
		}

		
		public static UInt64ArrayDynamicData Create(UInt64[] value)
		{
			return value == null ? null : new UInt64ArrayDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual UInt64[] Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override UInt64[] GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(UInt64[] value)
		{
			Value = value;
		}

		/// <summary>
		/// The clone gets its own array of copied numbers, so writing to it does not reach the
		/// original; null stays null.
		/// </summary>
		public sealed override DynamicData<UInt64[]> Clone()
		{
			return new UInt64ArrayDynamicData
			{
				Value = (UInt64[])Value?.Clone()
			};
		}
	}
}
