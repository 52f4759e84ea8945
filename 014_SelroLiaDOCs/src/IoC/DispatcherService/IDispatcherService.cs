using System;

namespace SelroLia.DOCs.IoC.DispatcherService
{
	/// <summary>
	/// The UI thread's dispatcher as the view models see it.
	/// </summary>
	public interface IDispatcherService
	{
		/// <summary>
		/// Whether the calling thread is the UI thread.
		/// </summary>
		bool IsUIThread { get; }

		/// <summary>
		/// Runs the action on the UI thread.
		/// </summary>
		void Run(Action action);
	}
}
