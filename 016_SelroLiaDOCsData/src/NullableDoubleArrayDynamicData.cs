/*
 * Wraps a Double?[] as a serializable array value. Create returns null only for a null array, so
 * the array may contain null elements. The typed and untyped accessors all use the single Value
 * property.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Runtime.Serialization;

	[DataContract]
	public class NullableDoubleArrayDynamicData : ArrayDynamicData<Double?>
	{
		private NullableDoubleArrayDynamicData()
		{
		}

		public static NullableDoubleArrayDynamicData Create(Double?[] value)
		{
			return value != null ? new NullableDoubleArrayDynamicData { Value = value } : null;
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Double?[] Value { get; set; } = null;

		#region DynamicData<Double?[]> Members.

		public sealed override object GetWrappedValue()
		{
			return this.Value;
		}

		public sealed override Double?[] GetValue()
		{
			return this.Value;
		}

		public sealed override void SetValue(Double?[] value)
		{
			this.Value = value;
		}

		public sealed override DynamicData<Double?[]> Clone()
		{
			// Array.Clone makes a shallow copy, but Double? is a value type, so each element, null
			// or not, is copied independently.
			return new NullableDoubleArrayDynamicData { Value = (Double?[])this.Value?.Clone() };
		}

		#endregion DynamicData<Double?[]> Members.
	}
}
