/*
 * Extends HierarchyLinkData with an integer ImportedLinkID; one constructor passes parameterCount
 * to the base constructor.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	internal class ImportedHierarchyLinkData : HierarchyLinkData
	{
		public int ImportedLinkID { get; set; }

		public ImportedHierarchyLinkData() { }

		public ImportedHierarchyLinkData(int parameterCount) : base(parameterCount) { }
	}
}
