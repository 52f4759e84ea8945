/*
 * Wraps a double array as dynamic data tagged Double and Array, stored in one data contract
 * member. Create turns a null array into a null wrapper rather than an empty one. SetValue can
 * still store null, and IsNull then reports it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class DoubleArrayDynamicData : ArrayDynamicData<double>
	{
		private DoubleArrayDynamicData()
		{
		}

		public static DoubleArrayDynamicData Create( double[] value )
		{
			if ( value == null )
				return null;
			
			return new DoubleArrayDynamicData
			{
				Value = value,
			};
		}

		public override DynamicDataType Type => DynamicDataType.Double;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Array;

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual double[] Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed object GetWrappedValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed double[] GetValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed void SetValue( double[] value )
		{
			Value = value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed bool IsNull()
		{
			return Value == null;
		}

		/// <summary>
		/// Array.Clone copies the doubles into a new array, so edits to either copy stay separate;
		/// a null Value stays null.
		/// </summary>
		public override sealed DynamicData<double[]> Clone()
		{
			return new DoubleArrayDynamicData
			{
				Value = (double[])Value?.Clone(),
			};
		}
	}
}
