/*
 * Wraps a single Double as a serializable scalar. Its accessors and Clone copy the number by
 * value, and GetString formats it without regard to the current culture.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Globalization;
	using System.Runtime.Serialization;

	[DataContract]
	public class DoubleDynamicData : DynamicData<Double>
	{
		private DoubleDynamicData()
		{
		}

		public static DoubleDynamicData Create(Double value)
		{
			return new DoubleDynamicData { Value = value };
		}

		/// <summary>
		/// EmitDefaultValue = false means a Value of 0 is not written out when serialized.
		/// </summary>
		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Double Value { get; set; } = 0;

		#region DynamicData<Double> Members.

		public sealed override object GetWrappedValue()
		{
			return this.Value;
		}

		public sealed override Double GetValue()
		{
			return this.Value;
		}

		public sealed override void SetValue(Double value)
		{
			this.Value = value;
		}

		public sealed override DynamicData<Double> Clone()
		{
			return new DoubleDynamicData { Value = this.Value };
		}

		public sealed override string GetString()
		{
			// InvariantCulture keeps the period as the decimal mark, so 1.5 prints as "1.5" even
			// under a culture that uses "1,5".
			return this.Value.ToString(CultureInfo.InvariantCulture);
		}

		#endregion DynamicData<Double> Members.
	}
}
