/*
 * Double column on StructDynamicDataColumn<double>; GetDoubleValue reads a row through the base
 * helper, passing RowValues and FallbackValue.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class DoubleDynamicDataColumn : StructDynamicDataColumn<double>
	{
		public DoubleDynamicDataColumn(string name, int rowCapacity) : base(name, rowCapacity)
		{
		}

        public sealed override double GetDoubleValue(int row)
        {
            return GetValueCoreWithFallbackValue(row, RowValues, FallbackValue);
        }
    }
}
