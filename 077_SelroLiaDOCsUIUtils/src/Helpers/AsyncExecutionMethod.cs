/*
 * Batches Refresh calls so Method runs once after a burst: each call queues a callback on
 * Control's dispatcher at Priority.
 */
using System;
using System.Windows.Threading;

namespace SelroLia.DOCs.UI.Utils.Helpers
{
	public class AsyncExecutionMethod
	{
		private int _refreshCount;

		public Action Method { get; set; }

		public DispatcherObject Control { get; set; }

		public DispatcherPriority Priority { get; set; }

		public AsyncExecutionMethod(DispatcherObject dispatcherControl, Action method, DispatcherPriority priority = DispatcherPriority.Normal)
		{
			Control = dispatcherControl;
			Method = method;
			Priority = priority;
		}

		public void Refresh()
		{
			_refreshCount++;
			Control.Dispatcher.BeginInvoke(Priority, new Action(PostRefresh));
		}

		private void PostRefresh()
		{
			// Example: three Refresh calls before the dispatcher runs queue three callbacks, and
			// the count goes 2, 1, 0, so only the last callback runs Method.
			if (--_refreshCount != 0) return;
			Method.Invoke();
		}
	}
}
