using System;
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.Common.Extensions
{
	public static class TaskExtensions
	{
		/// <summary>
		/// Starts the action on the default (thread pool) scheduler, whatever scheduler the caller
		/// runs on, and does not wait for it.
		/// </summary>
		public static Task StartOnDefaultScheduler(this Action action)
		{
			if (action == null)
				throw new ArgumentNullException(nameof(action));

			return Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
		}
	}
}
