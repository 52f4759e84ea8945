/*
 * Wraps a single Single value as a data-contract object that can be read, replaced, cloned and
 * written as invariant-culture text.
 */
using System;
using System.Globalization;

using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class SingleDynamicData : DynamicData<Single>
	{
		private SingleDynamicData()
		{
		}

		public static SingleDynamicData Create(Single value)
		{
			return new SingleDynamicData { Value = value };
		}

		/// <summary>
		/// With EmitDefaultValue false, a stored 0 is not written, and a reader that finds the
		/// member missing keeps Value at 0.
		/// </summary>
		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Single Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Single GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(Single value)
		{
			Value = value;
		}

		public sealed override DynamicData<Single> Clone()
		{
			return new SingleDynamicData { Value = Value };
		}

		public sealed override string GetString()
		{
			// The invariant culture always uses a period as the decimal mark. For example, 1.5
			// becomes "1.5" rather than "1,5".
			return Value.ToString(CultureInfo.InvariantCulture);
		}
	}
}
