using System.Threading.Tasks;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Waits for a task from synchronous setup code without resuming on the caller's
	/// synchronization context, so the wait cannot deadlock a UI or single-threaded host.
	/// </summary>
	internal static class TaskNoLockCall
	{
		public static void Execute(Task task)
		{
			task.ConfigureAwait(false).GetAwaiter().GetResult();
		}
	}
}
