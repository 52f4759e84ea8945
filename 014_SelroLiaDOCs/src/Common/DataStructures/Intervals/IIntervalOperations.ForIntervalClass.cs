/*
 * Defines the point arithmetic, ordering, infinity sentinels and factory that Interval relies on.
 * The self-referencing type parameters let Create return the concrete interval type.
 */
namespace SelroLia.DOCs.Common.DataStructures.Intervals
{
    public interface IIntervalOperations<TPoint,TDelta,out TInterval,TIntervalOperations>
        where TInterval:Interval<TPoint,TDelta,TInterval,TIntervalOperations>
        where TIntervalOperations:IIntervalOperations<TPoint,TDelta,TInterval,TIntervalOperations>
    {
        TInterval Create(TPoint start, TPoint end,bool includeStart,bool includeEnd);

        TDelta Subtraction(TPoint a, TPoint b);

        TPoint Addition(TPoint a, TDelta b);

        int Compare(TPoint a, TPoint b);

        /// <summary>
        /// These sentinel points stand for the infinite ends. Interval compares its endpoints
        /// against them to set its infinity flags.
        /// </summary>
        TPoint NegInf
        {
            get;
        }
        TPoint PosInf
        {
            get;
        }

        TDelta DeltaNegInf
        {
            get;
        }
        TDelta DeltaPosInf
        {
            get;
        }
    }
}
