/*
 * Column of nullable double values; adds only a constructor over
 * NullableStructDynamicDataColumn<double>.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableDoubleDynamicDataColumn : NullableStructDynamicDataColumn<double>
	{
		public NullableDoubleDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity)
		{
		}
	}
}
