/*
 * Holds one short? as a serializable dynamic value tagged Int16 with Nullable structure. Create
 * never wraps a null, though SetValue can store null later, which IsNull then reports.
 * UnwrapNullable converts a held number into the non-nullable Int16DynamicData form.
 */
namespace SelroLia.DOCs.Data
{
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    [DataContract]
    public class NullableInt16DynamicData : DynamicData<short?>
    {
        private NullableInt16DynamicData() { }

        public static NullableInt16DynamicData Create(short? value)
        {
            // A null input yields no object at all, so callers must check the result before use.
            if (value == null)
                return null;

            return new NullableInt16DynamicData { Value = value };
        }

        public override DynamicDataType Type => DynamicDataType.Int16;

        public override DynamicDataStructureType StructureType => DynamicDataStructureType.Nullable;

        /// <summary>
        /// The default here is null, so EmitDefaultValue = false omits only a null; a Value of 0 is
        /// still written.
        /// </summary>
        [DataMember(Order = 200, EmitDefaultValue = false)]
        public virtual short? Value { get; set; }

        /// <summary>
        /// Boxing a short? gives null when it is empty, and a boxed short, not a boxed short?, when
        /// it holds a number.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override short? GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(short? value)
        {
            Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return Value == null;
        }

        public sealed override DynamicData<short?> Clone()
        {
            return new NullableInt16DynamicData { Value = this.Value };
        }

        /// <summary>
        /// Returns null when Value is empty; otherwise passes the underlying short to
        /// Int16DynamicData.Create, e.g. a held 7 becomes an Int16DynamicData built from 7.
        /// </summary>
        public sealed override DynamicData UnwrapNullable()
        {
            if (this.Value == null)
                return null;

            return Int16DynamicData.Create(this.Value.Value);
        }
    }
}
