/*
 * Holds a List of SByte as a data-contract list wrapper. Create keeps the caller's list by
 * reference, and Clone returns a wrapper around a copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class SByteListDynamicData : ListDynamicData<SByte>
	{
		private SByteListDynamicData()
		{
		}

		public static SByteListDynamicData Create(List<SByte> value)
		{
			return value == null ? null : new SByteListDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<SByte> Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override List<SByte> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(List<SByte> value)
		{
			Value = value;
		}

		public sealed override DynamicData<List<SByte>> Clone()
		{
			// ToList creates a new list of the same values, so changes to either list stay apart.
			// A null Value stays null.
			return new SByteListDynamicData
			{
				Value = Value?.ToList()
			};
		}
	}
}
