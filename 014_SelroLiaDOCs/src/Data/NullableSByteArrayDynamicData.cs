/*
 * Wraps an sbyte?[] as a serializable dynamic value tagged SByte with a nullable-array structure,
 * which sets it apart from the plain sbyte[] wrapper. Create is the public way in and turns a null
 * array into a null result. The getters and SetValue hand out and store the array itself, and only
 * Clone makes a copy.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class NullableSByteArrayDynamicData : ArrayDynamicData<sbyte?>
    {
        #region Constructors

        private NullableSByteArrayDynamicData()
        {
        }

        #endregion

        #region Factory methods

        /// <summary>
        /// No copy is taken, so writing into the caller's array also changes this wrapper's value.
        /// </summary>
        public static NullableSByteArrayDynamicData Create(sbyte?[] value)
        {
            if(value != null)
            {
                return new NullableSByteArrayDynamicData()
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
            get => DynamicDataStructureType.NullableArray;
        }

        /// <summary>
        /// Omitted from the serialized form when null.
        /// </summary>
        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual sbyte?[] Value { get; set; }

        #endregion

        #region Overridden methods

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override sbyte?[] GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(sbyte?[] value)
        {
            Value = value;
        }

        /// <summary>
        /// An array of length zero, or one whose slots are all null, still reports false.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return Value == null;
        }

        public sealed override DynamicData<sbyte?[]> Clone()
        {
            // Array.Clone gives a new array of the same length with each nullable element copied,
            // so writing a slot in the clone leaves this array unchanged.
            return new NullableSByteArrayDynamicData()
            {
                Value = (sbyte?[])Value?.Clone()
            };
        }

        #endregion
    }
}
