/*
 * Wraps an optional Int64 for data-contract use. Create returns null when no value is given, and
 * UnwrapNullable yields the plain Int64 wrapper for a held value.
 */
using System;

using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableInt64DynamicData : DynamicData<Int64?>
	{
		private NullableInt64DynamicData()
		{
		}

		public static NullableInt64DynamicData Create(Int64? value)
		{
			return !value.HasValue ? null : new NullableInt64DynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Int64? Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			// Boxing gives null for an empty Int64? and a boxed Int64 otherwise.
			return Value;
		}

		public sealed override Int64? GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(Int64? value)
		{
			Value = value;
		}

		public sealed override DynamicData<Int64?> Clone()
		{
			return new NullableInt64DynamicData { Value = Value };
		}

		public sealed override DynamicData UnwrapNullable()
		{
			// For example, Value -1 gives an Int64DynamicData holding -1. An empty Value, possible
			// after SetValue(null), gives null.
			return !Value.HasValue ? null : Int64DynamicData.Create(Value.Value);
		}
	}
}
