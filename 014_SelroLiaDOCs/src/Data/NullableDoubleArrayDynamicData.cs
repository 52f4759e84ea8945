/*
 * Wraps an array of nullable doubles tagged Double and NullableArray. Items may be null, but
 * Create turns a null array into a null wrapper. The array passed in is held as is, so the caller
 * and the wrapper share it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableDoubleArrayDynamicData : ArrayDynamicData<double?>
	{
		private NullableDoubleArrayDynamicData()
		{
		}

		public static NullableDoubleArrayDynamicData Create( double?[] value )
		{
			if ( value == null )
				return null;
			
			return new NullableDoubleArrayDynamicData
			{
				Value = value,
			};
		}

		public override DynamicDataType Type => DynamicDataType.Double;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableArray;

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual double?[] Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed object GetWrappedValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed double?[] GetValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed void SetValue( double?[] value )
		{
			Value = value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed bool IsNull()
		{
			return Value == null;
		}

		/// <summary>
		/// Array.Clone gives a new array with the same values and nulls, for example [1.5, null]
		/// stays [1.5, null] in the copy.
		/// </summary>
		public override sealed DynamicData<double?[]> Clone()
		{
			return new NullableDoubleArrayDynamicData
			{
				Value = (double?[])Value?.Clone(),
			};
		}
	}
}
