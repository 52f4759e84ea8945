/*
 * Wraps another dispatcher wrapper so that every Invoke and BeginInvoke call emits tracing events
 * to a FIFO items processor. The first is an enqueue event carrying the caller's stack trace,
 * priority and thread. Next comes a wrapping-completed event. Begin and end events follow when the
 * delegate actually runs. All events of one call share a fresh Guid and the run number read at
 * enqueue time. After IncreaseRun, events carrying an older run number are dropped in AddEvent.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using SelroLia.DOCs.Common.Helpers.MultiThreading.Processors;

namespace SelroLia.DOCs.UI.Utils.Helpers.DispatcherEx.Profiling
{
    /// <summary>
    /// Обертка над диспетчером, который генерирует события трассировки.
    /// </summary>
    internal class TracingDispatcherWrapper : IDispatcherWrapper
    {
        private readonly object _locker = new object();
        private readonly IDispatcherWrapper _dispatcherWrapper;
        private readonly IFifoItemsProcessor<TracingEventInfo> _processor;

        /// <summary>
        /// Текущий номер запуска. Инкреиментируется, для сброса, при <see cref="IncreaseRun()"/> Чтобы потом могли быть обработаны методы сгенерированные до паузы.
        /// </summary>
        private int _runId = 0;

        /// <summary>
        /// Конструктор.
        /// </summary>
        public TracingDispatcherWrapper(IDispatcherWrapper dispatcherWrapper, IFifoItemsProcessor<TracingEventInfo> processor)
        {
            _dispatcherWrapper = dispatcherWrapper;
            _processor = processor;
        }

        /// <inheritdoc />
        public bool IsAlive => _dispatcherWrapper.IsAlive;

        /// <inheritdoc />
        public bool CheckAccess()
        {
            return _dispatcherWrapper.CheckAccess();
        }

        /// <inheritdoc />
        public object Invoke(Delegate method, DispatcherPriority priority, params object[] args)
        {
            (Guid opId, int runId) = ProcessEnqueue(new StackTrace(), method, priority);

            // The inner dispatcher receives the wrapper, not the original delegate, and no
            // arguments; the arguments travel inside the wrapper's closure and the delegate's
            // return value comes back through it.
            return _dispatcherWrapper.Invoke(WrapDelegate(method, opId, runId, args), priority);
        }

        /// <inheritdoc />
        public DispatcherOperation BeginInvoke(Delegate method, DispatcherPriority priority, params object[] args)
        {
            (Guid opId, int runId) = ProcessEnqueue(new StackTrace(), method, priority);

            return _dispatcherWrapper.BeginInvoke(WrapDelegate(method, opId, runId, args), priority);
        }

        /// <inheritdoc />
        public DispatcherOperation BeginInvoke(Action method, DispatcherPriority priority)
        {
            // The null literal becomes a null args array, which is passed on to DynamicInvoke;
            // that suits a parameterless delegate.
            return BeginInvoke(method, priority, null);
        }

        public DispatcherOperation BeginInvoke<T>(Func<T> method, DispatcherPriority priority)
        {
            // Routes to the Delegate overload as well, so the function's result becomes the
            // wrapper's return value.
            return BeginInvoke(method, priority, null);
        }

        private Delegate WrapDelegate(Delegate action, Guid opId, int runId, params object[] args)
        {
            //Оборачиваем делегат регистрируя события начала и конца выполнения.
            Func<object> wrapper = () =>
            {
                // The begin event is recorded on the thread that runs the wrapper, right before
                // the real delegate.
                OnStart(opId, runId);
                try
                {
                    // DynamicInvoke wraps any exception thrown by the delegate in a
                    // TargetInvocationException.
                    return action.DynamicInvoke(args);
                }
                finally
                {
                    // Inside finally, so an end event is produced even when the delegate throws.
                    OnEnd(opId, runId);
                }
            };

            // Added before the wrapper is handed to the inner dispatcher, so on the calling thread
            // it always follows the enqueue event and precedes the begin event.
            WrappingCompletedEventInfo eventInfo = new WrappingCompletedEventInfo(opId, DateTime.Now, Stopwatch.GetTimestamp());
            AddEvent(eventInfo, runId);

            return wrapper;
        }

        private (Guid OpId, int RunId) ProcessEnqueue(StackTrace stackTrace, Delegate @delegate, DispatcherPriority priority)
        {
            // Both a wall-clock time and a Stopwatch tick count are taken for each event; the
            // stack trace is created by the caller, so its top frame is Invoke or BeginInvoke.
            DateTime timeStamp = DateTime.Now;
            long stopWatchTimeStamp = Stopwatch.GetTimestamp();
            Guid opId = Guid.NewGuid();
            // Read once and captured, so every later event of this operation is checked against
            // the same run.
            var runId = GetRun();
            Thread thread = Thread.CurrentThread;
            EnqueueTracingEventInfo eventInfo = new EnqueueTracingEventInfo(opId, timeStamp, stopWatchTimeStamp, stackTrace, @delegate, priority, thread.ManagedThreadId, thread.Name);
            AddEvent(eventInfo, runId);
            return (opId, runId);
        }

        private void OnStart(Guid opId, int runId)
        {
            DateTime timeStamp = DateTime.Now;
            long stopWatchTimeStamp = Stopwatch.GetTimestamp();
            BeginExecuteTracingEventInfo eventInfo = new BeginExecuteTracingEventInfo(opId, timeStamp, stopWatchTimeStamp);
            AddEvent(eventInfo, runId);
        }

        private void OnEnd(Guid opId, int runId)
        {
            DateTime timeStamp = DateTime.Now;
            long stopWatchTimeStamp = Stopwatch.GetTimestamp();
            EndExecuteTracingEventInfo eventInfo = new EndExecuteTracingEventInfo(opId, timeStamp, stopWatchTimeStamp);
            AddEvent(eventInfo, runId);
        }

        private void AddEvent(TracingEventInfo ev, int runId)
        {
            //Если значение отличается, значит подготовка к паузе уже началась. Передавать события не будем. 
            lock (_locker)
            {
                if (runId != _runId)
                {
                    return;
                }
            }
            _processor.Add(ev);
        }

        private int GetRun()
        {
            lock (_locker)
            {
                return _runId;
            }
        }

        /// <summary>
        /// Operations already queued keep their old run number; for example, an operation queued in
        /// run 0 that starts after this call bumps the counter to 1 has its begin and end events
        /// dropped.
        /// </summary>
        public void IncreaseRun()
        {
            lock (_locker)
            {
                _runId++;
            }
        }
    }
}
