/*
 * Holds a list of optional Int16 values in a data-contract list wrapper. The list is shared on
 * Create and SetValue and copied by Clone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableInt16ListDynamicData : ListDynamicData<Int16?>
	{
		private NullableInt16ListDynamicData()
		{
		}

		public static NullableInt16ListDynamicData Create(List<Int16?> value)
		{
			return value == null ? null : new NullableInt16ListDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<Int16?> Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override List<Int16?> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(List<Int16?> value)
		{
			Value = value;
		}

		public sealed override DynamicData<List<Int16?>> Clone()
		{
			// ToList copies the entries, null ones included, into a new list. For example, {1,
			// null, 2} becomes a separate list with the same three entries.
			return new NullableInt16ListDynamicData
			{
				Value = Value?.ToList()
			};
		}
	}
}
