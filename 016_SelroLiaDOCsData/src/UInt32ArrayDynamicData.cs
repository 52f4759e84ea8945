/*
 * Wraps an array of 32-bit unsigned integers as a data-contract object; Create returns null for a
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
	public class UInt32ArrayDynamicData : ArrayDynamicData<UInt32>
	{
		private UInt32ArrayDynamicData()
		{
		}

		
		public static UInt32ArrayDynamicData Create(UInt32[] value)
		{
			return value == null ? null : new UInt32ArrayDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual UInt32[] Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override UInt32[] GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(UInt32[] value)
		{
			Value = value;
		}

		/// <summary>
		/// Array.Clone copies the numbers into a new array of the same length; a null Value stays
		/// null.
		/// </summary>
		public sealed override DynamicData<UInt32[]> Clone()
		{
			return new UInt32ArrayDynamicData
			{
				Value = (UInt32[])Value?.Clone()
			};
		}
	}
}
