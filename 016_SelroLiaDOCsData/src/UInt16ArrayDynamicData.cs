/*
 * Wraps an array of 16-bit unsigned integers as a data-contract object; Create returns null for a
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
	public class UInt16ArrayDynamicData : ArrayDynamicData<UInt16>
	{
		private UInt16ArrayDynamicData()
		{
		}

		
		public static UInt16ArrayDynamicData Create(UInt16[] value)
		{
			return value == null ? null : new UInt16ArrayDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual UInt16[] Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override UInt16[] GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(UInt16[] value)
		{
			Value = value;
		}

		/// <summary>
		/// Array.Clone gives a new array of copied numbers, so changing the clone's first entry
		/// does not touch the original.
		/// </summary>
		public sealed override DynamicData<UInt16[]> Clone()
		{
			return new UInt16ArrayDynamicData
			{
				Value = (UInt16[])Value?.Clone()
			};
		}
	}
}
