/*
 * Accepts items one at a time and is disposable both synchronously and asynchronously.
 */
using System;

namespace SelroLia.DOCs.Common.Helpers.MultiThreading.Processors
{
	public interface IFifoItemsProcessor<in TItem> : IDisposable, IAsyncDisposable
	{
		void Add(TItem item);
	}
}
