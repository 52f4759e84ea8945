using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.Common.Helpers.MultiThreading.Executors
{
    /// <summary>
    /// Runs the added actions one at a time, in the order they were added, on pool threads. An
    /// action that throws does not stop the ones after it. After Dispose, added actions are
    /// dropped.
    /// </summary>
    public class FifoActionExecutor : IFifoActionExecutor
    {
        private readonly Queue<Action> _queue = new Queue<Action>();
        private bool _running;
        private bool _disposed;

        private readonly IActionExecutor _executor;
        private readonly Action<Exception> _onError;

        public FifoActionExecutor( string name )
        {
            Name = name;
        }

        /// <summary>
        /// The actions run on the given executor instead of pool threads, one at a time; an action
        /// that throws is reported to onError.
        /// </summary>
        public FifoActionExecutor( string name, IActionExecutor executor, Action<Exception> onError )
            : this(name)
        {
            _executor = executor ?? throw new ArgumentNullException(nameof(executor));
            _onError = onError;
        }

        public string Name { get; }

        public void Add( Action action )
        {
            if ( action == null )
                throw new ArgumentNullException(nameof(action));

            lock ( _queue )
            {
                if ( _disposed )
                    return;
                _queue.Enqueue(action);
                if ( _running )
                    return;
                _running = true;
            }

            if ( _executor != null )
                _executor.Add(RunQueue);
            else
                Task.Run(RunQueue);
        }

        private void RunQueue()
        {
            while ( true )
            {
                Action action;
                lock ( _queue )
                {
                    if ( _disposed || _queue.Count == 0 )
                    {
                        _running = false;
                        return;
                    }
                    action = _queue.Dequeue();
                }

                try
                {
                    action();
                }
                catch ( Exception e )
                {
                    if ( _onError != null )
                        _onError(e);
                    else
                        System.Diagnostics.Trace.TraceError("{0}: {1}", Name, e);
                }
            }
        }

        public void Dispose()
        {
            lock ( _queue )
            {
                _disposed = true;
                _queue.Clear();
            }
        }
    }

    /// <summary>
    /// Runs the added actions in order on one background thread of its own, started on first
    /// use. maxQueueLength above zero makes Add wait while that many actions are waiting;
    /// -1 means no limit. Dispose lets the queued actions finish and ends the thread.
    /// </summary>
    public class DedicatedThreadExecutor : IFifoActionExecutor
    {
        private readonly System.Collections.Concurrent.BlockingCollection<Action> _queue;
        private readonly Thread _thread;

        public DedicatedThreadExecutor( string name, int maxQueueLength = -1 )
        {
            Name = name;
            _queue = maxQueueLength > 0
                ? new System.Collections.Concurrent.BlockingCollection<Action>(maxQueueLength)
                : new System.Collections.Concurrent.BlockingCollection<Action>();
            _thread = new Thread(Run) { IsBackground = true, Name = name };
            _thread.Start();
        }

        public string Name { get; }

        public void Add( Action action )
        {
            if ( action == null )
                throw new ArgumentNullException(nameof(action));

            if ( !_queue.IsAddingCompleted )
            {
                try
                {
                    _queue.Add(action);
                }
                catch ( InvalidOperationException )
                {
                    // Disposed meanwhile: the action is dropped.
                }
            }
        }

        private void Run()
        {
            foreach ( var action in _queue.GetConsumingEnumerable() )
            {
                try
                {
                    action();
                }
                catch ( Exception e )
                {
                    System.Diagnostics.Trace.TraceError("{0}: {1}", Name, e);
                }
            }
        }

        public void Dispose()
        {
            _queue.CompleteAdding();
        }
    }

    /// <summary>
    /// Runs each added action on a thread-pool thread, with no order between them.
    /// </summary>
    public class ThreadPoolExecutor : IActionExecutor
    {
        public void Add( Action action )
        {
            if ( action == null )
                throw new ArgumentNullException(nameof(action));

            ThreadPool.QueueUserWorkItem(_ => action());
        }

        public void Dispose()
        {
        }
    }
}
