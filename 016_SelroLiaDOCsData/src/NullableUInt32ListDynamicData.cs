/*
 * Wraps a list of nullable 32-bit unsigned integers as a data-contract object. Create returns null
 * for a null list, GetValue and SetValue share the Value property, and Clone produces a wrapper
 * over a copied list.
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
	public class NullableUInt32ListDynamicData : ListDynamicData<Nullable<UInt32>>
	{
		private NullableUInt32ListDynamicData()
		{
		}

		
		public static NullableUInt32ListDynamicData Create(List<Nullable<UInt32>> value)
		{
			return value == null ? null : new NullableUInt32ListDynamicData { Value = value };
		}

		/// <summary>
		/// EmitDefaultValue false omits a null list from the serialized output, and Order 300 sets
		/// the member's place in it.
		/// </summary>
		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<Nullable<UInt32>> Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override List<Nullable<UInt32>> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(List<Nullable<UInt32>> value)
		{
			Value = value;
		}

		public sealed override DynamicData<List<Nullable<UInt32>>> Clone()
		{
			return new NullableUInt32ListDynamicData
			{
				Value = Value == null ? null : Value.ToList()
			};
		}
	}
}
