using System;
using SelroLia.DOCs.Common.Helpers.MultiThreading.Executors;
using SelroLia.DOCs.Common.Helpers.MultiThreading.Processors;

namespace SelroLia.DOCs.UI.Utils.Helpers.DispatcherEx.Profiling
{
    /// <summary>
    /// Ties the tracing dispatcher's queues together. Its work runs on the profiler's FIFO
    /// executor, after the events already queued there.
    /// </summary>
    internal class Profiler : IProfiler
    {
        private readonly Action<string> _saveAction;
        private readonly IFifoActionExecutor _executor;
        private readonly ProfilerTreeBuilder _treeBuilder;
        private readonly IFifoItemsProcessor<AggregatedTracingEvent> _aggregatedProcessor;
        private readonly TracingEventAggregator _aggregator;
        private readonly IFifoItemsProcessor<TracingEventInfo> _processor;
        private readonly TracingDispatcherWrapper _dispatcherWrapper;

        public Profiler(Action<string> saveAction, IFifoActionExecutor executor, ProfilerTreeBuilder treeBuilder,
            IFifoItemsProcessor<AggregatedTracingEvent> aggregatedProcessor, TracingEventAggregator aggregator,
            IFifoItemsProcessor<TracingEventInfo> processor, TracingDispatcherWrapper dispatcherWrapper)
        {
            _saveAction = saveAction;
            _executor = executor;
            _treeBuilder = treeBuilder;
            _aggregatedProcessor = aggregatedProcessor;
            _aggregator = aggregator;
            _processor = processor;
            _dispatcherWrapper = dispatcherWrapper;
        }

        public bool IsSupportProfiling => true;

        public void Save()
        {
            _executor.Add(() => _saveAction?.Invoke(_treeBuilder.GetTreeText()));
        }

        /// <summary>
        /// Operations in flight are dropped (IncreaseRun), then the aggregator's incomplete ones
        /// and the tree.
        /// </summary>
        public void Reset()
        {
            _dispatcherWrapper.IncreaseRun();
            _executor.Add(() =>
            {
                _aggregator.Reset();
                _treeBuilder.Reset();
            });
        }
    }
}
