/*
 * Wraps one 32-bit unsigned integer as a data-contract object and formats it as text through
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
	public class UInt32DynamicData : DynamicData<UInt32>
	{
		private UInt32DynamicData()
		{
		}

		
		/// <summary>
		/// There is no null case, so Create always returns a wrapper.
		/// </summary>
		public static UInt32DynamicData Create(UInt32 value)
		{
			return new UInt32DynamicData { Value = value };
		}

		/// <summary>
		/// EmitDefaultValue false leaves a Value of 0 out of the serialized output.
		/// </summary>
		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual UInt32 Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override UInt32 GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(UInt32 value)
		{
			Value = value;
		}

		public sealed override DynamicData<UInt32> Clone()
		{
			return new UInt32DynamicData
			{
				Value = Value
			};
		}

		public sealed override string GetString()
		{
			// The invariant culture makes 4000000000 come out as 4000000000 whatever the current
			// culture is.
			return Value.ToString(CultureInfo.InvariantCulture);
		}
	}
}
