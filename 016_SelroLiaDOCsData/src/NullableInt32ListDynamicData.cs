/*
 * Holds a list of optional Int32 values in a data-contract list wrapper. Create keeps the caller's
 * list, and Clone returns a wrapper around a copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableInt32ListDynamicData : ListDynamicData<Int32?>
	{
		private NullableInt32ListDynamicData()
		{
		}

		public static NullableInt32ListDynamicData Create(List<Int32?> value)
		{
			return value == null ? null : new NullableInt32ListDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<Int32?> Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override List<Int32?> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(List<Int32?> value)
		{
			Value = value;
		}

		public sealed override DynamicData<List<Int32?>> Clone()
		{
			// ToList copies every entry, null ones included, so the clone's list can change
			// without touching this one. A null Value stays null.
			return new NullableInt32ListDynamicData
			{
				Value = Value?.ToList()
			};
		}
	}
}
