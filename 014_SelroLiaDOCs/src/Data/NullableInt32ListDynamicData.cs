/*
 * Wraps a List<int?> as a serializable dynamic value tagged Int32 with NullableList structure, so
 * items may be null. Create returns null instead of wrapping a null list. The stored list is
 * shared through the accessors, and Clone copies it.
 */
namespace SelroLia.DOCs.Data
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    [DataContract]
    public class NullableInt32ListDynamicData : ListDynamicData<int?>
    {
        private NullableInt32ListDynamicData() { }

        public static NullableInt32ListDynamicData Create(List<int?> value)
        {
            // Null items are allowed in the list; only a null list is turned away.
            if (value != null)
                return new NullableInt32ListDynamicData { Value = value };
            return null;
        }

        public override DynamicDataType Type => DynamicDataType.Int32;

        public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableList;

        /// <summary>
        /// EmitDefaultValue = false drops a null list from serialized output, but keeps lists
        /// holding null items.
        /// </summary>
        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual List<int?> Value { get; set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override List<int?> GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(List<int?> value)
        {
            Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return Value == null;
        }

        /// <summary>
        /// ToList preserves null items and their order, e.g. [null, 4] becomes a separate [null,
        /// 4]; null stays null.
        /// </summary>
        public sealed override DynamicData<List<int?>> Clone()
        {
            return new NullableInt32ListDynamicData { Value = this.Value?.ToList() };
        }
    }
}
