/*
 * Wraps one nullable 32-bit unsigned integer as a data-contract object and can unwrap it into the
 * non-nullable wrapper. Create returns null for a null input, and the accessors share the Value
 * property.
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
	public class NullableUInt32DynamicData : DynamicData<Nullable<UInt32>>
	{
		private NullableUInt32DynamicData()
		{
		}

		
		public static NullableUInt32DynamicData Create(Nullable<UInt32> value)
		{
			return value == null ? null : new NullableUInt32DynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Nullable<UInt32> Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Nullable<UInt32> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(Nullable<UInt32> value)
		{
			Value = value;
		}

		/// <summary>
		/// Copying Value is enough here because a nullable integer is a value type.
		/// </summary>
		public sealed override DynamicData<Nullable<UInt32>> Clone()
		{
			return new NullableUInt32DynamicData
			{
				Value = Value
			};
		}

		/// <summary>
		/// A Value of 100000 gives a UInt32DynamicData holding 100000; null gives null.
		/// </summary>
		public sealed override DynamicData UnwrapNullable()
		{
			return Value == null ? null : UInt32DynamicData.Create(Value.Value);
		}
	}
}
