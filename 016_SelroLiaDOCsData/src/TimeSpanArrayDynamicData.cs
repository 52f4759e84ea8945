/*
 * Wraps an array of TimeSpan values as a data-contract object; Create returns null for a null
 * array, and every accessor goes through the Value property.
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
	public class TimeSpanArrayDynamicData : ArrayDynamicData<TimeSpan>
	{
		private TimeSpanArrayDynamicData()
		{
		}

		public static TimeSpanArrayDynamicData Create(TimeSpan[] value)
		{
			return value == null ? null : new TimeSpanArrayDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual TimeSpan[] Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override TimeSpan[] GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(TimeSpan[] value)
		{
			Value = value;
		}

		/// <summary>
		/// The clone holds a separate array of copied TimeSpan values; a null Value stays null
		/// through the conditional access.
		/// </summary>
		public sealed override DynamicData<TimeSpan[]> Clone()
		{
			return new TimeSpanArrayDynamicData
			{
				Value = (TimeSpan[])Value?.Clone()
			};
		}
	}
}
