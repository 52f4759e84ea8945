/*
 * Wraps a List<char> as dynamic data that reports type Char and structure List. The constructor is
 * private, so outside code gets instances through Create. The wrapper holds the caller's list by
 * reference, so edits made to that list through either side show up in both.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class CharListDynamicData : ListDynamicData<Char>
	{
		private CharListDynamicData()
		{ }

		public static CharListDynamicData Create(List<Char> value)
		{
			// A null list fails the type test, so Create returns null for it and never builds an
			// empty wrapper.
			return value is List<Char> ? new CharListDynamicData { Value = value } : null;
		}

		#region Общие свойства

		public override DynamicDataType Type => DynamicDataType.Char;

		public override DynamicDataStructureType StructureType => DynamicDataStructureType.List;

		#endregion
		#region Реализация

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<Char> Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override List<Char> GetValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(List<Char> value) => Value = value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull() => Value == null;

		/// <summary>
		/// ToList builds a new list with the same chars, so adding or removing items in the clone
		/// does not change this instance. A null Value gives a clone that also holds null.
		/// </summary>
		public sealed override DynamicData<List<Char>> Clone() => new CharListDynamicData { Value = Value?.ToList() };

		#endregion
	}
}
