/*
 * Extends the read-only interval container with a way to replace its interval. An implementer
 * exposes the current value through Interval, and SetInterval swaps in a whole new one.
 */
using System;

namespace SelroLia.DOCs.Common.DataStructures.Intervals
{
	public interface IEditableIntervalContainer<TPoint, TDelta, TInterval, TIntervalOperations> : IIntervalContainer<TPoint, TDelta, TInterval, TIntervalOperations>
		where TPoint : IComparable<TPoint>, IEquatable<TPoint>
		where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TIntervalOperations>
		where TIntervalOperations : IIntervalOperations<TPoint, TDelta, TIntervalOperations>
	{
		void SetInterval(TInterval newInterval);
	}
}
