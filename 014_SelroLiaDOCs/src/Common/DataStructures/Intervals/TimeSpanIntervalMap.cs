using System;

namespace SelroLia.DOCs.Common.DataStructures.Intervals
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Common.Intervals.CodeGenerator", "17.5.0.641")]
    public class TimeSpanIntervalMap<T> : IntervalMap<T, TimeSpanInterval, System.TimeSpan, System.TimeSpan, TimeSpanInterval.TimeSpanOperations> where T : ITimeSpanIntervalContainer
    {
        public TimeSpanIntervalMap() : base(TimeSpan.MaxValue, TimeSpan.MinValue, new TimeSpan())
        {
        }
    }
}
