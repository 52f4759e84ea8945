/*
 * Column of byte values that adds only a constructor over StructDynamicDataColumn<byte>.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class ByteDynamicDataColumn : StructDynamicDataColumn<byte>
	{
		public ByteDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity)
		{
		}
	}
}
