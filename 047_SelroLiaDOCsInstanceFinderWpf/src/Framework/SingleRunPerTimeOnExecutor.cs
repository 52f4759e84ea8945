/*
 * Runs at most one copy of an action at a time on a FIFO executor. Execute sets a flag under a
 * lock, and calls made while it is set are dropped, not queued. The flag clears in a finally block
 * after the action has run, even if the action throws.
 */
using System;
using SelroLia.DOCs.Common.Helpers.MultiThreading.Executors;

namespace SelroLia.DOCs.InstanceFinder.Wpf.Framework
{
	public class SingleRunPerTimeOnExecutor
	{
		private readonly IFifoActionExecutor _executor;

		private bool _executing;

		private readonly object _locker = new object();

		public SingleRunPerTimeOnExecutor(IFifoActionExecutor executor)
		{
			_executor = executor;
		}

		public void Execute(Action action)
		{
			lock (_locker)
			{
				if (_executing)
				{
					return;
				}
				_executing = true;
			}
			_executor.Add(delegate
			{
				try
				{
					action();
				}
				finally
				{
					lock (_locker)
					{
						_executing = false;
					}
				}
			});
		}
	}
}
