/*
 * Progress snapshot reported during renumbering: the percent done and the status text.
 */
namespace SelroLia.DOCs.Model.References.Codifier.CounterLogic
{
	public struct ProgressInformation
	{
		#region Properties
		public int CurrentPercent { get; set; }
		public string Message { get; set; }
		#endregion //Properties
	}
}
