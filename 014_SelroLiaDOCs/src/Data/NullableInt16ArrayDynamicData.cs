/*
 * Wraps a short?[] as a serializable dynamic value tagged Int16 with NullableArray structure, so
 * individual elements may be null. Create turns a null array into a null result. The accessors
 * share the array reference, and Clone makes a separate array.
 */
namespace SelroLia.DOCs.Data
{
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    [DataContract]
    public class NullableInt16ArrayDynamicData : ArrayDynamicData<short?>
    {
        private NullableInt16ArrayDynamicData() { }

        public static NullableInt16ArrayDynamicData Create(short?[] value)
        {
            // Only the array itself is checked; null elements inside it are accepted and kept.
            if (value != null)
                return new NullableInt16ArrayDynamicData { Value = value };
            return null;
        }

        public override DynamicDataType Type => DynamicDataType.Int16;

        public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableArray;

        /// <summary>
        /// EmitDefaultValue = false omits the member only when the whole array is null, not when
        /// some elements are.
        /// </summary>
        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual short?[] Value { get; set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override short?[] GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(short?[] value)
        {
            Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return Value == null;
        }

        /// <summary>
        /// Array.Clone copies each element including empty ones, e.g. {1, null} becomes a new {1,
        /// null}; a null Value clones to null.
        /// </summary>
        public sealed override DynamicData<short?[]> Clone()
        {
            return new NullableInt16ArrayDynamicData { Value = (short?[])this.Value?.Clone() };
        }
    }
}
