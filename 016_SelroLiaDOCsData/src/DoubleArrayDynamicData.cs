/*
 * Wraps a Double[] as a serializable array value. Create returns null for a null array and
 * otherwise keeps the caller's array reference. The typed and untyped accessors share the one
 * Value property.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Runtime.Serialization;
	using System.Xml.Serialization;

	[DataContract]
	public class DoubleArrayDynamicData : ArrayDynamicData<Double>
	{
		private DoubleArrayDynamicData()
		{
		}

		public static DoubleArrayDynamicData Create(Double[] value)
		{
			return value != null ? new DoubleArrayDynamicData { Value = value } : null;
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Double[] Value { get; set; } = null;

		#region DynamicData<Double[]> Members.

		public sealed override object GetWrappedValue()
		{
			return this.Value;
		}

		public sealed override Double[] GetValue()
		{
			return this.Value;
		}

		public sealed override void SetValue(Double[] value)
		{
			this.Value = value;
		}

		public sealed override DynamicData<Double[]> Clone()
		{
			// Array.Clone is shallow, but Double is a value type, so the copy's elements are
			// independent of the original's.
			return new DoubleArrayDynamicData { Value = (Double[])this.Value?.Clone() };
		}

		#endregion DynamicData<Double[]> Members.
	}
}
