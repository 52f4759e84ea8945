/*
 * Wraps a single Int32 as a data-contract value with get, set, clone and culture-independent text
 * output.
 */
using System;
using System.Globalization;

using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class Int32DynamicData : DynamicData<Int32>
	{
		private Int32DynamicData()
		{
		}

		public static Int32DynamicData Create(Int32 value)
		{
			return new Int32DynamicData { Value = value };
		}

		/// <summary>
		/// EmitDefaultValue false means a stored 0 is not written. A reader that finds the member
		/// missing keeps Value at 0.
		/// </summary>
		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Int32 Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Int32 GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(Int32 value)
		{
			Value = value;
		}

		public sealed override DynamicData<Int32> Clone()
		{
			return new Int32DynamicData { Value = Value };
		}

		/// <summary>
		/// Formatting with the invariant culture always gives the same digits and minus sign. For
		/// example, -1234 becomes "-1234" whatever the current culture is.
		/// </summary>
		public sealed override string GetString()
		{
			return Value.ToString(CultureInfo.InvariantCulture);
		}
	}
}
