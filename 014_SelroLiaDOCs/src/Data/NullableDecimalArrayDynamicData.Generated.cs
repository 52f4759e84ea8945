/*
 * Wraps an array of nullable decimals as dynamic data that reports type Decimal and structure
 * NullableArray. Null entries are allowed, and the wrapper counts as null only when the array
 * reference is null. The constructor is private, so outside code gets instances through Create.
 * The array is shared with the caller until it is cloned.
 */
using System;

using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableDecimalArrayDynamicData : ArrayDynamicData<Decimal?>
	{
		private NullableDecimalArrayDynamicData()
		{ }

		public static NullableDecimalArrayDynamicData Create(Decimal?[] value)
		{
			// Only a null array fails the type test, so Create(null) returns null. An array with
			// null entries still gets a wrapper.
			return value is Decimal?[] ? new NullableDecimalArrayDynamicData { Value = value } : null;
		}

		#region Общие свойства

		public override DynamicDataType Type => DynamicDataType.Decimal;

		public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableArray;

		#endregion
		#region Реализация

		/// <summary>
		/// EmitDefaultValue = false leaves a null array out of the serialized data.
		/// </summary>
		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Decimal?[] Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override Decimal?[] GetValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(Decimal?[] value) => Value = value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull() => Value == null;

		/// <summary>
		/// Array.Clone copies each decimal? value, empty ones included, so the clone's array is
		/// fully independent. A null Value stays null.
		/// </summary>
		public sealed override DynamicData<Decimal?[]> Clone() => new NullableDecimalArrayDynamicData { Value = (Decimal?[])Value?.Clone() };

		#endregion
	}
}
