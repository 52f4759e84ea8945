/*
 * Wraps a list of floats as a data-contract object. Create returns null for a null list, the
 * accessors all read or replace the Value property, and Clone gives the copy its own list.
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
	public class SingleListDynamicData : ListDynamicData<Single>
	{
		private SingleListDynamicData()
		{
		}

		public static SingleListDynamicData Create(List<Single> value)
		{
			return value == null ? null : new SingleListDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<Single> Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override List<Single> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(List<Single> value)
		{
			Value = value;
		}

		public sealed override DynamicData<List<Single>> Clone()
		{
			// ToList copies the entries, so appending 1.5f to the clone leaves the original list's
			// count unchanged.
			return new SingleListDynamicData
			{
				Value = Value == null ? null : Value.ToList()
			};
		}
	}
}
