/*
 * Process monitor visual kinds: fact, percent, plan and global plan.
 */
namespace SelroLia.DOCs.Model.References.Styles.ProcessMonitor
{
	public enum VisualType
	{
		Fact,
		Percent,
		Plan,
		GlobalPlan,
	}
}
