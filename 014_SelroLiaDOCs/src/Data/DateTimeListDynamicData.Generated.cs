/*
 * Wraps a List<DateTime> as dynamic data that reports type DateTime and structure List. The
 * constructor is private, so outside code gets instances through Create. The list is kept by
 * reference, so changes made through GetValue or by the caller also change this wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class DateTimeListDynamicData : ListDynamicData<DateTime>
	{
		private DateTimeListDynamicData()
		{ }

		public static DateTimeListDynamicData Create(List<DateTime> value)
		{
			// A null list fails the type test, so Create returns null for it.
			return value is List<DateTime> ? new DateTimeListDynamicData { Value = value } : null;
		}

		#region Общие свойства

		public override DynamicDataType Type => DynamicDataType.DateTime;

		public override DynamicDataStructureType StructureType => DynamicDataStructureType.List;

		#endregion
		#region Реализация

		/// <summary>
		/// EmitDefaultValue = false means a null list is left out of the serialized data.
		/// </summary>
		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<DateTime> Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override List<DateTime> GetValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(List<DateTime> value) => Value = value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull() => Value == null;

		/// <summary>
		/// ToList copies the items into a new list, and DateTime is a value type, so the clone is
		/// independent. A null Value gives a clone holding null.
		/// </summary>
		public sealed override DynamicData<List<DateTime>> Clone() => new DateTimeListDynamicData { Value = Value?.ToList() };

		#endregion
	}
}
