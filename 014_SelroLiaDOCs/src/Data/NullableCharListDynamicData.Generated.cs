/*
 * Wraps a List<char?> as dynamic data that reports type Char and structure NullableList. Items in
 * the list may be null, but IsNull checks only whether the list reference is null. The constructor
 * is private, so outside code gets instances through Create. The list is stored by reference, so
 * the caller and the wrapper share it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableCharListDynamicData : ListDynamicData<Char?>
	{
		private NullableCharListDynamicData()
		{ }

		public static NullableCharListDynamicData Create(List<Char?> value)
		{
			// Only a null list fails the type test. A list with null items still gets a wrapper.
			return value is List<Char?> ? new NullableCharListDynamicData { Value = value } : null;
		}

		#region Общие свойства

		public override DynamicDataType Type => DynamicDataType.Char;

		public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableList;

		#endregion
		#region Реализация

		/// <summary>
		/// EmitDefaultValue = false leaves a null list out of the serialized data.
		/// </summary>
		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<Char?> Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override List<Char?> GetValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(List<Char?> value) => Value = value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull() => Value == null;

		/// <summary>
		/// ToList copies every char? item, nulls included, into a new list, so the clone is
		/// independent. A null Value gives a clone holding null.
		/// </summary>
		public sealed override DynamicData<List<Char?>> Clone() => new NullableCharListDynamicData { Value = Value?.ToList() };

		#endregion
	}
}
