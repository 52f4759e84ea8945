/*
 * Wraps a single decimal as dynamic data that reports type Decimal and structure Simple, and turns
 * it into text with the invariant culture. A decimal is a value type, so an instance always holds
 * a value and IsNull is always false. Clone and SetValue copy the number itself, so instances
 * never share state.
 */
using System;
using System.Globalization;

using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class DecimalDynamicData : DynamicData<Decimal>
	{
		private DecimalDynamicData()
		{ }

		public static DecimalDynamicData Create(Decimal value)
		{
			// Every decimal, zero included, yields a wrapper, so Create never returns null.
			return new DecimalDynamicData { Value = value };
		}

		#region Общие свойства

		public override DynamicDataType Type => DynamicDataType.Decimal;

		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Simple;

		#endregion
		#region Реализация

		/// <summary>
		/// With EmitDefaultValue = false, a Value equal to the default zero is left out of the
		/// serialized output.
		/// </summary>
		[DataMember(Order = 200, EmitDefaultValue = false)]
		public virtual Decimal Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override Decimal GetValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(Decimal value) => Value = value;

		/// <summary>
		/// Always false, because a decimal cannot hold null.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull() => false;

		public sealed override DynamicData<Decimal> Clone() => new DecimalDynamicData { Value = Value };

		#endregion
		#region Работа со строковым представлением

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override string GetString()
		{
			// The invariant culture always uses a dot as the decimal separator: 1234.5m becomes
			// "1234.5", even where the current culture would write "1234,5".
			return Value.ToString(CultureInfo.InvariantCulture);
		}

		#endregion
	}
}
