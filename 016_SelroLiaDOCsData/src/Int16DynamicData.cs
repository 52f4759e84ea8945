/*
 * Wraps one Int16 in a data-contract object. The value can be read, replaced, cloned or written
 * out as invariant-culture text.
 */
using System;
using System.Globalization;

using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class Int16DynamicData : DynamicData<Int16>
	{
		private Int16DynamicData()
		{
		}

		public static Int16DynamicData Create(Int16 value)
		{
			return new Int16DynamicData { Value = value };
		}

		/// <summary>
		/// Because EmitDefaultValue is false, a value of 0 is left out of the serialized output.
		/// Reading such data back leaves Value at its default of 0.
		/// </summary>
		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Int16 Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Int16 GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(Int16 value)
		{
			Value = value;
		}

		public sealed override DynamicData<Int16> Clone()
		{
			return new Int16DynamicData { Value = Value };
		}

		/// <summary>
		/// The invariant culture keeps the text the same on every machine. For example, -300
		/// becomes "-300".
		/// </summary>
		public sealed override string GetString()
		{
			return Value.ToString(CultureInfo.InvariantCulture);
		}
	}
}
