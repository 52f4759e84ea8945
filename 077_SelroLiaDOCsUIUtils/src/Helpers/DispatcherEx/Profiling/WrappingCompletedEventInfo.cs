using System;

namespace SelroLia.DOCs.UI.Utils.Helpers.DispatcherEx.Profiling
{
    /// <summary>
    /// Информация о событии завершения обертывания делегата.
    /// </summary>
    internal class WrappingCompletedEventInfo : TracingEventInfo
    {
        /// <summary>
        /// Adds no data of its own. The type alone tells the aggregator which slot to fill.
        /// </summary>
        public WrappingCompletedEventInfo(Guid id, DateTime timeStamp, long stopWatchTimeStamp)
            : base(id, timeStamp, stopWatchTimeStamp)
        {
        }
    }
}
