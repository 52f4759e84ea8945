/*
 * Wraps a list of nullable decimals tagged Decimal and NullableList, where single items may be
 * null but Create turns a null list into a null wrapper. IsNullable still reports false here,
 * since the generic layer treats every list wrapper as non-nullable. The list passed in is held as
 * is, not copied.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableDecimalListDynamicData : ListDynamicData<decimal?>
	{
		private NullableDecimalListDynamicData()
		{
		}

		public static NullableDecimalListDynamicData Create( System.Collections.Generic.List<decimal?> value )
		{
			if ( value == null )
				return null;
			
			return new NullableDecimalListDynamicData
			{
				Value = value,
			};
		}

		public override DynamicDataType Type => DynamicDataType.Decimal;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableList;

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual System.Collections.Generic.List<decimal?> Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed object GetWrappedValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed System.Collections.Generic.List<decimal?> GetValue()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed void SetValue( System.Collections.Generic.List<decimal?> value )
		{
			Value = value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override sealed bool IsNull()
		{
			return Value == null;
		}

		/// <summary>
		/// The clone gets a new list with the same items, null entries included, so the two lists
		/// can change independently.
		/// </summary>
		public override sealed DynamicData<System.Collections.Generic.List<decimal?>> Clone()
		{
			return new NullableDecimalListDynamicData
			{
				Value = Value?.ToList(),
			};
		}
	}
}
