using System;

namespace SelroLia.DOCs.Common.DataStructures.Intervals
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Common.Intervals.CodeGenerator", "17.5.0.641")]
    public class DoubleIntervalMap<T> : IntervalMap<T, DoubleInterval, System.Double, System.Double, DoubleInterval.DoubleOperations> where T : IDoubleIntervalContainer
    {
        public DoubleIntervalMap() : base(Double.MaxValue, Double.MinValue, 0)
        {
        }
    }
}
