/*
 * Wraps an optional Int16 for data-contract use. Create returns null for an empty input, and
 * UnwrapNullable turns a held value into the plain Int16 wrapper.
 */
using System;

using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableInt16DynamicData : DynamicData<Int16?>
	{
		private NullableInt16DynamicData()
		{
		}

		public static NullableInt16DynamicData Create(Int16? value)
		{
			return !value.HasValue ? null : new NullableInt16DynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Int16? Value { get; set; }

		/// <summary>
		/// Boxing an Int16? gives a null reference when it is empty and a boxed Int16 otherwise,
		/// never a boxed nullable.
		/// </summary>
		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Int16? GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(Int16? value)
		{
			Value = value;
		}

		public sealed override DynamicData<Int16?> Clone()
		{
			return new NullableInt16DynamicData { Value = Value };
		}

		/// <summary>
		/// For example, Value 7 gives an Int16DynamicData holding 7. An empty Value, which
		/// SetValue(null) can leave behind, gives null.
		/// </summary>
		public sealed override DynamicData UnwrapNullable()
		{
			return !Value.HasValue ? null : Int16DynamicData.Create(Value.Value);
		}
	}
}
