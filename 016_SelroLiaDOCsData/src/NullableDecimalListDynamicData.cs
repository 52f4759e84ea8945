/*
 * Wraps a List<Decimal?> as a serializable list value. Create rejects only a null list; null items
 * inside the list are allowed. It stores the caller's list itself, and all accessors share the one
 * serialized Value property.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;

	[DataContract]
	public class NullableDecimalListDynamicData : ListDynamicData<Decimal?>
	{
		private NullableDecimalListDynamicData()
		{
		}

		public static NullableDecimalListDynamicData Create(List<Decimal?> value)
		{
			return value != null ? new NullableDecimalListDynamicData { Value = value } : null;
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<Decimal?> Value { get; set; } = null;

		#region DynamicData<List<Decimal?>> Members.

		public sealed override object GetWrappedValue()
		{
			return this.Value;
		}

		public sealed override List<Decimal?> GetValue()
		{
			return this.Value;
		}

		public sealed override void SetValue(List<Decimal?> value)
		{
			this.Value = value;
		}

		public sealed override DynamicData<List<Decimal?>> Clone()
		{
			// ToList copies the items into a new list, null items included, so structural changes
			// to the copy leave the original list as it was.
			return new NullableDecimalListDynamicData { Value = this.Value?.ToList() };
		}

		#endregion DynamicData<List<Decimal?>> Members.
	}
}
