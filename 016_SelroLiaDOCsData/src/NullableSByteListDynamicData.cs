/*
 * Holds a list of optional SByte values in a data-contract list wrapper. Create shares the
 * caller's list, and Clone gives the new wrapper its own copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableSByteListDynamicData : ListDynamicData<SByte?>
	{
		private NullableSByteListDynamicData()
		{
		}

		public static NullableSByteListDynamicData Create(List<SByte?> value)
		{
			return value == null ? null : new NullableSByteListDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<SByte?> Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override List<SByte?> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(List<SByte?> value)
		{
			Value = value;
		}

		public sealed override DynamicData<List<SByte?>> Clone()
		{
			// ToList copies every entry, nulls included, into a new list, so edits to the clone do
			// not reach this wrapper.
			return new NullableSByteListDynamicData
			{
				Value = Value?.ToList()
			};
		}
	}
}
