/*
 * Wraps a single Int16 as serializable dynamic data, following the same Create, Value, IsNull and
 * Clone pattern as the plain Guid wrapper, except that GetString formats with the invariant
 * culture.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
#pragma warning disable 612, 618
	[DataContract]
	// Int16DynamicData
    public class Int16DynamicData : DynamicData<System.Int16>
    {
		Int16DynamicData() { }
		public static Int16DynamicData Create(System.Int16 value)
		{
			return new Int16DynamicData { Value = value };
		}
		public override DynamicDataType Type => DynamicDataType.Int16;

		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Simple;

		[DataMember(Order = 200, EmitDefaultValue = false)]
        public virtual System.Int16 Value { get; set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue() => Value;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override System.Int16 GetValue() => Value;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override void SetValue(System.Int16 value) => Value = value;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override bool IsNull() => false;

        public sealed override DynamicData<System.Int16> Clone() => new Int16DynamicData { Value = Value };
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override string GetString() => Value.ToString(CultureInfo.InvariantCulture);
    }
#pragma warning restore 612, 618
}
