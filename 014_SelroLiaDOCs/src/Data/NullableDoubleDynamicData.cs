/*
 * Wraps one nullable double tagged Double and Nullable, so IsNullable reports true. Create returns
 * null instead of a wrapper holding null. SetValue(null) can still empty a wrapper, and IsNull
 * then reports it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableDoubleDynamicData : DynamicData<double?>
	{
		private NullableDoubleDynamicData()
		{
		}

		public static NullableDoubleDynamicData Create( double? value )
		{
			return value == null ? null : new NullableDoubleDynamicData
			{
				Value = value,
			};
		}

		public override DynamicDataType Type => DynamicDataType.Double;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Nullable;

		[DataMember(Order = 200, EmitDefaultValue = false)]
		public virtual double? Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed object GetWrappedValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed double? GetValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed void SetValue( double? value )
		{
			Value = value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed bool IsNull()
		{
			return Value == null;
		}

		public override sealed DynamicData<double?> Clone()
		{
			return new NullableDoubleDynamicData
			{
				Value = Value,
			};
		}

		/// <summary>
		/// Converts to the plain double wrapper, so a held 2.5 becomes a DoubleDynamicData of 2.5,
		/// and an empty wrapper yields null instead.
		/// </summary>
		public override sealed DynamicData UnwrapNullable()
		{
			return Value == null ? null : DoubleDynamicData.Create( Value.Value );
		}
	}
}
