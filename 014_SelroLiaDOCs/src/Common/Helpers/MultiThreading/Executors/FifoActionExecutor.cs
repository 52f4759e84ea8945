/*
 * Executors accept Action items and are disposable; the FIFO variant adds a Name.
 */
using System;

namespace SelroLia.DOCs.Common.Helpers.MultiThreading.Executors
{
	public interface IActionExecutor : IDisposable 
	{
		void Add(Action action);
	}

	public interface IFifoActionExecutor : IActionExecutor 
	{
		string Name { get; }
	}
}
