/*
 * Wraps one nullable 64-bit unsigned integer as a data-contract object. Create returns null when
 * there is no value, and UnwrapNullable gives the plain wrapper.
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
	public class NullableUInt64DynamicData : DynamicData<Nullable<UInt64>>
	{
		private NullableUInt64DynamicData()
		{
		}

		
		/// <summary>
		/// Because a null input gives no wrapper, a wrapper made here always starts with a value;
		/// SetValue(null) can still clear it later.
		/// </summary>
		public static NullableUInt64DynamicData Create(Nullable<UInt64> value)
		{
			return value == null ? null : new NullableUInt64DynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Nullable<UInt64> Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Nullable<UInt64> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(Nullable<UInt64> value)
		{
			Value = value;
		}

		public sealed override DynamicData<Nullable<UInt64>> Clone()
		{
			return new NullableUInt64DynamicData
			{
				Value = Value
			};
		}

		public sealed override DynamicData UnwrapNullable()
		{
			// A Value of 7 gives a UInt64DynamicData holding 7; null gives null instead of a
			// wrapper.
			return Value == null ? null : UInt64DynamicData.Create(Value.Value);
		}
	}
}
