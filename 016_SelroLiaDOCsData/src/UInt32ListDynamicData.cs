/*
 * Wraps a list of 32-bit unsigned integers as a data-contract object. Create returns null for a
 * null list, GetValue and SetValue share the Value property, and Clone gives the copy its own
 * list.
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
	public class UInt32ListDynamicData : ListDynamicData<UInt32>
	{
		private UInt32ListDynamicData()
		{
		}

		
		public static UInt32ListDynamicData Create(List<UInt32> value)
		{
			return value == null ? null : new UInt32ListDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<UInt32> Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override List<UInt32> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(List<UInt32> value)
		{
			Value = value;
		}

		public sealed override DynamicData<List<UInt32>> Clone()
		{
			// ToList copies the numbers, so removing an entry from the clone leaves the original's
			// count as it was.
			return new UInt32ListDynamicData
			{
				Value = Value == null ? null : Value.ToList()
			};
		}
	}
}
