using System;

namespace SelroLia.DOCs.Common.DataStructures.Intervals
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Common.Intervals.CodeGenerator", "17.5.0.641")]
    public class LongIntervalMap<T> : IntervalMap<T, LongInterval, System.Int64, System.Int64, LongInterval.LongOperations> where T : ILongIntervalContainer
    {
        public LongIntervalMap() : base(Int64.MaxValue, Int64.MinValue, 0)
        {
        }
    }
}
