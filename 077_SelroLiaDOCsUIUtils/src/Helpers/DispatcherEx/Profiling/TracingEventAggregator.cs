/*
 * Receives batches of tracing events from the FIFO processor and groups them by operation Guid
 * until the enqueue, wrapping, begin and end events are all present. A complete group is turned
 * into one AggregatedTracingEvent holding the wait and execution durations, the method name and
 * the enqueuing stack as strings, and it is forwarded to the next processor. Method names are
 * rendered once per MethodBase and cached. The dictionaries have no locking, so Process and Reset
 * are expected to run one at a time, as the single FIFO consumer does.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.Helpers.MultiThreading.Processors;
using SelroLia.DOCs.UI.Utils.Helpers.DispatcherEx.Profiling.Reflection;

namespace SelroLia.DOCs.UI.Utils.Helpers.DispatcherEx.Profiling
{
    /// <summary>
    /// Агрегатор событий трассировки, объединяет события одной операции.
    /// </summary>
    internal class TracingEventAggregator
    {
        private readonly IFifoItemsProcessor<AggregatedTracingEvent> _aggregatedProcessor;
        /// <summary>
        /// Incomplete operations keyed by Guid; an operation whose remaining events were dropped
        /// stays here until Reset.
        /// </summary>
        private readonly Dictionary<Guid, AggregationEventInfo> _items = new Dictionary<Guid, AggregationEventInfo>();
        /// <summary>
        /// Filled lazily by GetMethodStr and not cleared by Reset.
        /// </summary>
        private readonly Dictionary<MethodBase, string> _methodsCache = new Dictionary<MethodBase, string>();

        public TracingEventAggregator(IFifoItemsProcessor<AggregatedTracingEvent> aggregatedProcessor)
        {
            _aggregatedProcessor = aggregatedProcessor;
        }

        /// <summary>
        /// Drops only the pending partial operations; the method string cache is kept.
        /// </summary>
        public void Reset()
        {
            _items.Clear();
        }

        /// <summary>
        /// Events of one operation may come in any order and across batches; the first one creates
        /// the entry. A second event of the same kind overwrites the first, and an unknown event
        /// type throws, leaving the rest of the batch unprocessed.
        /// </summary>
        public void Process(IEnumerable<TracingEventInfo> events)
        {
            foreach (TracingEventInfo eventInfo in events)
            {
                var data = _items.GetOrAdd(eventInfo.Id, () => new AggregationEventInfo());

                switch (eventInfo)
                {
                    case BeginExecuteTracingEventInfo x:
                        data.BeginExecute = x;
                        break;
                    case EndExecuteTracingEventInfo x:
                        data.EndExecute = x;
                        break;
                    case EnqueueTracingEventInfo x:
                        data.Enqueue = x;
                        break;
                    case WrappingCompletedEventInfo x:
                        data.WrappingCompleted = x;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(eventInfo));
                }

                // Removing before forwarding keeps the entry from being forwarded again if a stray
                // event with the same id arrives later.
                if (data.IsFull)
                {
                    _items.Remove(eventInfo.Id);
                    _aggregatedProcessor.Add(Aggregate(data));
                }
            }
        }

        private AggregatedTracingEvent Aggregate(AggregationEventInfo aggregationEventInfo)
        {
            var enqueue = aggregationEventInfo.Enqueue;
            // This is the method of the caller's original delegate, not the wrapper lambda, so the
            // output names the real work.
            var methodStr = GetMethodStr(enqueue.Delegate.Method);
            var stackTraceStr = ConvertStackTrace(enqueue.StackTrace);

            //Тиков в секунду нет, используем Ticks.
            var end = aggregationEventInfo.EndExecute;
            var begin = aggregationEventInfo.BeginExecute;
            var wrapping = aggregationEventInfo.WrappingCompleted;

            // Stopwatch ticks, e.g. wrapping at 800, begin at 1000 and end at 1500 give a wait of
            // 200 ticks and an execution of 500 ticks, converted to TimeSpan by StopwatchHelper.
            long executeTicks = end.TimeStamp.StopWatchTimeStamp - begin.TimeStamp.StopWatchTimeStamp;
            long wrappingTicks = begin.TimeStamp.StopWatchTimeStamp - wrapping.TimeStamp.StopWatchTimeStamp;

            return new AggregatedTracingEvent(
                enqueue.Id,
                enqueue.TimeStamp,
                wrapping.TimeStamp,
                begin.TimeStamp,
                end.TimeStamp,
                stackTraceStr,
                methodStr,
                enqueue.Priority,
                enqueue.ThreadId,
                enqueue.ThreadName,
                StopwatchHelper.StopwatchTicksToTimeSpan(wrappingTicks),
                StopwatchHelper.StopwatchTicksToTimeSpan(executeTicks)
            );
        }

        /// <summary>
        /// GetFrames can return null, in which case an empty array is returned instead.
        /// </summary>
        private string[] ConvertStackTrace(StackTrace stackTrace)
        {
            var frames = stackTrace.GetFrames();

            var methods = frames?.Select(x => x.GetMethod())
                .Select(GetMethodStr)
                .ToArray();

            return methods ?? Array.Empty<string>();
        }

        /// <summary>
        /// If MethodStringConverter throws, the fallback is the declaring type name, a space and
        /// the method name; with no declaring type this becomes " Name". The fallback is cached as
        /// well.
        /// </summary>
        private string GetMethodStr(MethodBase info)
        {
            return _methodsCache.GetOrAdd(info, () =>
            {
                try
                {
                    return MethodStringConverter.MethodToString(info);
                }
                catch (Exception)
                {
                    return info.DeclaringType?.Name + " " + info.Name;
                }
            });
        }

        /// <summary>
        /// Mutable collector for one operation; IsFull turns true only once all four event kinds
        /// have arrived.
        /// </summary>
        private class AggregationEventInfo
        {
            public EnqueueTracingEventInfo Enqueue;
            public WrappingCompletedEventInfo WrappingCompleted;
            public BeginExecuteTracingEventInfo BeginExecute;
            public EndExecuteTracingEventInfo EndExecute;


            public bool IsFull => 
                Enqueue != null && 
                WrappingCompleted != null && 
                BeginExecute != null && 
                EndExecute != null;
        }
    }
}
