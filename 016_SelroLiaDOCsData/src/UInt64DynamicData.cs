/*
 * Wraps one 64-bit unsigned integer as a data-contract object and formats it as text through
 * GetString.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.Runtime.Serialization;
	using System.Xml.Serialization;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Serialization;

	[DataContract]
	public class UInt64DynamicData : DynamicData<UInt64>
	{
		private UInt64DynamicData()
		{
		}

		
		/// <summary>
		/// Create has no null case and always returns a wrapper.
		/// </summary>
		public static UInt64DynamicData Create(UInt64 value)
		{
			return new UInt64DynamicData { Value = value };
		}

		/// <summary>
		/// EmitDefaultValue false leaves a Value of 0 out of the serialized output.
		/// </summary>
		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual UInt64 Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override UInt64 GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(UInt64 value)
		{
			Value = value;
		}

		public sealed override DynamicData<UInt64> Clone()
		{
			return new UInt64DynamicData
			{
				Value = Value
			};
		}

		public sealed override string GetString()
		{
			// The invariant culture gives the same digits whatever the current culture, for
			// example 18446744073709551615 as written.
			return Value.ToString(CultureInfo.InvariantCulture);
		}
	}
}
