/*
 * DateTime column on StructDynamicDataColumn<DateTime>; GetDateTimeValue reads a row through the
 * base helper, passing RowValues and FallbackValue.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class DateTimeDynamicDataColumn : StructDynamicDataColumn<DateTime>
	{
		public DateTimeDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity)
		{
		}

        public sealed override DateTime GetDateTimeValue(int row)
        {
            return GetValueCoreWithFallbackValue(row, RowValues, FallbackValue);
        }
    }
}
