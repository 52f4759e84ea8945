/*
 * Holds one sbyte as a serializable dynamic value tagged SByte with a Simple structure. Because
 * sbyte cannot be null, Create always returns an instance and IsNull is always false. Clone copies
 * the value, and GetString renders it in a culture-independent way.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class SByteDynamicData : DynamicData<sbyte>
    {
        #region Constructors

        private SByteDynamicData()
        {
        }

        #endregion

        #region Factory methods

        public static SByteDynamicData Create(sbyte value)
        {
            return new SByteDynamicData()
            {
                Value = value
            };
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
            get => DynamicDataStructureType.Simple;
        }

        /// <summary>
        /// EmitDefaultValue false leaves a value of 0 out of the serialized form; 0 is also the
        /// default of the backing field.
        /// </summary>
        [DataMember(Order = 200, EmitDefaultValue = false)]
        public virtual sbyte Value { get; set; }

        #endregion

        #region Overridden methods

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            // Returns the value boxed as an sbyte.
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override sbyte GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(sbyte value)
        {
            Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return false;
        }

        public sealed override DynamicData<sbyte> Clone()
        {
            return new SByteDynamicData()
            {
                Value = Value
            };
        }

        /// <summary>
        /// Invariant formatting keeps the text the same under every current culture; for example
        /// -128 always becomes "-128".
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override string GetString()
        {
            return Value.ToString(CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
