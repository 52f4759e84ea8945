/*
 * Wraps a DateTime array as dynamic data that reports type DateTime and structure Array. The
 * constructor is private, so outside code gets instances through Create. The array is stored and
 * returned by reference, and only Clone makes an independent copy.
 */
using System;

using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class DateTimeArrayDynamicData : ArrayDynamicData<DateTime>
	{
		private DateTimeArrayDynamicData()
		{ }

		public static DateTimeArrayDynamicData Create(DateTime[] value)
		{
			// The type test is true only for a non-null array, so passing null yields null rather
			// than a wrapper.
			return value is DateTime[] ? new DateTimeArrayDynamicData { Value = value } : null;
		}

		#region Общие свойства

		public override DynamicDataType Type => DynamicDataType.DateTime;

		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Array;

		#endregion
		#region Реализация

		/// <summary>
		/// EmitDefaultValue = false leaves a null array out of the serialized data.
		/// </summary>
		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual DateTime[] Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override DateTime[] GetValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(DateTime[] value) => Value = value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull() => Value == null;

		/// <summary>
		/// DateTime is a value type, so the element-wise copy from Array.Clone is fully independent
		/// of this array. A null Value stays null in the clone.
		/// </summary>
		public sealed override DynamicData<DateTime[]> Clone() => new DateTimeArrayDynamicData { Value = (DateTime[])Value?.Clone() };

		#endregion
	}
}
