/*
 * Abstract base for hierarchy read groups, passing the index, the data table and a fixed 4 to
 * ReadActionGroup.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	internal abstract class HierarchyBaseReadActionGroup : ReadActionGroup
	{
		protected HierarchyBaseReadActionGroup(int index, DynamicDataTable dataTable) : base(index, dataTable, 4)
		{
		}
	}
}
