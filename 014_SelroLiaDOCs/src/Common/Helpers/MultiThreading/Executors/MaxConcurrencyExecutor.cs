using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.Common.Helpers.MultiThreading.Executors
{
	/// <summary>
	/// Runs the added actions on pool threads, in the order they were added, at most
	/// maxConcurrency (by default the processor count) at a time. An action that throws does not
	/// stop the others. After Dispose, actions not yet started are dropped.
	/// </summary>
	public class MaxConcurrencyExecutor : IDisposable
	{
		private readonly Queue<Action> _queue = new Queue<Action>();
		private readonly int _maxConcurrency;
		private int _running;
		private bool _disposed;

		public MaxConcurrencyExecutor(string name, int maxConcurrency = 0)
		{
			Name = name;
			_maxConcurrency = maxConcurrency > 0 ? maxConcurrency : Environment.ProcessorCount;
		}

		public string Name { get; }

		public void Add(Action action)
		{
			if (action == null)
				throw new ArgumentNullException(nameof(action));

			lock (_queue)
			{
				if (_disposed)
					return;
				_queue.Enqueue(action);
				if (_running >= _maxConcurrency)
					return;
				_running++;
			}

			Task.Factory.StartNew(RunQueue, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
		}

		/// <summary>
		/// Adds an asynchronous action; its slot is held until the returned task ends, so the
		/// actions' work keeps the order in which they were added.
		/// </summary>
		public void Add(Func<Task> action)
		{
			if (action == null)
				throw new ArgumentNullException(nameof(action));

			Add(() => action().GetAwaiter().GetResult());
		}

		private void RunQueue()
		{
			while (true)
			{
				Action action;
				lock (_queue)
				{
					if (_disposed || _queue.Count == 0)
					{
						_running--;
						return;
					}
					action = _queue.Dequeue();
				}

				try
				{
					action();
				}
				catch (Exception e)
				{
					System.Diagnostics.Trace.TraceError("{0}: {1}", Name, e);
				}
			}
		}

		public void Dispose()
		{
			lock (_queue)
			{
				_disposed = true;
				_queue.Clear();
			}
		}
	}
}
