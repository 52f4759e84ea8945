/*
 * Wraps an array of nullable 16-bit unsigned integers as a data-contract object whose Value
 * property backs every getter and setter; Create gives null for a null array.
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
	public class NullableUInt16ArrayDynamicData : ArrayDynamicData<Nullable<UInt16>>
	{
		private NullableUInt16ArrayDynamicData()
		{
		}

		
		public static NullableUInt16ArrayDynamicData Create(Nullable<UInt16>[] value)
		{
			return value == null ? null : new NullableUInt16ArrayDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Nullable<UInt16>[] Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Nullable<UInt16>[] GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(Nullable<UInt16>[] value)
		{
			Value = value;
		}

		/// <summary>
		/// The clone owns a separate array, so writing 7 into one copy's first slot does not show
		/// in the other.
		/// </summary>
		public sealed override DynamicData<Nullable<UInt16>[]> Clone()
		{
			return new NullableUInt16ArrayDynamicData
			{
				Value = (Nullable<UInt16>[])Value?.Clone()
			};
		}
	}
}
