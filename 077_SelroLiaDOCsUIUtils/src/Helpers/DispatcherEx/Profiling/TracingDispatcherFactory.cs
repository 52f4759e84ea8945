using SelroLia.DOCs.Common.Helpers.MultiThreading.Executors;
using SelroLia.DOCs.Common.Helpers.MultiThreading.Processors;

namespace SelroLia.DOCs.UI.Utils.Helpers.DispatcherEx.Profiling
{
    /// <summary>
    /// Фабрика создающая диспетчер и его профилировщик вместе.
    /// </summary>
    internal static class TracingDispatcherFactory
    {
        public static (IDispatcherWrapper, IProfiler) Create(IDispatcherWrapper dispatcher, ProfilingOptions options)
        {
            // One executor serves both FIFO processors, so raw events and aggregated events are
            // processed on the same ordered queue.
            var executor = new FifoActionExecutor("DispatcherProfilerExecutor", new ThreadPoolExecutor(), options.OnError);

            //Дерево.
            ProfilerTreeBuilder treeBuilder = new ProfilerTreeBuilder();
            //Дерево строится в fifo очереди.
            FifoItemsProcessor<AggregatedTracingEvent> aggregatedProcessor = new FifoItemsProcessor<AggregatedTracingEvent>(executor, treeBuilder.AddToTree);

            //Событий почти в 2 раза больше чем агрегированных. Т.к. обработка может занять дольше, чем приходят события ставим в очередь.
            TracingEventAggregator aggregator = new TracingEventAggregator(aggregatedProcessor);
            // Raw events are queued here before aggregation. TracingDispatcherWrapper posts from
            // the caller and UI threads, and the aggregator's dictionaries are not locked, so all
            // processing has to go through this queue.
            FifoItemsProcessor<TracingEventInfo> processor = new FifoItemsProcessor<TracingEventInfo>(executor, aggregator.Process);

            //Диспетчер.
            TracingDispatcherWrapper dispatcherWrapper = new TracingDispatcherWrapper(dispatcher, processor);

            //Обвязка
            Profiler profiler = new Profiler(options.SaveAction, executor, treeBuilder, aggregatedProcessor, aggregator, processor, dispatcherWrapper);

            return (dispatcherWrapper, profiler);
        }
    }
}
