/*
 * Wraps a list of nullable 16-bit unsigned integers as a data-contract object. Create returns null
 * for a null list, the accessors share the Value property, and Clone hands back a wrapper with its
 * own list.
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
	public class NullableUInt16ListDynamicData : ListDynamicData<Nullable<UInt16>>
	{
		private NullableUInt16ListDynamicData()
		{
		}

		
		public static NullableUInt16ListDynamicData Create(List<Nullable<UInt16>> value)
		{
			return value == null ? null : new NullableUInt16ListDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<Nullable<UInt16>> Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override List<Nullable<UInt16>> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(List<Nullable<UInt16>> value)
		{
			Value = value;
		}

		public sealed override DynamicData<List<Nullable<UInt16>>> Clone()
		{
			// ToList copies the entries into a new list; since they are values, later changes to
			// either list do not reach the other.
			return new NullableUInt16ListDynamicData
			{
				Value = Value == null ? null : Value.ToList()
			};
		}
	}
}
