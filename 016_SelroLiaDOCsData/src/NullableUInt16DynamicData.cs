/*
 * Wraps one nullable 16-bit unsigned integer as a data-contract object. Create returns null for a
 * null input, and Clone copies the value directly.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.IO;
	using System.Runtime.Serialization;
	using System.Xml.Serialization;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Serialization;

	[DataContract]
	public class NullableUInt16DynamicData : DynamicData<Nullable<UInt16>>
	{
		private NullableUInt16DynamicData()
		{
		}

		
		public static NullableUInt16DynamicData Create(Nullable<UInt16> value)
		{
			return value == null ? null : new NullableUInt16DynamicData { Value = value };
		}

		/// <summary>
		/// EmitDefaultValue false leaves a null Value out of the serialized output.
		/// </summary>
		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Nullable<UInt16> Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Nullable<UInt16> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(Nullable<UInt16> value)
		{
			Value = value;
		}

		public sealed override DynamicData<Nullable<UInt16>> Clone()
		{
			return new NullableUInt16DynamicData
			{
				Value = Value
			};
		}

		/// <summary>
		/// A Value of 42 yields a UInt16DynamicData holding 42, while null yields null instead of a
		/// wrapper.
		/// </summary>
		public sealed override DynamicData UnwrapNullable()
		{
			return Value == null ? null : UInt16DynamicData.Create(Value.Value);
		}
	}
}
