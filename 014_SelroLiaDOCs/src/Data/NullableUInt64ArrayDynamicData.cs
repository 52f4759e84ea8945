/*
 * Wraps a UInt64?[] as dynamic data with element type UInt64 and structure NullableArray,
 * serialized through DataContract with a null array left out. The constructor is private, so code
 * outside the class gets instances from Create. Create returns null for a null array but wraps an
 * empty one. GetValue and GetWrappedValue return the stored array itself, so writes through them
 * reach this instance; Clone is the way to get a separate array.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    /// <summary>
    /// Целочисленный тип данных из диапазона [0; 18 446 744 073 709 551 615], значения которого могут содержать NULL.
    /// </summary>
    [DataContract]
    public class NullableUInt64ArrayDynamicData : ArrayDynamicData<UInt64?>
    {
        private NullableUInt64ArrayDynamicData()
            : base()
        { }

        public static NullableUInt64ArrayDynamicData Create(UInt64?[] value)
        {
            if (value == null)
            {
                return null;
            }

            return new NullableUInt64ArrayDynamicData
            {
                Value = value
            };
        }

        /// <summary>
        /// Тип элемента массива динамических данных.
        /// </summary>
        public override DynamicDataType Type => DynamicDataType.UInt64;

        /// <summary>
        /// Структура массива динамических данных.
        /// </summary>
        public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableArray;

        /// <summary>
        /// Значение.
        /// </summary>
        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual UInt64?[] Value { get; set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override Object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override UInt64?[] GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(UInt64?[] value)
        {
            Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            // True only when the array reference is null; an array whose elements are all null is
            // not null.
            return Value == null;
        }

        public sealed override DynamicData<UInt64?[]> Clone()
        {
            // Array.Clone copies the elements into a new array, and UInt64? elements are values,
            // so the copy is independent; a null array stays null.
            return new NullableUInt64ArrayDynamicData
            {
                Value = (UInt64?[])Value?.Clone()
            };
        }
    }
}
