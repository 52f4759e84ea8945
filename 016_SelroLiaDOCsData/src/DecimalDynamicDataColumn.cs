/*
 * Column of decimal values that adds only a constructor over StructDynamicDataColumn<decimal>.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class DecimalDynamicDataColumn : StructDynamicDataColumn<decimal>
	{
		public DecimalDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity)
		{
		}
	}
}
