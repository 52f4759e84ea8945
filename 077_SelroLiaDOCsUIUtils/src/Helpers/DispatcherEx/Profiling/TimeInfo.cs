/*
 * Pairs a wall-clock DateTime with a raw Stopwatch tick count taken at the same moment; durations
 * are computed from the tick values only.
 */
using System;

namespace SelroLia.DOCs.UI.Utils.Helpers.DispatcherEx.Profiling
{
    /// <summary>
    /// Информация о времени.
    /// </summary>
    public struct TimeInfo
    {
        public readonly DateTime TimeStamp;
        public readonly long StopWatchTimeStamp;
        public TimeInfo(DateTime timeStamp, long stopWatchTimeStamp)
        {
            TimeStamp = timeStamp;
            StopWatchTimeStamp = stopWatchTimeStamp;
        }
    }
}
