/*
 * Query context for batch runs: always reports in-batch and holds the batch's transaction name.
 */
namespace SelroLia.DOCs.Database
{
#pragma warning disable CS1591
	public sealed class BatchContext : QueryContext
	{
		public BatchContext() { }

		public override bool IsInBatch => true;

		public string BatchQueryName { get; set; }
	}
}
