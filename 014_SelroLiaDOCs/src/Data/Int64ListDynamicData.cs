/*
 * Wraps a List<long> as a serializable dynamic value tagged Int64 with List structure. Create
 * returns null when given null. The held list is shared with callers through GetValue and
 * SetValue, and Clone wraps a copied list instead.
 */
namespace SelroLia.DOCs.Data
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    [DataContract]
    public class Int64ListDynamicData : ListDynamicData<long>
    {
        private Int64ListDynamicData() { }

        public static Int64ListDynamicData Create(List<long> value)
        {
            // The given list is kept as the same object, not duplicated.
            if (value != null)
                return new Int64ListDynamicData { Value = value };
            return null;
        }

        public override DynamicDataType Type => DynamicDataType.Int64;

        public override DynamicDataStructureType StructureType => DynamicDataStructureType.List;

        /// <summary>
        /// A null list is left out when serializing because EmitDefaultValue is false; an empty one
        /// is kept.
        /// </summary>
        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual List<long> Value { get; set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override List<long> GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(List<long> value)
        {
            Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return Value == null;
        }

        /// <summary>
        /// ToList gives a new list with equal items, e.g. [7, 8] becomes a separate [7, 8]; null
        /// remains null.
        /// </summary>
        public sealed override DynamicData<List<long>> Clone()
        {
            return new Int64ListDynamicData { Value = this.Value?.ToList() };
        }
    }
}
