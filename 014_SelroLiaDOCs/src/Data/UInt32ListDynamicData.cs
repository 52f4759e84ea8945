/*
 * Wraps a List<UInt32> as dynamic data with element type UInt32 and structure List, whose
 * elements, unlike the NullableList variant, cannot be null. It is serialized through DataContract
 * with a null list left out. The constructor is private, so code outside the class gets instances
 * from Create, which returns null for a null list but wraps an empty one. GetValue and
 * GetWrappedValue hand out the stored list itself, so edits through them change this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    #region UInt32

    /// <summary>
    /// Целочисленный тип данных из диапазона [0; 4 294 967 295].
    /// </summary>
    [DataContract]
    public class UInt32ListDynamicData : ListDynamicData<UInt32>
    {
        private UInt32ListDynamicData()
            : base()
        { }

        public static UInt32ListDynamicData Create(List<UInt32> value)
        {
            if (value == null)
            {
                return null;
            }

            return new UInt32ListDynamicData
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
        public override DynamicDataStructureType StructureType => DynamicDataStructureType.List;

        /// <summary>
        /// Значение.
        /// </summary>
        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual List<UInt32> Value { get; set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override Object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override List<UInt32> GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(List<UInt32> value)
        {
            Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            // True only when the list reference is null; an empty list is not null.
            return Value == null;
        }

        public sealed override DynamicData<List<UInt32>> Clone()
        {
            // ToList makes a new list of the UInt32 values, so changes to the clone do not reach
            // the original; a null list stays null.
            return new UInt32ListDynamicData
            {
                Value = Value?.ToList()
            };
        }
    }

    #endregion
}
