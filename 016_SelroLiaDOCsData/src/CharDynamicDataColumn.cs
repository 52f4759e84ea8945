/*
 * Column of char values that adds only a constructor over StructDynamicDataColumn<char>.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class CharDynamicDataColumn : StructDynamicDataColumn<char>
	{
		public CharDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity)
		{
		}
	}
}
