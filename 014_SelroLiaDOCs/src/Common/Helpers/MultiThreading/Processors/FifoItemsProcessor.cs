using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Helpers.MultiThreading.Executors;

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

		private readonly IFifoActionExecutor _executor;

		public FifoItemsProcessor(Action<IEnumerable<TItem>> process)
		{
			_process = process ?? throw new ArgumentNullException(nameof(process));
		}

		/// <summary>
		/// The batches run on the given FIFO executor, in order with the other work queued there.
		/// </summary>
		public FifoItemsProcessor(IFifoActionExecutor executor, Action<IEnumerable<TItem>> process)
			: this(process)
		{
			_executor = executor ?? throw new ArgumentNullException(nameof(executor));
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
			_running = _executor == null ? Task.Run(ProcessQueue) : RunOnExecutor();
		}

		private Task RunOnExecutor()
		{
			var done = new TaskCompletionSource<bool>();
			_executor.Add(() =>
			{
				try
				{
					ProcessQueue();
					done.SetResult(true);
				}
				catch (Exception e)
				{
					done.SetException(e);
				}
			});
			return done.Task;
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
