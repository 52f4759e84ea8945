/*
 * A bool column on StructDynamicDataColumn<bool>; GetBooleanValue reads a row through the base
 * helper, passing RowValues and FallbackValue.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class BooleanDynamicDataColumn : StructDynamicDataColumn<bool>
	{
		public BooleanDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity)
		{
		}

        public sealed override bool GetBooleanValue(int row)
        {
            return GetValueCoreWithFallbackValue(row, RowValues, FallbackValue);
        }
    }
}
