/*
 * Wraps a long[] as a serializable dynamic value tagged Int64 with Array structure. Create maps a
 * null array to a null result. GetValue and SetValue pass the same array reference in and out, and
 * Clone copies the array.
 */
namespace SelroLia.DOCs.Data
{
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    [DataContract]
    public class Int64ArrayDynamicData : ArrayDynamicData<long>
    {
        private Int64ArrayDynamicData() { }

        public static Int64ArrayDynamicData Create(long[] value)
        {
            // Stored without copying, so changes made through the caller's array appear here too.
            if (value != null)
                return new Int64ArrayDynamicData { Value = value };
            return null;
        }

        public override DynamicDataType Type => DynamicDataType.Int64;

        public override DynamicDataStructureType StructureType => DynamicDataStructureType.Array;

        /// <summary>
        /// When the array is null, EmitDefaultValue = false keeps the member out of the serialized
        /// data.
        /// </summary>
        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual long[] Value { get; set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override long[] GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(long[] value)
        {
            Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return Value == null;
        }

        /// <summary>
        /// Array.Clone copies each long into a new array, so edits to the copy leave this one
        /// unchanged; a null Value clones to null.
        /// </summary>
        public sealed override DynamicData<long[]> Clone()
        {
            return new Int64ArrayDynamicData { Value = (long[])this.Value?.Clone() };
        }
    }
}
