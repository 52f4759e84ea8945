/*
 * Wraps an array of nullable 32-bit unsigned integers as a data-contract object; Create returns
 * null for a null array, and every accessor goes through the Value property.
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
	public class NullableUInt32ArrayDynamicData : ArrayDynamicData<Nullable<UInt32>>
	{
		private NullableUInt32ArrayDynamicData()
		{
		}

		
		public static NullableUInt32ArrayDynamicData Create(Nullable<UInt32>[] value)
		{
			return value == null ? null : new NullableUInt32ArrayDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Nullable<UInt32>[] Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Nullable<UInt32>[] GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(Nullable<UInt32>[] value)
		{
			Value = value;
		}

		/// <summary>
		/// Array.Clone gives a new array of the same length, for example three entries copied into
		/// three new slots; a null Value stays null.
		/// </summary>
		public sealed override DynamicData<Nullable<UInt32>[]> Clone()
		{
			return new NullableUInt32ArrayDynamicData
			{
				Value = (Nullable<UInt32>[])Value?.Clone()
			};
		}
	}
}
