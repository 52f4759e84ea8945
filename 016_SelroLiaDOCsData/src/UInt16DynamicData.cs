/*
 * Wraps one 16-bit unsigned integer as a data-contract object and formats it as text through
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
	public class UInt16DynamicData : DynamicData<UInt16>
	{
		private UInt16DynamicData()
		{
		}

		
		/// <summary>
		/// Create has no null case and always returns a wrapper.
		/// </summary>
		public static UInt16DynamicData Create(UInt16 value)
		{
			return new UInt16DynamicData { Value = value };
		}

		/// <summary>
		/// EmitDefaultValue false omits a Value of 0 from the serialized output.
		/// </summary>
		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual UInt16 Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override UInt16 GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(UInt16 value)
		{
			Value = value;
		}

		public sealed override DynamicData<UInt16> Clone()
		{
			return new UInt16DynamicData
			{
				Value = Value
			};
		}

		public sealed override string GetString()
		{
			// The invariant culture gives the same text whatever the current culture is, for
			// example 65535 as 65535.
			return Value.ToString(CultureInfo.InvariantCulture);
		}
	}
}
