/*
 * Wraps a long?[] as a serializable dynamic value tagged Int64 with NullableArray structure, so
 * elements may be null. Create maps a null array to null. GetValue and SetValue share the array
 * reference, and Clone builds a separate copy.
 */
namespace SelroLia.DOCs.Data
{
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    [DataContract]
    public class NullableInt64ArrayDynamicData : ArrayDynamicData<long?>
    {
        private NullableInt64ArrayDynamicData() { }

        public static NullableInt64ArrayDynamicData Create(long?[] value)
        {
            // The array reference is kept without copying, along with any null elements it holds.
            if (value != null)
                return new NullableInt64ArrayDynamicData { Value = value };
            return null;
        }

        public override DynamicDataType Type => DynamicDataType.Int64;

        public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableArray;

        /// <summary>
        /// Only a null array is omitted when serializing, because EmitDefaultValue is false.
        /// </summary>
        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual long?[] Value { get; set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override long?[] GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(long?[] value)
        {
            Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return Value == null;
        }

        /// <summary>
        /// Array.Clone copies every slot, empty or not, e.g. {5, null} becomes a new {5, null}; a
        /// null Value clones to null.
        /// </summary>
        public sealed override DynamicData<long?[]> Clone()
        {
            return new NullableInt64ArrayDynamicData { Value = (long?[])this.Value?.Clone() };
        }
    }
}
