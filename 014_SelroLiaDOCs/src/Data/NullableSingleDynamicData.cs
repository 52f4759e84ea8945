/*
 * Holds a single float? as a serializable dynamic value tagged Single with a Nullable structure.
 * Create only builds an instance when a value is present, so a wrapper from Create starts
 * non-null, though SetValue(null) can empty it later. UnwrapNullable turns a held value into the
 * plain SingleDynamicData form. Clone copies the value directly because it is a value type.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class NullableSingleDynamicData : DynamicData<float?>
    {
        #region Constructors

        private NullableSingleDynamicData()
        {
        }

        #endregion

        #region Factory methods

        /// <summary>
        /// NaN and infinities still have a value, so Create(float.NaN) returns a wrapper; only a
        /// null argument gives null.
        /// </summary>
        public static NullableSingleDynamicData Create(float? value)
        {
            if(value.HasValue)
            {
                return new NullableSingleDynamicData()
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
            get => DynamicDataStructureType.Nullable;
        }

        /// <summary>
        /// With EmitDefaultValue false, a null value is not written out.
        /// </summary>
        [DataMember(Order = 200, EmitDefaultValue = false)]
        public virtual float? Value { get; set; }

        #endregion

        #region Overridden methods

        /// <summary>
        /// Boxing a nullable yields either a boxed float or null, never a boxed Nullable; for
        /// example 2.5 comes back as a boxed float 2.5.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override float? GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(float? value)
        {
            Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return !Value.HasValue;
        }

        public sealed override DynamicData<float?> Clone()
        {
            return new NullableSingleDynamicData()
            {
                Value = Value
            };
        }

        /// <summary>
        /// For example, Value 2.5 yields a SingleDynamicData holding 2.5 with Simple structure,
        /// while an empty Value yields null.
        /// </summary>
        public sealed override DynamicData UnwrapNullable()
        {
            if(Value.HasValue)
            {
                return SingleDynamicData.Create(Value.Value);
            }
            else
            {
                return null;
            }
        }

        #endregion
    }
}
