/*
 * Holds a list of optional Guid values in a data-contract list wrapper. Entries may be null, but a
 * null list gives no wrapper from Create.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableGuidListDynamicData : ListDynamicData<Guid?>
	{
		private NullableGuidListDynamicData()
		{
		}

		public static NullableGuidListDynamicData Create(List<Guid?> value)
		{
			return value == null ? null : new NullableGuidListDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<Guid?> Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override List<Guid?> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(List<Guid?> value)
		{
			Value = value;
		}

		public sealed override DynamicData<List<Guid?>> Clone()
		{
			// ToList copies every entry, null ones included, into a new list. For example, {g,
			// null} becomes a separate {g, null}.
			return new NullableGuidListDynamicData
			{
				Value = Value?.ToList()
			};
		}
	}
}
