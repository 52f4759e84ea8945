/*
 * Wraps an optional Int32 as a data-contract value. Create gives null for no value, and
 * UnwrapNullable converts a present value to an Int32DynamicData.
 */
using System;

using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableInt32DynamicData : DynamicData<Int32?>
	{
		private NullableInt32DynamicData()
		{
		}

		public static NullableInt32DynamicData Create(Int32? value)
		{
			return !value.HasValue ? null : new NullableInt32DynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Int32? Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			// An empty Int32? boxes to a null reference, and a present one to a boxed Int32, so
			// callers never see a boxed nullable.
			return Value;
		}

		public sealed override Int32? GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(Int32? value)
		{
			Value = value;
		}

		public sealed override DynamicData<Int32?> Clone()
		{
			return new NullableInt32DynamicData { Value = Value };
		}

		public sealed override DynamicData UnwrapNullable()
		{
			// For example, Value 42 gives an Int32DynamicData holding 42. If Value was cleared
			// through SetValue(null), the result is null.
			return !Value.HasValue ? null : Int32DynamicData.Create(Value.Value);
		}
	}
}
