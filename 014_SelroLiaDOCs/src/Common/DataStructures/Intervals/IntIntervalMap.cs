using System;

namespace SelroLia.DOCs.Common.DataStructures.Intervals
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Common.Intervals.CodeGenerator", "17.5.0.641")]
    public class IntIntervalMap<T> : IntervalMap<T, IntInterval, System.Int32, System.Int32, IntInterval.IntOperations> where T : IIntIntervalContainer
    {
        public IntIntervalMap() : base(Int32.MaxValue, Int32.MinValue, 0)
        {
        }
    }
}
