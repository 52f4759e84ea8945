using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Notification.ServerTasks.Triggers
{
	/// <summary>
	/// Base for triggers driven by reference data events rather than by the clock.
	/// </summary>
	public abstract class ReferenceTrigger : Trigger
	{
		public ReferenceTrigger()
		{
		}
	}
}
