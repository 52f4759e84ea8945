/*
 * Wraps a float?[] as a serializable dynamic value tagged Single with a nullable-array structure,
 * which separates it from the plain float[] wrapper. Create is the public way in and returns null
 * for a null array. The getters and SetValue pass the stored array around without copying, and
 * only Clone makes a copy.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class NullableSingleArrayDynamicData : ArrayDynamicData<float?>
    {
        #region Constructors

        private NullableSingleArrayDynamicData()
        {
        }

        #endregion

        #region Factory methods

        /// <summary>
        /// No copy is taken, so writes into the caller's array also change this wrapper's value.
        /// </summary>
        public static NullableSingleArrayDynamicData Create(float?[] value)
        {
            if(value != null)
            {
                return new NullableSingleArrayDynamicData()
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
            get => DynamicDataStructureType.NullableArray;
        }

        /// <summary>
        /// Omitted from the serialized form when null.
        /// </summary>
        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual float?[] Value { get; set; }

        #endregion

        #region Overridden methods

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override float?[] GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(float?[] value)
        {
            Value = value;
        }

        /// <summary>
        /// A zero-length array, or one with every slot null, still reports false.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return Value == null;
        }

        public sealed override DynamicData<float?[]> Clone()
        {
            // Array.Clone gives a new array of the same length with each nullable element copied,
            // so writing a slot in the clone leaves this array unchanged.
            return new NullableSingleArrayDynamicData()
            {
                Value = (float?[])Value?.Clone()
            };
        }

        #endregion
    }
}
