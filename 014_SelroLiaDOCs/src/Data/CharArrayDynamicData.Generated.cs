/*
 * Wraps a char array as dynamic data that reports type Char and structure Array, and returns it
 * either typed or as a plain object. The constructor is private, so outside code gets instances
 * through Create. The wrapper keeps the caller's array itself, so later edits to that array show
 * through GetValue.
 */
using System;

using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class CharArrayDynamicData : ArrayDynamicData<Char>
	{
		private CharArrayDynamicData()
		{ }

		public static CharArrayDynamicData Create(Char[] value)
		{
			// The type test passes only for a non-null array, so Create(null) returns null instead
			// of a wrapper around nothing.
			return value is Char[] ? new CharArrayDynamicData { Value = value } : null;
		}

		#region Общие свойства

		public override DynamicDataType Type => DynamicDataType.Char;

		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Array;

		#endregion
		#region Реализация

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Char[] Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override Char[] GetValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(Char[] value) => Value = value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull() => Value == null;

		/// <summary>
		/// Array.Clone copies every char, and chars are values, so the copy shares no storage with
		/// this instance. A null Value gives a clone that also holds null.
		/// </summary>
		public sealed override DynamicData<Char[]> Clone() => new CharArrayDynamicData { Value = (Char[])Value?.Clone() };

		#endregion
	}
}
