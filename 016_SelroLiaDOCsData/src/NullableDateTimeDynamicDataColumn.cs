/*
 * Column of nullable DateTime values; adds only a constructor over
 * NullableStructDynamicDataColumn<DateTime>.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableDateTimeDynamicDataColumn : NullableStructDynamicDataColumn<DateTime>
	{
		public NullableDateTimeDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity)
		{
		}
	}
}
