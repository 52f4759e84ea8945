using System;
using System.Diagnostics;
using System.Windows.Threading;

namespace SelroLia.DOCs.UI.Utils.Helpers.DispatcherEx.Profiling
{
    /// <summary>
    /// A delegate put into the dispatcher's queue: where from (stack trace and thread), what and
    /// with which priority.
    /// </summary>
    internal class EnqueueTracingEventInfo : TracingEventInfo
    {
        public readonly StackTrace StackTrace;
        public readonly Delegate Delegate;
        public readonly DispatcherPriority Priority;
        public readonly int ThreadId;
        public readonly string ThreadName;

        public EnqueueTracingEventInfo(Guid id, DateTime timeStamp, long stopWatchTimeStamp, StackTrace stackTrace, Delegate @delegate, DispatcherPriority priority, int threadId, string threadName)
            : base(id, timeStamp, stopWatchTimeStamp)
        {
            StackTrace = stackTrace;
            Delegate = @delegate;
            Priority = priority;
            ThreadId = threadId;
            ThreadName = threadName;
        }
    }

    /// <summary>
    /// The dispatcher began running the delegate.
    /// </summary>
    internal class BeginExecuteTracingEventInfo : TracingEventInfo
    {
        public BeginExecuteTracingEventInfo(Guid id, DateTime timeStamp, long stopWatchTimeStamp)
            : base(id, timeStamp, stopWatchTimeStamp)
        {
        }
    }

    /// <summary>
    /// The delegate ended (returned or threw).
    /// </summary>
    internal class EndExecuteTracingEventInfo : TracingEventInfo
    {
        public EndExecuteTracingEventInfo(Guid id, DateTime timeStamp, long stopWatchTimeStamp)
            : base(id, timeStamp, stopWatchTimeStamp)
        {
        }
    }

    /// <summary>
    /// One dispatcher operation with its four events: when it was queued, wrapped, begun and
    /// ended, from where, and how long it waited and ran.
    /// </summary>
    internal class AggregatedTracingEvent
    {
        public readonly Guid Id;
        public readonly TimeInfo Enqueue;
        public readonly TimeInfo WrappingCompleted;
        public readonly TimeInfo BeginExecute;
        public readonly TimeInfo EndExecute;
        public readonly string[] StackTrace;
        public readonly string Method;
        public readonly DispatcherPriority Priority;
        public readonly int ThreadId;
        public readonly string ThreadName;
        public readonly TimeSpan WaitingTime;
        public readonly TimeSpan ExecutionTime;

        public AggregatedTracingEvent(Guid id, TimeInfo enqueue, TimeInfo wrappingCompleted, TimeInfo beginExecute, TimeInfo endExecute,
            string[] stackTrace, string method, DispatcherPriority priority, int threadId, string threadName, TimeSpan waitingTime, TimeSpan executionTime)
        {
            Id = id;
            Enqueue = enqueue;
            WrappingCompleted = wrappingCompleted;
            BeginExecute = beginExecute;
            EndExecute = endExecute;
            StackTrace = stackTrace;
            Method = method;
            Priority = priority;
            ThreadId = threadId;
            ThreadName = threadName;
            WaitingTime = waitingTime;
            ExecutionTime = executionTime;
        }
    }
}
