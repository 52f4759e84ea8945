/*
 * Runs email work items one at a time on a single background thread, in priority order, while each
 * caller of Run blocks until its own item has run or been dropped. TaskQueue keeps items sorted
 * with higher Priority first and swaps out any queued item with equal Arguments. TaskScheduler
 * pairs every queued item with a ManualResetEvent in _waitingThreads. The worker dequeues under
 * _syncRoot, calls Method, records ResultState or Exception, then sets that event. Dispose stops
 * the loop, releases all waiters and joins the thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Data.Mail.Messages.Args;

namespace SelroLia.DOCs.Data.Mail
{
    public class TaskItem
    {
        public Action<EmailBaseArgs> Method { get; set; }
        public int Priority { get; set; }
        public EmailBaseArgs Arguments { get; set; }
        public Boolean ResultState { get; set; }
        public Exception Exception { get; set; }

        /// <summary>
        /// Two TaskItems are equal when their Arguments are equal, whatever their Method or
        /// Priority; anything that is not a TaskItem falls back to the base object comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            var thisCasted = obj as TaskItem;

            if (thisCasted == null)
            {
                return base.Equals(obj);
            }

            return Equals(Arguments, thisCasted.Arguments);
        }

        /// <summary>
        /// Hashes only Arguments, with 0 for null, to stay consistent with Equals for use as a
        /// dictionary key.
        /// </summary>
        public override int GetHashCode()
        {
            if (Arguments != null)
            {
                return Arguments.GetHashCode();
            }

            return 0;
        }
    }

    public class TaskQueue
    {
        private LinkedList<TaskItem> _queue;
        private object _syntRoot = new object();

        public TaskQueue()
        {
            _queue = new LinkedList<TaskItem>();
        }

        public TaskItem Enqueue(TaskItem item)
        {
            lock (_syntRoot)
            {
                // Find and Remove both use Equals, so an earlier queued item with the same
                // Arguments is taken out and returned to the caller.
                var result = _queue.Find(item);
                _queue.Remove(item);

                if (_queue.Count == 0)
                {
                    _queue.AddFirst(item);
                }
                else
                {
                    var added = false;

                    // Inserts before the first item of strictly lower priority, so equal
                    // priorities keep arrival order; with priorities 5,3,3,1 a new 3 goes after
                    // both 3s and before the 1.
                    foreach (var i in _queue)
                    {
                        if (i.Priority < item.Priority)
                        {
                            var itemNode = _queue.Find(i);

                            if (itemNode != null)
                            {
                                _queue.AddBefore(itemNode, item);
                                added = true;
                                break;
                            }
                        }
                    }

                    if (!added)
                    {
                        _queue.AddLast(item);
                    }
                }
                
                return result == null ? null : result.Value;
            }
        }

        public Boolean IsEmpty()
        {
            lock (_syntRoot)
            {
                return _queue.Count == 0;
            }
        }

        public TaskItem Dequeue()
        {
            lock (_syntRoot)
            {
                if (_queue.Count == 0)
                {
                    return null;
                }

                var item = _queue.FirstOrDefault();
                _queue.RemoveFirst();
                return item;
            }
        }

        public void Clear()
        {
            lock (_syntRoot)
            {
                _queue.Clear();
            }
        }
    }

    public sealed class TaskScheduler : IDisposable
    {
        private TaskQueue _queue;
        private Thread _thread;
        /// <summary>
        /// Holds the event each Run caller waits on for every item still in the queue.
        /// </summary>
        private Dictionary<TaskItem, ManualResetEvent> _waitingThreads;
        private ManualResetEvent _event;
        private Boolean _stoped;
        private TaskItem _item;

        private object _syncRoot = new object();

        public TaskScheduler()
        { 
            _queue = new TaskQueue();
            _waitingThreads = new Dictionary<TaskItem, ManualResetEvent>();
            // Starts signalled; the worker resets it before each wait.
            _event = new ManualResetEvent(true);
            _thread = new Thread(ProcessItems);
        }

        public void Run(TaskItem item)
        {
            ManualResetEvent waitForItem = null;

            lock (_syncRoot)
            {
                // item can be replaced in _queue by another input,
                // so we need to wait on _thread from the old item 
                // until it will be finished and new one will start processing in main thread
                var oldItem = _queue.Enqueue(item);

                if (oldItem != null)
                {
                    ManualResetEvent waitThread;

                    // The replaced item never runs, so its waiter is released here, and removing
                    // its entry lets the Add below use the new item as key.
                    if (_waitingThreads.TryGetValue(item, out waitThread))
                    {
                        _waitingThreads.Remove(item);
                        waitThread.Set();
                    }
                }

                waitForItem = new ManualResetEvent(false);
                _waitingThreads.Add(item, waitForItem);

                // The first Run starts the worker; later calls wake it from its wait on _event.
                if (_thread.ThreadState == ThreadState.Unstarted)
                    _thread.Start();
                else
                    _event.Set();

                // When a positive-priority item arrives while a priority-zero item runs, the
                // running item's Arguments are flagged to pause and cancel, and Run spins under
                // the lock until the worker clears _item after that Method returns.
                if (item.Priority > 0 && _item != null && _item.Priority == 0)
                {
                    _item.Arguments.Paused = true;
                    _item.Arguments.IsCancellationRequested = true;

                    do
                    {
                    }
                    while (_item != null);
                }

            }
            // Waits outside the lock so the worker can take _syncRoot to dequeue.
            waitForItem.WaitOne();
        }

        private void ProcessItems()
        {
            while (!_stoped)
            {
                TaskItem item = null;

                // Drains the queue before going back to waiting.
                while (true)
                {
                    ManualResetEvent waitingEvent = null;

                    lock (_syncRoot)
                    {
                        if ((item = _queue.Dequeue()) == null)
                        {
                            break;
                        }

                        // Removing the entry lets a later Run with equal Arguments register its
                        // own event while this item runs.
                        waitingEvent = _waitingThreads[item];
                        _waitingThreads.Remove(item);
                    }

                    try
                    {
                        // Run and Dispose read _item to find the running item.
                        _item = item;
                        item.Method(item.Arguments);
                        item.ResultState = true;
                    }
                    catch (Exception ex)
                    {
                        // A throwing Method does not stop the worker; the caller can read
                        // ResultState and Exception once Run returns.
                        item.ResultState = false;
                        item.Exception = ex;
                    }
                    finally
                    {
                        // Clearing _item ends the spin loops in Run and Dispose.
                        _item = null;
                        // signal, that thread was finished to avoid outer lock
                        waitingEvent.Set();
                    }
                }

                if (_stoped)
                {
                    break;
                }

                // wait for a new item
                _event.Reset();
                // Checking emptiness after the Reset keeps the worker from sleeping on an item
                // whose Set came before the Reset.
                if (_queue.IsEmpty() && !_stoped)
                    _event.WaitOne();
            }
        }

        public void Dispose()
        {
            // Set before taking the lock so the worker leaves its loops after the current item.
            _stoped = true;

            lock (_syncRoot)
            {
                _queue.Clear();

                // Releases every caller whose queued item was cleared without running.
                foreach (var waitThread in _waitingThreads.Values)
                    waitThread.Set();
                _waitingThreads.Clear();

                if (_item != null)
                {
                    // Asks the running item to cancel, then holds _syncRoot until its Method
                    // returns.
                    if (_item.Arguments != null)
                        _item.Arguments.IsCancellationRequested = true;

                    do
                    {
                    }
                    while (_item != null);
                }
            }

            // Wakes a waiting worker so it sees _stoped and exits; Join applies only if the thread
            // was started.
            _event.Set();
            if (_thread.ThreadState != ThreadState.Unstarted)
                _thread.Join();
            _event.Dispose();
        }
    }
}
