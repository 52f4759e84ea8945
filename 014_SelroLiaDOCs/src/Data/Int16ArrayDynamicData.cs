/*
 * Wraps a short[] as a serializable dynamic value tagged Int16 with Array structure. Create is the
 * public way in and turns a null array into a null wrapper. The accessors read or replace the held
 * reference, and Clone builds a separate array.
 */
namespace SelroLia.DOCs.Data
{
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    [DataContract]
    public class Int16ArrayDynamicData : ArrayDynamicData<short>
    {
        private Int16ArrayDynamicData() { }

        public static Int16ArrayDynamicData Create(short[] value)
        {
            // The array is kept by reference, not copied, so later writes by the caller show
            // through this wrapper.
            if (value != null)
                return new Int16ArrayDynamicData { Value = value };
            return null;
        }

        public override DynamicDataType Type => DynamicDataType.Int16;

        public override DynamicDataStructureType StructureType => DynamicDataStructureType.Array;

        /// <summary>
        /// EmitDefaultValue = false leaves the member out of serialized output when the array is
        /// null.
        /// </summary>
        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual short[] Value { get; set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override short[] GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(short[] value)
        {
            Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return Value == null;
        }

        /// <summary>
        /// Array.Clone copies every short, so the copy shares no storage with this one; a null
        /// Value gives a clone holding null.
        /// </summary>
        public sealed override DynamicData<short[]> Clone()
        {
            return new Int16ArrayDynamicData { Value = (short[])this.Value?.Clone() };
        }
    }
}
