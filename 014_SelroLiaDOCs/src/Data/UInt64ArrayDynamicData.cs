/*
 * Wraps a UInt64[] as dynamic data with element type UInt64 and structure Array, whose elements
 * cannot be null. It is serialized through DataContract with a null array left out. The
 * constructor is private, so code outside the class gets instances from Create, which returns null
 * for a null array but wraps an empty one. GetValue and GetWrappedValue return the stored array
 * itself, so writes through them reach this instance.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    /// <summary>
    /// Целочисленный тип данных из диапазона [0; 18 446 744 073 709 551 615].
    /// </summary>
    [DataContract]
    public class UInt64ArrayDynamicData : ArrayDynamicData<UInt64>
    {
        private UInt64ArrayDynamicData()
            : base()
        { }

        public static UInt64ArrayDynamicData Create(UInt64[] value)
        {
            if (value == null)
            {
                return null;
            }

            return new UInt64ArrayDynamicData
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
        public override DynamicDataStructureType StructureType => DynamicDataStructureType.Array;

        /// <summary>
        /// Значение.
        /// </summary>
        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual UInt64[] Value { get; set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override Object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override UInt64[] GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(UInt64[] value)
        {
            Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            // True only when the array reference is null; an empty array is not null.
            return Value == null;
        }

        public sealed override DynamicData<UInt64[]> Clone()
        {
            // Array.Clone copies the UInt64 values into a new array, so the copy is independent; a
            // null array stays null.
            return new UInt64ArrayDynamicData
            {
                Value = (UInt64[])Value?.Clone()
            };
        }
    }
}
