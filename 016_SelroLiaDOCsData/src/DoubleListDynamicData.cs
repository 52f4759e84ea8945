/*
 * Wraps a List<Double> as a serializable list value. Create returns null for a null list and
 * otherwise stores the caller's list itself, so later edits to it show through. Every accessor
 * works on the single serialized Value property.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;

	[DataContract]
	public class DoubleListDynamicData : ListDynamicData<Double>
	{
		private DoubleListDynamicData()
		{
		}

		public static DoubleListDynamicData Create(List<Double> value)
		{
			return value != null ? new DoubleListDynamicData { Value = value } : null;
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<Double> Value { get; set; } = null;

		#region DynamicData<List<Double>> Members.

		public sealed override object GetWrappedValue()
		{
			return this.Value;
		}

		public sealed override List<Double> GetValue()
		{
			return this.Value;
		}

		public sealed override void SetValue(List<Double> value)
		{
			this.Value = value;
		}

		public sealed override DynamicData<List<Double>> Clone()
		{
			// ToList gives the clone a separate list, so adding to or removing from the copy
			// leaves the original untouched.
			return new DoubleListDynamicData { Value = this.Value?.ToList() };
		}

		#endregion DynamicData<List<Double>> Members.
	}
}
