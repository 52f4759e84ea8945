using System;
using System.Diagnostics;

namespace SelroLia.DOCs.Common.Helpers
{
    /// <summary>
    /// Converts between Stopwatch timestamp ticks (Stopwatch.Frequency per second) and TimeSpan
    /// ticks (10 000 000 per second).
    /// </summary>
    public static class StopwatchHelper
    {
        private static readonly double _timeSpanTicksPerStopwatchTick = (double)TimeSpan.TicksPerSecond / Stopwatch.Frequency;

        public static TimeSpan StopwatchTicksToTimeSpan( long stopwatchTicks )
        {
            return TimeSpan.FromTicks((long)(stopwatchTicks * _timeSpanTicksPerStopwatchTick));
        }

        public static long TimeSpanToStopwatchTicks( TimeSpan timeSpan )
        {
            return (long)(timeSpan.Ticks / _timeSpanTicksPerStopwatchTick);
        }
    }
}
