using System;

namespace SelroLia.DOCs.Common.DataStructures.Intervals
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Common.Intervals.CodeGenerator", "17.5.0.641")]
    public class DateTimeIntervalMap<T> : IntervalMap<T, DateTimeInterval, System.DateTime, System.TimeSpan, DateTimeInterval.DateTimeOperations> where T : IDateTimeIntervalContainer
    {
        public DateTimeIntervalMap() : base(DateTime.MaxValue, DateTime.MinValue, new TimeSpan())
        {
        }
    }
}
