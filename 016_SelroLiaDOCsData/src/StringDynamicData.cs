/*
 * Wraps one string as a data-contract object whose Value is returned unchanged by GetValue,
 * GetString and ToString alike; Create returns null for a null string.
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
	public class StringDynamicData : DynamicData<String>
	{
		private StringDynamicData()
		{
		}

		public static StringDynamicData Create(String value)
		{
			return value == null ? null : new StringDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual String Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override String GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(String value)
		{
			Value = value;
		}

		public sealed override DynamicData<String> Clone()
		{
			return new StringDynamicData
			{
				Value = Value
			};
		}

		/// <summary>
		/// ToString returns the raw text, so a wrapper holding "abc" prints as abc; after
		/// SetValue(null) it returns null.
		/// </summary>
		public sealed override String ToString()
		{
			return Value;
		}

		public sealed override String GetString()
		{
			return Value;
		}
	}
}
