/*
 * Wraps an array of nullable DateTime values as dynamic data that reports type DateTime and
 * structure NullableArray. Entries may be null, but the wrapper counts as null only when the array
 * reference is null. The constructor is private, so outside code gets instances through Create.
 * The caller's array is kept by reference, not copied.
 */
using System;

using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableDateTimeArrayDynamicData : ArrayDynamicData<DateTime?>
	{
		private NullableDateTimeArrayDynamicData()
		{ }

		public static NullableDateTimeArrayDynamicData Create(DateTime?[] value)
		{
			// The type test is false only for a null array, so Create(null) returns null.
			return value is DateTime?[] ? new NullableDateTimeArrayDynamicData { Value = value } : null;
		}

		#region Общие свойства

		public override DynamicDataType Type => DynamicDataType.DateTime;

		public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableArray;

		#endregion
		#region Реализация

		/// <summary>
		/// EmitDefaultValue = false leaves a null array out of the serialized data.
		/// </summary>
		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual DateTime?[] Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override DateTime?[] GetValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(DateTime?[] value) => Value = value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull() => Value == null;

		/// <summary>
		/// Array.Clone copies each DateTime? value, empty ones included. Since these are value
		/// types, the clone shares nothing with this array. A null Value stays null.
		/// </summary>
		public sealed override DynamicData<DateTime?[]> Clone() => new NullableDateTimeArrayDynamicData { Value = (DateTime?[])Value?.Clone() };

		#endregion
	}
}
