using System;
using SelroLia.DOCs.Common.Helpers.MultiThreading.Executors;

namespace SelroLia.DOCs.InstanceFinder.Wpf.Framework
{
	/// <summary>
	/// Runs the added actions on the window's dispatcher thread, in the order they were added (the
	/// executor the view models notify their bindings through).
	/// </summary>
	internal sealed class DispatcherActionExecutor : IFifoActionExecutor
	{
		private readonly DispathcerWrapper _dispatcher;

		public DispatcherActionExecutor(DispathcerWrapper dispatcher)
		{
			_dispatcher = dispatcher;
		}

		public string Name => "WPF";

		public void Add(Action action)
		{
			// After the dispatcher's thread has ended nothing is shown any more.
			if (_dispatcher.IsAlive)
			{
				_dispatcher.BeginInvoke(action);
			}
		}

		public void Dispose()
		{
		}
	}
}
