/*
 * Holds a single sbyte? as a serializable dynamic value tagged SByte with a Nullable structure.
 * Create only builds an instance when a value is present, so a wrapper from Create starts
 * non-null, though SetValue(null) can empty it later. UnwrapNullable turns a held value into the
 * plain SByteDynamicData form. Clone copies the value directly because it is a value type.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class NullableSByteDynamicData : DynamicData<sbyte?>
    {
        #region Constructors

        private NullableSByteDynamicData()
        {
        }

        #endregion

        #region Factory methods

        public static NullableSByteDynamicData Create(sbyte? value)
        {
            if(value.HasValue)
            {
                return new NullableSByteDynamicData()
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
            get => DynamicDataStructureType.Nullable;
        }

        /// <summary>
        /// With EmitDefaultValue false, a null value is not written out.
        /// </summary>
        [DataMember(Order = 200, EmitDefaultValue = false)]
        public virtual sbyte? Value { get; set; }

        #endregion

        #region Overridden methods

        /// <summary>
        /// Boxing a nullable yields either a boxed sbyte or null, never a boxed Nullable; for
        /// example -3 comes back as a boxed sbyte -3.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override sbyte? GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(sbyte? value)
        {
            Value = value;
        }

        /// <summary>
        /// True after SetValue(null), even though Create never hands out an empty instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return !Value.HasValue;
        }

        public sealed override DynamicData<sbyte?> Clone()
        {
            return new NullableSByteDynamicData()
            {
                Value = Value
            };
        }

        /// <summary>
        /// For example, Value -3 yields an SByteDynamicData holding -3 with Simple structure, while
        /// an empty Value yields null instead of a wrapper.
        /// </summary>
        public sealed override DynamicData UnwrapNullable()
        {
            if(Value.HasValue)
            {
                return SByteDynamicData.Create(Value.Value);
            }
            else
            {
                return null;
            }
        }

        #endregion
    }
}
