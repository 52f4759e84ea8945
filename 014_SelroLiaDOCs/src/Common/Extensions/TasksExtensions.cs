using System;
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.Common.Extensions
{
	public static class TasksExtensions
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

		/// <summary>
		/// Starts the asynchronous function on the default (thread pool) scheduler; the task
		/// returned ends when the function's task ends.
		/// </summary>
		public static Task StartOnDefaultScheduler<TTask>(this Func<TTask> function) where TTask : Task
		{
			if (function == null)
				throw new ArgumentNullException(nameof(function));

			return Task.Factory.StartNew<Task>(() => function(), CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default).Unwrap();
		}
	}
}
