/*
 * Holds one float as a serializable dynamic value tagged Single with a Simple structure. Because
 * float cannot be null, Create always returns an instance and IsNull is always false, even for
 * NaN. Clone copies the value, and GetString renders it in a culture-independent way.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class SingleDynamicData : DynamicData<float>
    {
        #region Constructors

        private SingleDynamicData()
        {
        }

        #endregion

        #region Factory methods

        public static SingleDynamicData Create(float value)
        {
            return new SingleDynamicData()
            {
                Value = value
            };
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
            get => DynamicDataStructureType.Simple;
        }

        /// <summary>
        /// EmitDefaultValue false leaves a value of 0 out of the serialized form; 0 is also the
        /// default of the backing field.
        /// </summary>
        [DataMember(Order = 200, EmitDefaultValue = false)]
        public virtual float Value { get; set; }

        #endregion

        #region Overridden methods

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            // Returns the value boxed as a float.
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override float GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(float value)
        {
            Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return false;
        }

        public sealed override DynamicData<float> Clone()
        {
            return new SingleDynamicData()
            {
                Value = Value
            };
        }

        /// <summary>
        /// Invariant formatting always uses a dot as the decimal separator, so 1.5 gives "1.5" even
        /// where the current culture would write "1,5".
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override string GetString()
        {
            return Value.ToString(CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
