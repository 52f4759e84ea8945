/*
 * Defines two container contracts for intervals. The base contract exposes a single Interval, and
 * the derived one can also build a new interval from two endpoints and their inclusion flags. The
 * generic constraints tie the point, delta, interval and operations types together, so every
 * interval is a struct bound to its own operations type.
 */
using System;

namespace SelroLia.DOCs.Common.DataStructures.Intervals
{
	public interface IIntervalContainerWithCreation<TPoint, TDelta, out TInterval, TIntervalOperations, out TCreatedInterval> : 
		IIntervalContainer<TPoint, TDelta, TInterval, TIntervalOperations>
		where TPoint : IComparable<TPoint>, IEquatable<TPoint>
		where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TIntervalOperations>
		where TIntervalOperations : IIntervalOperations<TPoint, TDelta, TIntervalOperations> 
		where TCreatedInterval : IIntervalContainerWithCreation<TPoint, TDelta, TInterval, TIntervalOperations, TCreatedInterval>
	{
		/// <summary>
		/// The result type is itself constrained to this interface, so a created value can create
		/// further values of the same type.
		/// </summary>
		TCreatedInterval Create(TPoint start, TPoint end, bool includeStart, bool includeEnd);
	}

	public interface IIntervalContainer<TPoint, TDelta, out TInterval, TIntervalOperations>
		where TPoint : IComparable<TPoint>, IEquatable<TPoint>
		where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TIntervalOperations>
		where TIntervalOperations : IIntervalOperations<TPoint, TDelta, TIntervalOperations>
	{
		TInterval Interval { get; }
	}
}
