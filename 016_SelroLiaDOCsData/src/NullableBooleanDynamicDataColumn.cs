/*
 * Column of nullable bool values; adds only a constructor over
 * NullableStructDynamicDataColumn<bool>.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableBooleanDynamicDataColumn : NullableStructDynamicDataColumn<bool>
	{
		public NullableBooleanDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity)
		{
		}
	}
}
