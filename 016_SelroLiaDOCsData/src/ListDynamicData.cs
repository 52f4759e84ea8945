/*
 * Two DynamicData wrappers around lists of unsigned 64-bit values, one with plain elements and one
 * with nullable elements, otherwise identical. Create never wraps a null list and returns null
 * instead; the private constructor is left for serializers. GetValue, SetValue and GetWrappedValue
 * all share the list itself, and only Clone makes a copy.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class UInt64ListDynamicData : ListDynamicData<ulong>
    {
        private UInt64ListDynamicData()
        {
            // for serialization/deserialization
        }
        public static UInt64ListDynamicData Create(List<ulong> value)
        {
            if (value != null)
            {
                // The caller's list is stored, not copied, so later changes to it show through the
                // wrapper.
                return new UInt64ListDynamicData { Value = value };
            }
            return null;
        }

        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual List<ulong> Value { get; set; }

        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        public sealed override List<ulong> GetValue()
        {
            return Value;
        }

        public sealed override void SetValue(List<ulong> value)
        {
            Value = value;
        }

        public sealed override DynamicData<List<ulong>> Clone()
        {
            // ToList gives a new list. Since ulong elements are values, the clone's list is fully
            // independent. A null Value stays null.
            return new UInt64ListDynamicData
            {
                Value = Value?.ToList()
            };
        }
    }

    [DataContract]
    public class NullableUInt64ListDynamicData : ListDynamicData<ulong?>
    {
        private NullableUInt64ListDynamicData()
        {
            // for serialization/deserialization
        }
        public static NullableUInt64ListDynamicData Create(List<ulong?> value)
        {
            if (value != null)
            {
                return new NullableUInt64ListDynamicData { Value = value };
            }
            return null;
        }

        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual List<ulong?> Value { get; set; }

        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        public sealed override List<ulong?> GetValue()
        {
            return Value;
        }

        public sealed override void SetValue(List<ulong?> value)
        {
            Value = value;
        }

        public sealed override DynamicData<List<ulong?>> Clone()
        {
            // Same copy rule as the plain variant: a new list of nullable values, or null when
            // Value is null.
            return new NullableUInt64ListDynamicData
            {
                Value = Value?.ToList()
            };
        }
    }
}
