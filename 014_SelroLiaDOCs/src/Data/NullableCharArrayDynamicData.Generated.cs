/*
 * Wraps an array of nullable chars as dynamic data that reports type Char and structure
 * NullableArray. The array itself may hold null entries, but the wrapper counts as null only when
 * the array reference is null. The constructor is private, so outside code gets instances through
 * Create.
 */
using System;

using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableCharArrayDynamicData : ArrayDynamicData<Char?>
	{
		private NullableCharArrayDynamicData()
		{ }

		public static NullableCharArrayDynamicData Create(Char?[] value)
		{
			// Only a null array fails the type test, so Create(null) returns null. An array that
			// holds null entries still gets a wrapper.
			return value is Char?[] ? new NullableCharArrayDynamicData { Value = value } : null;
		}

		#region Общие свойства

		public override DynamicDataType Type => DynamicDataType.Char;

		public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableArray;

		#endregion
		#region Реализация

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Char?[] Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override Char?[] GetValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(Char?[] value) => Value = value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull() => Value == null;

		/// <summary>
		/// Array.Clone copies each char? value, null entries included, so the clone's array is
		/// independent of this one. A null Value stays null.
		/// </summary>
		public sealed override DynamicData<Char?[]> Clone() => new NullableCharArrayDynamicData { Value = (Char?[])Value?.Clone() };

		#endregion
	}
}
