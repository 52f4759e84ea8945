/*
 * Wraps a single double tagged Double and Simple. The value can't be null, so IsNull is always
 * false and Create accepts every input.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class DoubleDynamicData : DynamicData<double>
	{
		private DoubleDynamicData()
		{
		}

		public static DoubleDynamicData Create( double value )
		{
			return new DoubleDynamicData
			{
				Value = value,
			};
		}

		public override DynamicDataType Type => DynamicDataType.Double;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Simple;

		/// <summary>
		/// With EmitDefaultValue off, a value of 0 is left out of the serialized form, and reading
		/// it back leaves the property at 0.
		/// </summary>
		[DataMember( Order = 200, EmitDefaultValue = false )]
		public virtual double Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed object GetWrappedValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed double GetValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed void SetValue( double value )
		{
			Value = value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed bool IsNull()
		{
			return false;
		}

		public override sealed DynamicData<double> Clone()
		{
			return new DoubleDynamicData
			{
				Value = Value,
			};
		}

		/// <summary>
		/// Invariant culture keeps the decimal point fixed, so 1.5 becomes "1.5" whatever the
		/// current culture is.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed string GetString()
		{
			return Value.ToString( CultureInfo.InvariantCulture );
		}
	}
}
