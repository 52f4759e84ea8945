/*
 * Wraps a List<UInt32?> as dynamic data with element type UInt32 and structure NullableList,
 * serialized through DataContract with a null list left out. The constructor is private, so code
 * outside the class gets instances from Create. Create returns null for a null list instead of a
 * wrapper, so callers check its result, while an empty list is wrapped. GetValue and
 * GetWrappedValue return the stored list itself, so edits through them change this instance; Clone
 * is the way to get a separate list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    /// <summary>
    /// Целочисленный тип данных из диапазона [0; 4 294 967 295], значения которого могут содержать NULL.
    /// </summary>
    [DataContract]
    public class NullableUInt32ListDynamicData : ListDynamicData<UInt32?>
    {
        private NullableUInt32ListDynamicData()
            : base()
        { }

        public static NullableUInt32ListDynamicData Create(List<UInt32?> value)
        {
            if (value == null)
            {
                return null;
            }

            return new NullableUInt32ListDynamicData
            {
                Value = value
            };
        }

        /// <summary>
        /// Тип элемента списка динамических данных.
        /// </summary>
        public override DynamicDataType Type => DynamicDataType.UInt32;

        /// <summary>
        /// Структура списка динамических данных.
        /// </summary>
        public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableList;

        /// <summary>
        /// Значение.
        /// </summary>
        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual List<UInt32?> Value { get; set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override Object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override List<UInt32?> GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(List<UInt32?> value)
        {
            Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            // True only when the list itself is null; a list holding only null elements is not
            // null.
            return Value == null;
        }

        public sealed override DynamicData<List<UInt32?>> Clone()
        {
            // ToList makes a new list, and since UInt32? elements are values, the clone shares
            // nothing with the original; a null list stays null.
            return new NullableUInt32ListDynamicData
            {
                Value = Value?.ToList()
            };
        }
    }
}
