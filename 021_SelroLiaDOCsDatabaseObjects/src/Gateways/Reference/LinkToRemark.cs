/*
 * Pairs a remark object id with its linked dependency object id.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	internal class LinkToRemark
	{
		public int RemarkObjectId { get; set; }

		public int DependencyObjectId { get; set; }
	}
}
