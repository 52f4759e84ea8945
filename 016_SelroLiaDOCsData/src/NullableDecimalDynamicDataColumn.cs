/*
 * Column of nullable decimal values; adds only a constructor over
 * NullableStructDynamicDataColumn<decimal>.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableDecimalDynamicDataColumn : NullableStructDynamicDataColumn<decimal>
	{
		public NullableDecimalDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity)
		{
		}
	}
}
