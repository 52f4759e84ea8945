/*
 * Runs one-shot and repeating callbacks whose targets are held only by weak references, so a
 * collected or disposed action drops out of the schedule on its own. Start and Repeat create an
 * EventRecord and post it to a single FIFO executor. The executor keeps the records in a list
 * sorted by due time in descending order, so the soonest record sits at the end. CheckAndRun runs
 * every due record, then arms a Task.Delay wakeup of at most 100 ms that posts CheckAndRun back to
 * the executor. The queue is changed only inside work items on that executor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Helpers.MultiThreading.Executors;

namespace SelroLia.DOCs.Common.Helpers.Timers
{
    public static class WeakMultiTimer
    {
        private static readonly Lazy<WeakMultiTimerImpl> _instance = new Lazy<WeakMultiTimerImpl>(() => new WeakMultiTimerImpl());

        /// <summary>
        /// The returned handle is the record itself. Disposing it clears the weak target, and the
        /// record is removed the next time the queue is checked.
        /// </summary>
        public static IDisposable Start(ITimerAction action, TimeSpan delay)
        {
            return _instance.Value.Start(action, delay);
        }

        public static IDisposable Repeat(ITimerAction action, TimeSpan delay)
        {
            return _instance.Value.Repeat(action, delay);
        }

        #region Implementation

        private class EventRecord : IDisposable
        {
            /// <summary>
            /// The timer does not keep the action alive. Once the target is collected or cleared,
            /// IsActive turns false.
            /// </summary>
            private readonly WeakReference<ITimerAction> _actionReference;
            /// <summary>
            /// The period in Stopwatch ticks, added to TimestampToStart after each repeating run.
            /// </summary>
            private readonly long _delay;
            private readonly bool _isRepeat;

            public EventRecord(ITimerAction action, long timestampToStart, bool repeat, long delay)
            {
                _actionReference = new WeakReference<ITimerAction>(action);
                TimestampToStart = timestampToStart;
                _isRepeat = repeat;
                _delay = delay;
            }

            public long TimestampToStart { get; private set; }

            public bool IsActive =>
                _actionReference.TryGetTarget(out ITimerAction action) && action != null;

            /// <summary>
            /// The finally block runs even when the action throws. A repeating record advances from
            /// its previous due time, not from now: due at 1000 with a delay of 300, it becomes
            /// 1300 even if it ran late. A one-shot record is cleared, so it becomes inactive.
            /// </summary>
            public void Run()
            {
                try
                {
                    if (_actionReference.TryGetTarget(out ITimerAction action) && action != null)
                        action.Run();
                }
                finally
                {
                    if (_isRepeat)
                        TimestampToStart += _delay;
                    else
                        _actionReference.SetTarget(null);
                }
            }

            public void Dispose()
            {
                _actionReference.SetTarget(null);
            }
        }

        private class WeakMultiTimerImpl : IDisposable
        {
            private readonly List<EventRecord> _queue = new List<EventRecord>();
            private readonly FifoActionExecutor _executor = new FifoActionExecutor("WeakTimerQueue");
            private static readonly TimeSpan _maxOneShotDelay = TimeSpan.FromMilliseconds(100);

            private long _nextWakeupTimestamp = long.MaxValue;
            
            public IDisposable Start(ITimerAction action, TimeSpan delay)
            {
                return Start(action, delay, repeat: false);
            }

            public IDisposable Repeat(ITimerAction action, TimeSpan delay)
            {
                return Start(action, delay, repeat: true);
            }

            /// <summary>
            /// The due time is taken from the caller's clock reading, so waiting in the executor
            /// does not push it back. A handle disposed before AddAndStart runs just adds an
            /// inactive record.
            /// </summary>
            private IDisposable Start(ITimerAction action, TimeSpan delay, bool repeat)
            {
                var current = Stopwatch.GetTimestamp();
                var delayInStopwatchTicks = StopwatchHelper.TimeSpanToStopwatchTicks(delay);
                var wakeupTimestamp = current + delayInStopwatchTicks;
                
                var res = new EventRecord(action, timestampToStart:wakeupTimestamp, repeat, delayInStopwatchTicks);

                _executor.Add(
                    () => AddAndStart(res));
                return res;
            }

            private void AddAndStart(EventRecord record)
            {
                _queue.Add(record);

                ResortQueue();
                CheckAndRun();
            }

            /// <summary>Runs in worker thread</summary>
            private void CheckAndRun()
            {
                if (_queue.Count == 0)
                    return;

                var current = Stopwatch.GetTimestamp();
                EventRecord? processingRecord = null;

                // Each pass looks at the last element, which has the smallest timestamp. Because
                // `current` is read once, a repeating record that is several periods behind runs
                // repeatedly here until its due time passes `current`.
                while (_queue.Count > 0)
                {
                    var indexToStart = _queue.Count - 1;
                    processingRecord = _queue[indexToStart];

                    if (!processingRecord.IsActive)
                    {
                        _queue.RemoveAt(indexToStart);
                        continue;
                    }

                    if (processingRecord.TimestampToStart > current)
                        break;
                    
                    try
                    {
                        processingRecord.Run();
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError(ex.ToString());
                    }
                    // A finished one-shot record stays at the end and is removed on the next pass.
                    // A repeating record needs re-sorting because its time moved.
                    if (processingRecord.IsActive)
                        ResortQueue();
                }

                // After a break, processingRecord is the earliest active record that is not yet
                // due.
                if (_queue.Count == 0 || processingRecord == null)
                    return;

                DelayTo(processingRecord.TimestampToStart, current);
            }

            private void ResortQueue()
            {
                // Negating the comparison sorts in descending order. For due times 5, 9 and 2 the
                // order becomes 9, 5, 2, so the soonest record is taken from the end.
                _queue.Sort((x, y) => -1 * x.TimestampToStart.CompareTo(y.TimestampToStart));
            }

            /// <summary>Runs in worker thread</summary>
            private void DelayTo(long wantedWakeupTimestamp, long currentTimestamp)
            {
                // An earlier or equal wakeup is already pending, and that check will reschedule.
                if (_nextWakeupTimestamp < wantedWakeupTimestamp)
                    return;

                // For a record due in 250 ms, the cap gives a 100 ms wait, followed by another
                // check.
                var delay = StopwatchHelper.StopwatchTicksToTimeSpan(wantedWakeupTimestamp - currentTimestamp);
                // Not to hang infinitely
                if (delay > _maxOneShotDelay)
                    delay = _maxOneShotDelay;

                _nextWakeupTimestamp = wantedWakeupTimestamp;
                Delay(delay);
            }

            /// <summary>
            /// The continuation clears the pending marker so the next DelayTo always arms a wakeup.
            /// It then queues CheckAndRun so the queue is still touched only on the executor.
            /// </summary>
            private async void Delay(TimeSpan delay)
            {
                await Task.Delay(delay).ConfigureAwait(true);
                // New delay can be scheduled while awaiting
                _nextWakeupTimestamp = long.MaxValue;

                _executor.Add(CheckAndRun);
            }

            #region Dispose

            public void Dispose()
            {
                _executor.Dispose();
                GC.SuppressFinalize(this);
            }

            #endregion
        }

        #endregion
    }
}
