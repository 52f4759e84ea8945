/*
 * Wraps a plain sbyte[] as a serializable dynamic value tagged SByte with an Array structure.
 * Create is the public way in and returns null for a null array. GetValue, SetValue and
 * GetWrappedValue all pass the same stored array around, and only Clone produces a separate one.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class SByteArrayDynamicData : ArrayDynamicData<sbyte>
    {
        #region Constructors

        private SByteArrayDynamicData()
        {
        }

        #endregion

        #region Factory methods

        /// <summary>
        /// The array is kept without copying, so the caller and this wrapper see each other's
        /// writes.
        /// </summary>
        public static SByteArrayDynamicData Create(sbyte[] value)
        {
            if(value != null)
            {
                return new SByteArrayDynamicData()
                {
                    Value = value
                };
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region Overridden properties

        public override DynamicDataType Type
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => DynamicDataType.SByte;
        }

        public override DynamicDataStructureType StructureType
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => DynamicDataStructureType.Array;
        }

        /// <summary>
        /// Left out of the serialized form when null; Order 300 sets its position among the
        /// members.
        /// </summary>
        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual sbyte[] Value { get; set; }

        #endregion

        #region Overridden methods

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override sbyte[] GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(sbyte[] value)
        {
            Value = value;
        }

        /// <summary>
        /// A zero-length array is still a value and reports false.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return Value == null;
        }

        public sealed override DynamicData<sbyte[]> Clone()
        {
            // Array.Clone makes a new array with the same sbyte elements, so writing a slot in one
            // leaves the other unchanged.
            return new SByteArrayDynamicData()
            {
                Value = (sbyte[])Value?.Clone()
            };
        }

        #endregion
    }
}
