/*
 * Holds a list of optional Int64 values in a data-contract list wrapper. The caller's list is kept
 * by reference on Create and SetValue, and Clone copies it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableInt64ListDynamicData : ListDynamicData<Int64?>
	{
		private NullableInt64ListDynamicData()
		{
		}

		public static NullableInt64ListDynamicData Create(List<Int64?> value)
		{
			return value == null ? null : new NullableInt64ListDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<Int64?> Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override List<Int64?> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(List<Int64?> value)
		{
			Value = value;
		}

		public sealed override DynamicData<List<Int64?>> Clone()
		{
			// ToList makes a new list with the same entries, nulls included, so the clone and
			// source no longer share storage.
			return new NullableInt64ListDynamicData
			{
				Value = Value?.ToList()
			};
		}
	}
}
