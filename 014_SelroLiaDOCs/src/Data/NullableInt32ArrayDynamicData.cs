/*
 * Wraps an int?[] as a serializable dynamic value tagged Int32 with NullableArray structure, so
 * elements may be null. Create returns null for a null array. The accessors pass the same
 * reference around, and Clone copies the array.
 */
namespace SelroLia.DOCs.Data
{
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    [DataContract]
    public class NullableInt32ArrayDynamicData : ArrayDynamicData<int?>
    {
        private NullableInt32ArrayDynamicData() { }

        public static NullableInt32ArrayDynamicData Create(int?[] value)
        {
            // The array is not copied, and any null elements in it are stored unchanged.
            if (value != null)
                return new NullableInt32ArrayDynamicData { Value = value };
            return null;
        }

        public override DynamicDataType Type => DynamicDataType.Int32;

        public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableArray;

        /// <summary>
        /// The member is skipped on serialization only when the array reference is null, since
        /// EmitDefaultValue is false.
        /// </summary>
        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual int?[] Value { get; set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override int?[] GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(int?[] value)
        {
            Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return Value == null;
        }

        /// <summary>
        /// Array.Clone copies values and empty slots alike, e.g. {null, 9} becomes a new {null, 9};
        /// null clones to null.
        /// </summary>
        public sealed override DynamicData<int?[]> Clone()
        {
            return new NullableInt32ArrayDynamicData { Value = (int?[])this.Value?.Clone() };
        }
    }
}
