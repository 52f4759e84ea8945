/*
 * Wraps a list of doubles tagged Double and List, stored in one data contract member. Create
 * returns null for a null list. Otherwise the wrapper holds the caller's own list, so later
 * changes to that list show through GetValue.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class DoubleListDynamicData : ListDynamicData<double>
	{
		private DoubleListDynamicData()
		{
		}

		public static DoubleListDynamicData Create( System.Collections.Generic.List<double> value )
		{
			if ( value == null )
				return null;
			
			return new DoubleListDynamicData
			{
				Value = value,
			};
		}

		public override DynamicDataType Type => DynamicDataType.Double;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.List;

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual System.Collections.Generic.List<double> Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed object GetWrappedValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed System.Collections.Generic.List<double> GetValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed void SetValue( System.Collections.Generic.List<double> value )
		{
			Value = value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed bool IsNull()
		{
			return Value == null;
		}

		/// <summary>
		/// ToList builds a new list with the same doubles, so adding to the clone leaves the
		/// original untouched; a null Value stays null.
		/// </summary>
		public override sealed DynamicData<System.Collections.Generic.List<double>> Clone()
		{
			return new DoubleListDynamicData
			{
				Value = Value?.ToList(),
			};
		}
	}
}
