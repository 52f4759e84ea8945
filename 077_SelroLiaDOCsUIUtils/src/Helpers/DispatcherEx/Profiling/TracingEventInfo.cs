/*
 * Base type for the tracing events: the operation Guid that links the events of one dispatcher
 * call, and the moment recorded as a DateTime and Stopwatch pair.
 */
using System;

namespace SelroLia.DOCs.UI.Utils.Helpers.DispatcherEx.Profiling
{
    /// <summary>
    /// Информация о событии трассировки.
    /// </summary>
    public class TracingEventInfo
    {
        public readonly Guid Id;
        public readonly TimeInfo TimeStamp;

        public TracingEventInfo(Guid id, DateTime timeStamp, long stopWatchTimeStamp)
        {
            Id = id;
            TimeStamp = new TimeInfo(timeStamp, stopWatchTimeStamp);
        }
    }
}
