/*
 * Holds one UInt64? as dynamic data with type UInt64 and structure Nullable, serialized through
 * DataContract with a null Value not written. The constructor is private, so code outside the
 * class uses Create. Create returns null for a null input, so a wrapper it returns starts with a
 * number, though SetValue(null) can clear it later. UnwrapNullable converts the held number to the
 * non-nullable UInt64DynamicData.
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
    public class NullableUInt64DynamicData : DynamicData<UInt64?>
    {
        private NullableUInt64DynamicData()
            : base()
        { }

        public static NullableUInt64DynamicData Create(UInt64? value)
        {
            if (value == null)
            {
                return null;
            }

            return new NullableUInt64DynamicData
            {
                Value = value
            };
        }

        /// <summary>
        /// Тип динамических данных.
        /// </summary>
        public override DynamicDataType Type => DynamicDataType.UInt64;

        /// <summary>
        /// Структура хранения динамических данных.
        /// </summary>
        public override DynamicDataStructureType StructureType => DynamicDataStructureType.Nullable;

        /// <summary>
        /// Значение.
        /// </summary>
        [DataMember(Order = 200, EmitDefaultValue = false)]
        public virtual UInt64? Value { get; set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override Object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override UInt64? GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(UInt64? value)
        {
            Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return Value == null;
        }

        public sealed override DynamicData<UInt64?> Clone()
        {
            // Value is a nullable value type, so assigning it copies the number and the clone is
            // independent.
            return new NullableUInt64DynamicData
            {
                Value = Value
            };
        }

        public sealed override DynamicData UnwrapNullable()
        {
            // Returns null when Value is null, otherwise a UInt64DynamicData with the same number,
            // so 5 becomes a UInt64DynamicData holding 5; callers must handle the null result.
            return Value == null ?
                null :
                UInt64DynamicData.Create(Value.Value);
        }
    }
}
