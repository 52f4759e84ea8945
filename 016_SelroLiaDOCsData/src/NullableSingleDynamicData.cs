/*
 * Wraps an optional Single as a data-contract value. Create gives null for no value, and
 * UnwrapNullable yields a SingleDynamicData when a value is present.
 */
using System;

using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableSingleDynamicData : DynamicData<Single?>
	{
		private NullableSingleDynamicData()
		{
		}

		public static NullableSingleDynamicData Create(Single? value)
		{
			return !value.HasValue ? null : new NullableSingleDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Single? Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			// Boxing an empty Single? gives a null reference. A present one boxes as a plain
			// Single.
			return Value;
		}

		public sealed override Single? GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(Single? value)
		{
			Value = value;
		}

		public sealed override DynamicData<Single?> Clone()
		{
			return new NullableSingleDynamicData { Value = Value };
		}

		public sealed override DynamicData UnwrapNullable()
		{
			// For example, Value 2.5 gives a SingleDynamicData holding 2.5. An empty Value,
			// possible after SetValue(null), gives null.
			return !Value.HasValue ? null : SingleDynamicData.Create(Value.Value);
		}
	}
}
