/*
 * Column of nullable char values; adds only a constructor over
 * NullableStructDynamicDataColumn<char>.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableCharDynamicDataColumn : NullableStructDynamicDataColumn<char>
	{
		public NullableCharDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity)
		{
		}
	}
}
