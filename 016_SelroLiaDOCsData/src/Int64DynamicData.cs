/*
 * Wraps one Int64 in a data-contract object that can be read, replaced, cloned and turned into
 * invariant-culture text.
 */
using System;
using System.Globalization;

using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class Int64DynamicData : DynamicData<Int64>
	{
		private Int64DynamicData()
		{
		}

		public static Int64DynamicData Create(Int64 value)
		{
			return new Int64DynamicData { Value = value };
		}

		/// <summary>
		/// With EmitDefaultValue false, a value of 0 is omitted when serialized and comes back as
		/// the default 0.
		/// </summary>
		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Int64 Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Int64 GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(Int64 value)
		{
			Value = value;
		}

		public sealed override DynamicData<Int64> Clone()
		{
			return new Int64DynamicData { Value = Value };
		}

		/// <summary>
		/// For example, 9000000000 becomes "9000000000", with no group separators in any culture.
		/// </summary>
		public sealed override string GetString()
		{
			return Value.ToString(CultureInfo.InvariantCulture);
		}
	}
}
