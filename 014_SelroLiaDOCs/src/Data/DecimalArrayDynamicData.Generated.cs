/*
 * Wraps a decimal array as dynamic data that reports type Decimal and structure Array. The
 * constructor is private, so outside code gets instances through Create. The caller's array is
 * kept by reference, and only Clone makes an independent copy.
 */
using System;

using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class DecimalArrayDynamicData : ArrayDynamicData<Decimal>
	{
		private DecimalArrayDynamicData()
		{ }

		public static DecimalArrayDynamicData Create(Decimal[] value)
		{
			// The type test is true only for a non-null array, so Create(null) returns null.
			return value is Decimal[] ? new DecimalArrayDynamicData { Value = value } : null;
		}

		#region Общие свойства

		public override DynamicDataType Type => DynamicDataType.Decimal;

		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Array;

		#endregion
		#region Реализация

		/// <summary>
		/// EmitDefaultValue = false leaves a null array out of the serialized data.
		/// </summary>
		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Decimal[] Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override Decimal[] GetValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(Decimal[] value) => Value = value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull() => Value == null;

		/// <summary>
		/// Array.Clone copies each decimal, and decimals are values, so the clone shares nothing
		/// with this instance. A null Value stays null.
		/// </summary>
		public sealed override DynamicData<Decimal[]> Clone() => new DecimalArrayDynamicData { Value = (Decimal[])Value?.Clone() };

		#endregion
	}
}
