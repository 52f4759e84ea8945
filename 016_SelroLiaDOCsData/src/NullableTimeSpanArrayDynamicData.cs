/*
 * Wraps an array of nullable TimeSpan values as a data-contract object. Create returns null
 * instead of a wrapper for a null array, the get and set methods share the Value property, and
 * Clone copies the array.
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
	public class NullableTimeSpanArrayDynamicData : ArrayDynamicData<Nullable<TimeSpan>>
	{
		private NullableTimeSpanArrayDynamicData()
		{
		}

		public static NullableTimeSpanArrayDynamicData Create(Nullable<TimeSpan>[] value)
		{
			return value == null ? null : new NullableTimeSpanArrayDynamicData { Value = value };
		}

		/// <summary>
		/// With EmitDefaultValue false, a null array is left out of the serialized output.
		/// </summary>
		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Nullable<TimeSpan>[] Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Nullable<TimeSpan>[] GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(Nullable<TimeSpan>[] value)
		{
			Value = value;
		}

		public sealed override DynamicData<Nullable<TimeSpan>[]> Clone()
		{
			return new NullableTimeSpanArrayDynamicData
			{
				Value = (Nullable<TimeSpan>[])Value?.Clone()
			};
		}
	}
}
