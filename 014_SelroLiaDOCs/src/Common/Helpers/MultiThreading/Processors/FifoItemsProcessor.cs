using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelroLia.DOCs.Common.Helpers.MultiThreading.Processors
{
	/// <summary>
	/// Queues items and hands them to the process action in batches, in the order they were added,
	/// on a background task: at most one batch runs at a time. Dispose waits until the items added
	/// before it are processed; items added afterwards are ignored.
	/// </summary>
	public sealed class FifoItemsProcessor<TItem> : IFifoItemsProcessor<TItem>
	{
		private readonly object _sync = new object();
		private readonly Action<IEnumerable<TItem>> _process;
		private List<TItem> _queue = new List<TItem>();
		private Task _running = Task.CompletedTask;
		private bool _processing;
		private bool _disposed;

		public FifoItemsProcessor(Action<IEnumerable<TItem>> process)
		{
			_process = process ?? throw new ArgumentNullException(nameof(process));
		}

		public void Add(TItem item)
		{
			lock (_sync)
			{
				if (_disposed)
					return;

				_queue.Add(item);
				StartIfIdle();
			}
		}

		private void ProcessQueue()
		{
			while (true)
			{
				List<TItem> batch;
				lock (_sync)
				{
					if (_queue.Count == 0)
					{
						_processing = false;
						return;
					}

					batch = _queue;
					_queue = new List<TItem>();
				}

				try
				{
					_process(batch);
				}
				catch (Exception ex)
				{
					// a failing batch must not stop the items queued after it
					LogWriterLight.Instance.WriteToLogFile(ex, nameof(FifoItemsProcessor<TItem>));
				}
			}
		}

		private void StartIfIdle()
		{
			if (_processing || _queue.Count == 0)
				return;

			_processing = true;
			_running = Task.Run(ProcessQueue);
		}

		public void Dispose()
		{
			Task running;
			lock (_sync)
			{
				if (_disposed)
					return;

				_disposed = true;
				StartIfIdle();
				running = _running;
			}

			running.Wait();
		}

		public ValueTask DisposeAsync()
		{
			Task running;
			lock (_sync)
			{
				if (_disposed)
					return default;

				_disposed = true;
				StartIfIdle();
				running = _running;
			}

			return new ValueTask(running);
		}
	}
}
