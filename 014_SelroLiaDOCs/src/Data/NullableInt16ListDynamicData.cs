/*
 * Wraps a List<short?> as a serializable dynamic value tagged Int16 with NullableList structure,
 * so items may be null. Create answers a null list with null. GetValue and SetValue share the list
 * object, and Clone copies it.
 */
namespace SelroLia.DOCs.Data
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    [DataContract]
    public class NullableInt16ListDynamicData : ListDynamicData<short?>
    {
        private NullableInt16ListDynamicData() { }

        public static NullableInt16ListDynamicData Create(List<short?> value)
        {
            // Only a null list is refused; null items inside it are kept.
            if (value != null)
                return new NullableInt16ListDynamicData { Value = value };
            return null;
        }

        public override DynamicDataType Type => DynamicDataType.Int16;

        public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableList;

        /// <summary>
        /// EmitDefaultValue = false leaves out a null list, while a list that merely contains null
        /// items is written.
        /// </summary>
        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual List<short?> Value { get; set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override List<short?> GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(List<short?> value)
        {
            Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return Value == null;
        }

        /// <summary>
        /// ToList keeps null items in their positions, e.g. [2, null] becomes a separate [2, null];
        /// a null Value stays null.
        /// </summary>
        public sealed override DynamicData<List<short?>> Clone()
        {
            return new NullableInt16ListDynamicData { Value = this.Value?.ToList() };
        }
    }
}
