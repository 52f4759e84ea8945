/*
 * Holds a List of Int32 as a data-contract list wrapper. Create keeps the caller's list, while
 * Clone returns a wrapper around a fresh copy of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class Int32ListDynamicData : ListDynamicData<Int32>
	{
		private Int32ListDynamicData()
		{
		}

		public static Int32ListDynamicData Create(List<Int32> value)
		{
			return value == null ? null : new Int32ListDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<Int32> Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override List<Int32> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(List<Int32> value)
		{
			Value = value;
		}

		public sealed override DynamicData<List<Int32>> Clone()
		{
			// ToList copies the elements into a new list, so changes made through the clone do not
			// reach this wrapper's list. A null Value stays null.
			return new Int32ListDynamicData
			{
				Value = Value?.ToList()
			};
		}
	}
}
