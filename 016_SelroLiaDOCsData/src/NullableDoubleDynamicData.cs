/*
 * Wraps a Double? as a serializable scalar. Create never builds a wrapper around null, though
 * SetValue(null) can still empty one. UnwrapNullable converts it into a plain DoubleDynamicData.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Runtime.Serialization;

	[DataContract]
	public class NullableDoubleDynamicData : DynamicData<Double?>
	{
		private NullableDoubleDynamicData()
		{
		}

		public static NullableDoubleDynamicData Create(Double? value)
		{
			return value != null ? new NullableDoubleDynamicData { Value = value } : null;
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Double? Value { get; set; } = null;

		#region DynamicData<Double?> Members.

		public sealed override object GetWrappedValue()
		{
			return this.Value;
		}

		public sealed override Double? GetValue()
		{
			return this.Value;
		}

		public sealed override void SetValue(Double? value)
		{
			this.Value = value;
		}

		public sealed override DynamicData<Double?> Clone()
		{
			return new NullableDoubleDynamicData { Value = this.Value };
		}

		public sealed override DynamicData UnwrapNullable()
		{
			// Example: a wrapper holding 2.5 returns a new DoubleDynamicData holding 2.5, while
			// one whose Value was set to null returns null rather than a wrapper.
			return this.Value != null ? DoubleDynamicData.Create(this.Value.Value) : null;
		}

		#endregion DynamicData<Double?> Members.
	}
}
