/*
 * Wraps an optional SByte for data-contract use. Create returns null for an empty input, and
 * UnwrapNullable maps a present value to an SByteDynamicData.
 */
using System;

using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableSByteDynamicData : DynamicData<SByte?>
	{
		private NullableSByteDynamicData()
		{
		}

		public static NullableSByteDynamicData Create(SByte? value)
		{
			return !value.HasValue ? null : new NullableSByteDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual SByte? Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			// An empty SByte? boxes to a null reference, and a present one to a boxed SByte.
			return Value;
		}

		public sealed override SByte? GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(SByte? value)
		{
			Value = value;
		}

		public sealed override DynamicData<SByte?> Clone()
		{
			return new NullableSByteDynamicData { Value = Value };
		}

		public sealed override DynamicData UnwrapNullable()
		{
			// For example, Value -8 gives an SByteDynamicData holding -8. An empty Value, left by
			// SetValue(null), gives null.
			return !Value.HasValue ? null : SByteDynamicData.Create(Value.Value);
		}
	}
}
