/*
 * Holds one int? as a serializable dynamic value tagged Int32 with Nullable structure. Create
 * rejects null by returning null, but SetValue may still store null, and IsNull reports it.
 * UnwrapNullable produces the non-nullable Int32DynamicData form of a held number.
 */
namespace SelroLia.DOCs.Data
{
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    [DataContract]
    public class NullableInt32DynamicData : DynamicData<int?>
    {
        private NullableInt32DynamicData() { }

        public static NullableInt32DynamicData Create(int? value)
        {
            // No wrapper is built for null, so the result of Create must be null-checked.
            if (value == null)
                return null;

            return new NullableInt32DynamicData { Value = value };
        }

        public override DynamicDataType Type => DynamicDataType.Int32;

        public override DynamicDataStructureType StructureType => DynamicDataStructureType.Nullable;

        /// <summary>
        /// Since the default of int? is null, EmitDefaultValue = false skips only a null; 0 is
        /// still serialized.
        /// </summary>
        [DataMember(Order = 200, EmitDefaultValue = false)]
        public virtual int? Value { get; set; }

        /// <summary>
        /// A null int? boxes to a null object; a held number boxes as a plain int.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override int? GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(int? value)
        {
            Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return Value == null;
        }

        public sealed override DynamicData<int?> Clone()
        {
            return new NullableInt32DynamicData { Value = this.Value };
        }

        /// <summary>
        /// Returns null when Value is empty; otherwise hands the int to Int32DynamicData.Create,
        /// e.g. a held -3 becomes an Int32DynamicData built from -3.
        /// </summary>
        public sealed override DynamicData UnwrapNullable()
        {
            if (this.Value == null)
                return null;

            return Int32DynamicData.Create(this.Value.Value);
        }
    }
}
