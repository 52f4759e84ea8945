/*
 * Holds a List of Int16 as a data-contract list wrapper. Create shares the caller's list, GetValue
 * and SetValue pass that reference, and Clone copies it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class Int16ListDynamicData : ListDynamicData<Int16>
	{
		private Int16ListDynamicData()
		{
		}

		public static Int16ListDynamicData Create(List<Int16> value)
		{
			// Returns null rather than a wrapper for a null list, so every wrapper made here
			// starts with a list.
			return value == null ? null : new Int16ListDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<Int16> Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override List<Int16> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(List<Int16> value)
		{
			Value = value;
		}

		public sealed override DynamicData<List<Int16>> Clone()
		{
			// ToList gives a new list with the same numbers in the same order. Adding to or
			// removing from one list does not affect the other.
			return new Int16ListDynamicData
			{
				Value = Value?.ToList()
			};
		}
	}
}
