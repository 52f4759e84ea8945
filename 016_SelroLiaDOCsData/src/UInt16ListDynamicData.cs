/*
 * Wraps a list of 16-bit unsigned integers as a data-contract object. Create returns null for a
 * null list, the accessors share the Value property, and Clone gives the copy its own list.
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
	public class UInt16ListDynamicData : ListDynamicData<UInt16>
	{
		private UInt16ListDynamicData()
		{
		}

		
		public static UInt16ListDynamicData Create(List<UInt16> value)
		{
			return value == null ? null : new UInt16ListDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<UInt16> Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override List<UInt16> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(List<UInt16> value)
		{
			Value = value;
		}

		public sealed override DynamicData<List<UInt16>> Clone()
		{
			// ToList copies the numbers into a new list, so adding 5 to the clone leaves the
			// original unchanged.
			return new UInt16ListDynamicData
			{
				Value = Value == null ? null : Value.ToList()
			};
		}
	}
}
