/*
 * Declares the flag bits and rounding modes that go with intervals, and the interval contract
 * itself: endpoints, inclusion and infinity flags, and the operations object for its point type.
 */
using System;

namespace SelroLia.DOCs.Common.DataStructures.Intervals
{
	/// <summary>
	/// Each member is a distinct bit, so members combine; for example, a closed finite interval is
	/// IncludeStart | IncludeEnd, value 3.
	/// </summary>
	[Flags]
	public enum IntervalFlags
	{
		None = 0,
		IncludeStart = 0x1,
		IncludeEnd = 0x2,
		IsEndInfinite = 0x4,
		IsStartInfinite = 0x8,
	}

	public enum LengthRoundMode
	{
		NoRound,
		Round,
		Floor,
		Ceiling,
	}

	/// <summary>
	/// An interval is its own created type, so Create yields another value of the same struct.
	/// </summary>
	public interface IInterval<TPoint, TDelta, TInterval, TIntervalOperations> : IIntervalContainerWithCreation<TPoint, TDelta, TInterval, TIntervalOperations, TInterval>
		where TPoint : IComparable<TPoint>, IEquatable<TPoint>
		where TInterval : struct, IInterval<TPoint, TDelta, TInterval, TIntervalOperations>
		where TIntervalOperations : IIntervalOperations<TPoint, TDelta, TIntervalOperations>
	{
		TIntervalOperations Operations { get; }

		TPoint Start { get; }

		TPoint End { get; }

		bool IncludeStart { get; }

		bool IncludeEnd { get; }

		bool IsEndInfinite { get; }

		bool IsStartInfinite { get; }
	}
}
