/*
 * Wraps a list of TimeSpan values as a data-contract object. Create returns null for a null list,
 * GetValue and SetValue share the Value property, and Clone gives the copy its own list.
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
	public class TimeSpanListDynamicData : ListDynamicData<TimeSpan>
	{
		private TimeSpanListDynamicData()
		{
		}

		public static TimeSpanListDynamicData Create(List<TimeSpan> value)
		{
			return value == null ? null : new TimeSpanListDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<TimeSpan> Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override List<TimeSpan> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(List<TimeSpan> value)
		{
			Value = value;
		}

		public sealed override DynamicData<List<TimeSpan>> Clone()
		{
			// ToList copies the values into a new list; a null Value, possible after
			// SetValue(null), stays null.
			return new TimeSpanListDynamicData
			{
				Value = Value == null ? null : Value.ToList()
			};
		}
	}
}
