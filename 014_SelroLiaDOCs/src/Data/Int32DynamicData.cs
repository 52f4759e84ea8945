/*
 * Holds a single int as a serializable dynamic value tagged Int32 with Simple structure. Create
 * always returns an instance, IsNull always answers false, and GetString formats the number with
 * invariant rules.
 */
namespace SelroLia.DOCs.Data
{
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    [DataContract]
    public class Int32DynamicData : DynamicData<int>
    {
        private Int32DynamicData() { }

        public static Int32DynamicData Create(int value)
        {
            return new Int32DynamicData { Value = value };
        }

        public override DynamicDataType Type => DynamicDataType.Int32;

        public override DynamicDataStructureType StructureType => DynamicDataStructureType.Simple;

        /// <summary>
        /// EmitDefaultValue = false drops the member when Value is 0; reading such data back leaves
        /// the property at its default of 0, so the number is not lost.
        /// </summary>
        [DataMember(Order = 200, EmitDefaultValue = false)]
        public virtual int Value { get; set; }

        /// <summary>
        /// The int is boxed into an object here, unlike GetValue, which returns it unboxed.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override int GetValue()
        {
            return Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(int value)
        {
            Value = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull()
        {
            return false;
        }

        /// <summary>
        /// A plain value copy is enough, since an int carries no shared state.
        /// </summary>
        public sealed override DynamicData<int> Clone()
        {
            return new Int32DynamicData { Value = this.Value };
        }

        /// <summary>
        /// The invariant culture keeps the text the same on every machine, e.g. -42 always gives
        /// "-42" whatever the current culture's negative sign is.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override string GetString()
        {
            return Value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
