/*
 * Holds one long as a serializable dynamic value tagged Int64 with Simple structure. Create always
 * builds an instance, IsNull is always false, and GetString renders the number with invariant
 * formatting.
 */
namespace SelroLia.DOCs.Data
{
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    [DataContract]
    public class Int64DynamicData : DynamicData<long>
    {
        private Int64DynamicData() { }

        public static Int64DynamicData Create(long value)
        {
            return new Int64DynamicData { Value = value };
        }

        public override DynamicDataType Type => DynamicDataType.Int64;

        public override DynamicDataStructureType StructureType => DynamicDataStructureType.Simple;

        /// <summary>
        /// Because EmitDefaultValue is false, a Value of 0 is not written; on reading, the absent
        /// member leaves Value at 0, so zero round-trips.
        /// </summary>
        [DataMember(Order = 200, EmitDefaultValue = false)]
        public virtual long Value { get; set; }

        /// <summary>
        /// Returns the long boxed as an object.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override long GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(long value)
        {
            Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return false;
        }

        /// <summary>
        /// Copying the long itself gives a fully independent wrapper.
        /// </summary>
        public sealed override DynamicData<long> Clone()
        {
            return new Int64DynamicData { Value = this.Value };
        }

        /// <summary>
        /// Invariant formatting avoids culture-dependent signs, e.g. -9000000000 always renders as
        /// "-9000000000".
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override string GetString()
        {
            return Value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
