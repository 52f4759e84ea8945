/*
 * Wraps an int[] as a serializable dynamic value tagged Int32 with Array structure. Create refuses
 * null by returning null, the accessors share the held array reference with the caller, and Clone
 * produces an independent array.
 */
namespace SelroLia.DOCs.Data
{
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    [DataContract]
    public class Int32ArrayDynamicData : ArrayDynamicData<int>
    {
        private Int32ArrayDynamicData() { }

        public static Int32ArrayDynamicData Create(int[] value)
        {
            // No copy is made here: the wrapper and the caller hold the same array object.
            if (value != null)
                return new Int32ArrayDynamicData { Value = value };
            return null;
        }

        public override DynamicDataType Type => DynamicDataType.Int32;

        public override DynamicDataStructureType StructureType => DynamicDataStructureType.Array;

        /// <summary>
        /// A null array is skipped when serializing because EmitDefaultValue is false; a
        /// zero-length array is still emitted.
        /// </summary>
        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual int[] Value { get; set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override int[] GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(int[] value)
        {
            Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return Value == null;
        }

        /// <summary>
        /// Cloning the int array copies all elements, e.g. {3, 4} yields a new {3, 4}; null stays
        /// null.
        /// </summary>
        public sealed override DynamicData<int[]> Clone()
        {
            return new Int32ArrayDynamicData { Value = (int[])this.Value?.Clone() };
        }
    }
}
