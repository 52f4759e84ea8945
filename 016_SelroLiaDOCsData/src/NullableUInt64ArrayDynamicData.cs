/*
 * Wraps an array of nullable unsigned 64-bit values as DynamicData. Create returns null for a null
 * array instead of a wrapper. GetValue and SetValue share the array itself, while Clone gives the
 * copy a separate array.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class NullableUInt64ArrayDynamicData : ArrayDynamicData<ulong?>
    {
        private NullableUInt64ArrayDynamicData()
        {
            // for serialization/deserialization
        }
        public static NullableUInt64ArrayDynamicData Create(ulong?[] value)
        {
            if (value != null)
            {
                return new NullableUInt64ArrayDynamicData { Value = value };
            }
            return null;
        }

        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual ulong?[] Value { get; set; }

        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        public sealed override ulong?[] GetValue()
        {
            return Value;
        }

        public sealed override void SetValue(ulong?[] value)
        {
            Value = value;
        }

        public sealed override DynamicData<ulong?[]> Clone()
        {
            // Array.Clone copies the array shallowly. The elements are value types, though, so the
            // new array is fully independent, and a null Value stays null.
            return new NullableUInt64ArrayDynamicData
            {
                Value = (ulong?[])Value?.Clone()
            };
        }
    }
}
