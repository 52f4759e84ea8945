/*
 * Wraps a List<short> as a serializable dynamic value tagged Int16 with List structure. Create
 * answers a null list with null instead of a wrapper. GetValue and SetValue hand out and replace
 * the same list object, and Clone copies it.
 */
namespace SelroLia.DOCs.Data
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    [DataContract]
    public class Int16ListDynamicData : ListDynamicData<short>
    {
        private Int16ListDynamicData() { }

        public static Int16ListDynamicData Create(List<short> value)
        {
            // The caller's list is stored as is, so adding or removing items afterwards changes
            // what this wrapper holds.
            if (value != null)
                return new Int16ListDynamicData { Value = value };
            return null;
        }

        public override DynamicDataType Type => DynamicDataType.Int16;

        public override DynamicDataStructureType StructureType => DynamicDataStructureType.List;

        /// <summary>
        /// With EmitDefaultValue = false a null list is omitted on serialization; an empty list is
        /// not the default, so it is still written.
        /// </summary>
        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual List<short> Value { get; set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override List<short> GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(List<short> value)
        {
            Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return Value == null;
        }

        /// <summary>
        /// ToList builds a new list with the same items, e.g. [1, 2] becomes a separate [1, 2]; a
        /// null Value stays null.
        /// </summary>
        public sealed override DynamicData<List<short>> Clone()
        {
            return new Int16ListDynamicData { Value = this.Value?.ToList() };
        }
    }
}
