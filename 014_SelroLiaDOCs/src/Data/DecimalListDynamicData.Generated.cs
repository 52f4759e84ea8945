/*
 * Wraps a List<decimal> as dynamic data that reports type Decimal and structure List. The
 * constructor is private, so outside code gets instances through Create. The wrapper holds the
 * caller's list by reference, so edits to that list show through GetValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class DecimalListDynamicData : ListDynamicData<Decimal>
	{
		private DecimalListDynamicData()
		{ }

		public static DecimalListDynamicData Create(List<Decimal> value)
		{
			// A null list fails the type test, so Create returns null instead of a wrapper.
			return value is List<Decimal> ? new DecimalListDynamicData { Value = value } : null;
		}

		#region Общие свойства

		public override DynamicDataType Type => DynamicDataType.Decimal;

		public override DynamicDataStructureType StructureType => DynamicDataStructureType.List;

		#endregion
		#region Реализация

		/// <summary>
		/// EmitDefaultValue = false means a null list is not written when serialized.
		/// </summary>
		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<Decimal> Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override List<Decimal> GetValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(List<Decimal> value) => Value = value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull() => Value == null;

		/// <summary>
		/// ToList copies the decimals into a new list, so changes to the clone's list do not reach
		/// this instance. A null Value gives a clone holding null.
		/// </summary>
		public sealed override DynamicData<List<Decimal>> Clone() => new DecimalListDynamicData { Value = Value?.ToList() };

		#endregion
	}
}
