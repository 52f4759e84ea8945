/*
 * Wraps a list of nullable doubles tagged Double and NullableList. Items may be null, yet the list
 * wrapper itself reports IsNullable false through the generic layer. Create returns null for a
 * null list and otherwise keeps the caller's list, so the two share changes.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableDoubleListDynamicData : ListDynamicData<double?>
	{
		private NullableDoubleListDynamicData()
		{
		}

		public static NullableDoubleListDynamicData Create( System.Collections.Generic.List<double?> value )
		{
			if ( value == null )
				return null;
			
			return new NullableDoubleListDynamicData
			{
				Value = value,
			};
		}

		public override DynamicDataType Type => DynamicDataType.Double;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableList;

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual System.Collections.Generic.List<double?> Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed object GetWrappedValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed System.Collections.Generic.List<double?> GetValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed void SetValue( System.Collections.Generic.List<double?> value )
		{
			Value = value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed bool IsNull()
		{
			return Value == null;
		}

		/// <summary>
		/// ToList makes a new list of the same items, nulls included, so the clone and this wrapper
		/// no longer share the list.
		/// </summary>
		public override sealed DynamicData<System.Collections.Generic.List<double?>> Clone()
		{
			return new NullableDoubleListDynamicData
			{
				Value = Value?.ToList(),
			};
		}
	}
}
