/*
 * Wraps a plain float[] as a serializable dynamic value tagged Single with an Array structure.
 * Create is the public way in and returns null for a null array. GetValue, SetValue and
 * GetWrappedValue pass the same stored array around, and only Clone produces a separate one.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class SingleArrayDynamicData : ArrayDynamicData<float>
    {
        #region Constructors

        private SingleArrayDynamicData()
        {
        }

        #endregion

        #region Factory methods

        /// <summary>
        /// The array is kept without copying, so the caller and this wrapper see each other's
        /// writes.
        /// </summary>
        public static SingleArrayDynamicData Create(float[] value)
        {
            if(value != null)
            {
                return new SingleArrayDynamicData()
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
            get => DynamicDataType.Single;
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
        public virtual float[] Value { get; set; }

        #endregion

        #region Overridden methods

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override float[] GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(float[] value)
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

        public sealed override DynamicData<float[]> Clone()
        {
            // Array.Clone makes a new array with the same float elements, so writing a slot in one
            // array leaves the other unchanged.
            return new SingleArrayDynamicData()
            {
                Value = (float[])Value?.Clone()
            };
        }

        #endregion
    }
}
