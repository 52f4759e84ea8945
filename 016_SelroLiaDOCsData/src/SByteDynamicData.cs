/*
 * Wraps a single SByte as a data-contract value with get, set, clone and invariant-culture text
 * output.
 */
using System;
using System.Globalization;

using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class SByteDynamicData : DynamicData<SByte>
	{
		private SByteDynamicData()
		{
		}

		public static SByteDynamicData Create(SByte value)
		{
			return new SByteDynamicData { Value = value };
		}

		/// <summary>
		/// Because EmitDefaultValue is false, a value of 0 is left out when serialized and reads
		/// back as the default 0.
		/// </summary>
		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual SByte Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override SByte GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(SByte value)
		{
			Value = value;
		}

		public sealed override DynamicData<SByte> Clone()
		{
			return new SByteDynamicData { Value = Value };
		}

		public sealed override string GetString()
		{
			// The invariant culture fixes the minus sign and digits. For example, -128 becomes
			// "-128" in every culture.
			return Value.ToString(CultureInfo.InvariantCulture);
		}
	}
}
