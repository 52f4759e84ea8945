/*
 * Wraps a List<int> as a serializable dynamic value tagged Int32 with List structure. A null list
 * passed to Create yields null. The getters and setter work on the stored list object itself,
 * while Clone returns a wrapper around a fresh list.
 */
namespace SelroLia.DOCs.Data
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    [DataContract]
    public class Int32ListDynamicData : ListDynamicData<int>
    {
        private Int32ListDynamicData() { }

        public static Int32ListDynamicData Create(List<int> value)
        {
            // The list is held by reference, so the caller and this wrapper see the same items.
            if (value != null)
                return new Int32ListDynamicData { Value = value };
            return null;
        }

        public override DynamicDataType Type => DynamicDataType.Int32;

        public override DynamicDataStructureType StructureType => DynamicDataStructureType.List;

        /// <summary>
        /// EmitDefaultValue = false omits a null list when serializing, but an empty list is
        /// written.
        /// </summary>
        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual List<int> Value { get; set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override List<int> GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(List<int> value)
        {
            Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return Value == null;
        }

        /// <summary>
        /// ToList copies the items into a new list, e.g. [5, 6] becomes a separate [5, 6]; when
        /// Value is null the clone holds null.
        /// </summary>
        public sealed override DynamicData<List<int>> Clone()
        {
            return new Int32ListDynamicData { Value = this.Value?.ToList() };
        }
    }
}
