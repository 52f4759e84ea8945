/*
 * Wraps a List<Decimal> as a serializable list value. Create gives null for a null list and
 * otherwise stores the caller's list itself, not a copy, so later edits to that list show through.
 * The get, set and untyped accessors all read or replace the one serialized Value property.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;

	[DataContract]
	public class DecimalListDynamicData : ListDynamicData<Decimal>
	{
		private DecimalListDynamicData()
		{
		}

		public static DecimalListDynamicData Create(List<Decimal> value)
		{
			return value != null ? new DecimalListDynamicData { Value = value } : null;
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<Decimal> Value { get; set; } = null;

		#region DynamicData<List<Decimal>> Members.

		public sealed override object GetWrappedValue()
		{
			return this.Value;
		}

		public sealed override List<Decimal> GetValue()
		{
			return this.Value;
		}

		public sealed override void SetValue(List<Decimal> value)
		{
			this.Value = value;
		}

		public sealed override DynamicData<List<Decimal>> Clone()
		{
			// ToList gives the clone its own list, so adding or removing items on either side
			// leaves the other unchanged.
			return new DecimalListDynamicData { Value = this.Value?.ToList() };
		}

		#endregion DynamicData<List<Decimal>> Members.
	}
}
