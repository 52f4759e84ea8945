/*
 * Wraps a List<DateTime?> as dynamic data that reports type DateTime and structure NullableList.
 * Items may be null, but IsNull looks only at whether the list reference is null. The constructor
 * is private, so outside code gets instances through Create. The list is kept by reference, so
 * changes made by the caller show through GetValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableDateTimeListDynamicData : ListDynamicData<DateTime?>
	{
		private NullableDateTimeListDynamicData()
		{ }

		public static NullableDateTimeListDynamicData Create(List<DateTime?> value)
		{
			// Only a null list fails the type test, so Create(null) returns null. A list whose
			// items are all null still gets a wrapper.
			return value is List<DateTime?> ? new NullableDateTimeListDynamicData { Value = value } : null;
		}

		#region Общие свойства

		public override DynamicDataType Type => DynamicDataType.DateTime;

		public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableList;

		#endregion
		#region Реализация

		/// <summary>
		/// EmitDefaultValue = false means a null list is left out of the serialized data.
		/// </summary>
		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<DateTime?> Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override List<DateTime?> GetValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(List<DateTime?> value) => Value = value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull() => Value == null;

		/// <summary>
		/// ToList copies every DateTime? item, nulls included, into a new list, so the clone is
		/// independent. A null Value gives a clone holding null.
		/// </summary>
		public sealed override DynamicData<List<DateTime?>> Clone() => new NullableDateTimeListDynamicData { Value = Value?.ToList() };

		#endregion
	}
}
