/*
 * Wraps a List<Double?> as a serializable list value. Create refuses only a null list; null
 * entries are kept, and the caller's list is stored without copying. The accessors read and
 * replace the single serialized Value property.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;

	[DataContract]
	public class NullableDoubleListDynamicData : ListDynamicData<Double?>
	{
		private NullableDoubleListDynamicData()
		{
		}

		public static NullableDoubleListDynamicData Create(List<Double?> value)
		{
			return value != null ? new NullableDoubleListDynamicData { Value = value } : null;
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<Double?> Value { get; set; } = null;

		#region DynamicData<List<Double?>> Members.

		public sealed override object GetWrappedValue()
		{
			return this.Value;
		}

		public sealed override List<Double?> GetValue()
		{
			return this.Value;
		}

		public sealed override void SetValue(List<Double?> value)
		{
			this.Value = value;
		}

		public sealed override DynamicData<List<Double?>> Clone()
		{
			// ToList gives the clone its own list with the same items, null entries included, so
			// adding or removing items on one list leaves the other alone.
			return new NullableDoubleListDynamicData { Value = this.Value?.ToList() };
		}

		#endregion DynamicData<List<Double?>> Members.
	}
}
