/*
 * Wraps one nullable TimeSpan as a data-contract object and can turn itself into the matching
 * non-nullable wrapper. Create returns null when given null, and Clone copies the value directly,
 * since TimeSpan is a value type.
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
	public class NullableTimeSpanDynamicData : DynamicData<Nullable<TimeSpan>>
	{
		private NullableTimeSpanDynamicData()
		{
		}

		public static NullableTimeSpanDynamicData Create(Nullable<TimeSpan> value)
		{
			return value == null ? null : new NullableTimeSpanDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Nullable<TimeSpan> Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Nullable<TimeSpan> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(Nullable<TimeSpan> value)
		{
			Value = value;
		}

		public sealed override DynamicData<Nullable<TimeSpan>> Clone()
		{
			return new NullableTimeSpanDynamicData
			{
				Value = Value
			};
		}

		/// <summary>
		/// A held value of 90 seconds yields a TimeSpanDynamicData holding 90 seconds; a null Value
		/// yields null.
		/// </summary>
		public sealed override DynamicData UnwrapNullable()
		{
			return Value == null ? null : TimeSpanDynamicData.Create(Value.Value);
		}
	}
}
