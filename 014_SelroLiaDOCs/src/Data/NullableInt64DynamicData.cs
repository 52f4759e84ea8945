/*
 * Holds one long? as a serializable dynamic value tagged Int64 with Nullable structure. Create
 * never wraps null, but SetValue can set null later, which IsNull reports. UnwrapNullable turns a
 * held number into the non-nullable Int64DynamicData form.
 */
namespace SelroLia.DOCs.Data
{
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    [DataContract]
    public class NullableInt64DynamicData : DynamicData<long?>
    {
        private NullableInt64DynamicData() { }

        public static NullableInt64DynamicData Create(long? value)
        {
            // A null argument gives a null result rather than an empty wrapper, so callers must
            // check for it.
            if (value == null)
                return null;

            return new NullableInt64DynamicData { Value = value };
        }

        public override DynamicDataType Type => DynamicDataType.Int64;

        public override DynamicDataStructureType StructureType => DynamicDataStructureType.Nullable;

        /// <summary>
        /// With null as the default, EmitDefaultValue = false omits only a null; a Value of 0 is
        /// still written.
        /// </summary>
        [DataMember(Order = 200, EmitDefaultValue = false)]
        public virtual long? Value { get; set; }

        /// <summary>
        /// An empty long? boxes to null; a held number boxes as a plain long.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override long? GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(long? value)
        {
            Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return Value == null;
        }

        public sealed override DynamicData<long?> Clone()
        {
            return new NullableInt64DynamicData { Value = this.Value };
        }

        /// <summary>
        /// Returns null when Value is empty; otherwise passes the long to Int64DynamicData.Create,
        /// e.g. a held 10 becomes an Int64DynamicData built from 10.
        /// </summary>
        public sealed override DynamicData UnwrapNullable()
        {
            if (this.Value == null)
                return null;

            return Int64DynamicData.Create(this.Value.Value);
        }
    }
}
