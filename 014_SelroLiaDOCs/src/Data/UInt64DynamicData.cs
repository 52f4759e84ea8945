/*
 * Holds a single non-nullable UInt64 as dynamic data with type UInt64 and structure Simple;
 * UnwrapNullable of the nullable variant produces this type. Create always returns an instance,
 * since a UInt64 cannot be null, and the private constructor leaves Create as the way in for code
 * outside the class. Because the member uses EmitDefaultValue false, a Value of 0 is not written
 * when serialized.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    #region UInt64

    /// <summary>
    /// Целочисленный тип данных из диапазона [0; 18 446 744 073 709 551 615].
    /// </summary>
    [DataContract]
    public class UInt64DynamicData : DynamicData<UInt64>
    {
        private UInt64DynamicData()
            : base()
        { }

        public static UInt64DynamicData Create(UInt64 value)
        {
            return new UInt64DynamicData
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
        public override DynamicDataStructureType StructureType => DynamicDataStructureType.Simple;

        /// <summary>
        /// Значение.
        /// </summary>
        [DataMember(Order = 200, EmitDefaultValue = false)]
        public virtual UInt64 Value { get; set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override Object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override UInt64 GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(UInt64 value)
        {
            Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            // Always false, because a UInt64 always holds a number, 0 included.
            return false;
        }

        public sealed override DynamicData<UInt64> Clone()
        {
            return new UInt64DynamicData
            {
                Value = Value
            };
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override String GetString()
        {
            // Formatted with the invariant culture so the text does not depend on the current
            // thread's culture; 42 gives "42".
            return Value.ToString(CultureInfo.InvariantCulture);
        }
    }

    #endregion
}
