/*
 * Wraps a list of nullable TimeSpan values as a data-contract object. Create returns null for a
 * null list instead of a wrapper, GetValue and SetValue share the Value property, and Clone gives
 * the copy its own list.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Xml.Serialization;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Serialization;

	[DataContract]
	public class NullableTimeSpanListDynamicData : ListDynamicData<Nullable<TimeSpan>>
	{
		private NullableTimeSpanListDynamicData()
		{
		}

		public static NullableTimeSpanListDynamicData Create(List<Nullable<TimeSpan>> value)
		{
			return value == null ? null : new NullableTimeSpanListDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<Nullable<TimeSpan>> Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override List<Nullable<TimeSpan>> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(List<Nullable<TimeSpan>> value)
		{
			Value = value;
		}

		public sealed override DynamicData<List<Nullable<TimeSpan>>> Clone()
		{
			// ToList copies the entries into a new list; a null Value, possible after
			// SetValue(null), is kept as null.
			return new NullableTimeSpanListDynamicData
			{
				Value = Value == null ? null : Value.ToList()
			};
		}
	}
}
