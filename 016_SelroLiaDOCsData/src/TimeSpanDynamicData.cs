/*
 * Wraps one TimeSpan as a data-contract object and renders it as text through GetString.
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
	public class TimeSpanDynamicData : DynamicData<TimeSpan>
	{
		private TimeSpanDynamicData()
		{
		}

		/// <summary>
		/// Unlike the array and list wrappers, Create has no null case and always returns a
		/// wrapper.
		/// </summary>
		public static TimeSpanDynamicData Create(TimeSpan value)
		{
			return new TimeSpanDynamicData { Value = value };
		}

		/// <summary>
		/// EmitDefaultValue false leaves TimeSpan.Zero out of the serialized output.
		/// </summary>
		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual TimeSpan Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override TimeSpan GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(TimeSpan value)
		{
			Value = value;
		}

		public sealed override DynamicData<TimeSpan> Clone()
		{
			return new TimeSpanDynamicData
			{
				Value = Value
			};
		}

		/// <summary>
		/// TimeSpan.ToString uses the constant format, so 1 day and 2 hours gives 1.02:00:00.
		/// </summary>
		public sealed override string GetString()
		{
			return Value.ToString();
		}
	}
}
