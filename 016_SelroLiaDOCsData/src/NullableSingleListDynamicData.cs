/*
 * Wraps a list of nullable floats as a data-contract object whose Value is the one piece of state
 * that GetValue, GetWrappedValue and SetValue read and replace. Create returns null for a null
 * list, and Clone gives a new wrapper over a copied list.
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
	public class NullableSingleListDynamicData : ListDynamicData<Nullable<Single>>
	{
		private NullableSingleListDynamicData()
		{
		}

		public static NullableSingleListDynamicData Create(List<Nullable<Single>> value)
		{
			return value == null ? null : new NullableSingleListDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<Nullable<Single>> Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override List<Nullable<Single>> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(List<Nullable<Single>> value)
		{
			Value = value;
		}

		public sealed override DynamicData<List<Nullable<Single>>> Clone()
		{
			// ToList builds a new list with the same entries, so adding to the clone does not
			// change the original.
			return new NullableSingleListDynamicData
			{
				Value = Value == null ? null : Value.ToList()
			};
		}
	}
}
