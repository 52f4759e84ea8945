/*
 * Wraps a single DateTime as dynamic data that reports type DateTime and structure Simple, and
 * turns it into text with the invariant culture. DateTime is a value type, so an instance always
 * holds a value and never reports itself as null. Setters and Clone copy the value itself, so no
 * two instances share state.
 */
using System;
using System.Globalization;

using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class DateTimeDynamicData : DynamicData<DateTime>
	{
		private DateTimeDynamicData()
		{ }

		public static DateTimeDynamicData Create(DateTime value)
		{
			// No null check is needed: every DateTime, including the default, yields a wrapper.
			return new DateTimeDynamicData { Value = value };
		}

		#region Общие свойства

		public override DynamicDataType Type => DynamicDataType.DateTime;

		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Simple;

		#endregion
		#region Реализация

		/// <summary>
		/// With EmitDefaultValue = false, a Value equal to the default DateTime is left out of the
		/// serialized output.
		/// </summary>
		[DataMember(Order = 200, EmitDefaultValue = false)]
		public virtual DateTime Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override DateTime GetValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(DateTime value) => Value = value;

		/// <summary>
		/// Always false, because a DateTime cannot hold null.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull() => false;

		public sealed override DynamicData<DateTime> Clone() => new DateTimeDynamicData { Value = Value };

		#endregion
		#region Работа со строковым представлением

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override string GetString()
		{
			// The invariant culture makes the text independent of the current thread culture, so
			// the same value gives the same string on every machine.
			return Value.ToString(CultureInfo.InvariantCulture);
		}

		#endregion
	}
}
