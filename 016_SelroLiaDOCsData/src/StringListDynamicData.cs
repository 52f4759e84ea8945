/*
 * Wraps a list of strings as a data-contract object. Create returns null for a null list, the
 * accessors share the Value property, and Clone returns a wrapper over a new list.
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
	public class StringListDynamicData : ListDynamicData<String>
	{
		private StringListDynamicData()
		{
		}

		public static StringListDynamicData Create(List<String> value)
		{
			return value == null ? null : new StringListDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<String> Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override List<String> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(List<String> value)
		{
			Value = value;
		}

		public sealed override DynamicData<List<String>> Clone()
		{
			// ToList copies the references into a new list, so removing an entry from the clone
			// leaves the original with all its entries.
			return new StringListDynamicData
			{
				Value = Value == null ? null : Value.ToList()
			};
		}
	}
}
