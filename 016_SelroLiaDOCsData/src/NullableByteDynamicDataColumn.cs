/*
 * Column of nullable byte values; adds only a constructor over
 * NullableStructDynamicDataColumn<byte>.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableByteDynamicDataColumn : NullableStructDynamicDataColumn<byte>
	{
		public NullableByteDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity)
		{
		}
	}
}
