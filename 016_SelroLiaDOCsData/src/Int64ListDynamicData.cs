/*
 * Holds a List of Int64 as a data-contract list wrapper. The list is shared on Create, GetValue
 * and SetValue, and copied only by Clone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class Int64ListDynamicData : ListDynamicData<Int64>
	{
		private Int64ListDynamicData()
		{
		}

		public static Int64ListDynamicData Create(List<Int64> value)
		{
			return value == null ? null : new Int64ListDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<Int64> Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override List<Int64> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(List<Int64> value)
		{
			Value = value;
		}

		public sealed override DynamicData<List<Int64>> Clone()
		{
			// ToList produces a new list of the same Int64 values, so the clone and the source can
			// be changed independently. Null stays null.
			return new Int64ListDynamicData
			{
				Value = Value?.ToList()
			};
		}
	}
}
