/*
 * Supplies the arithmetic that generic interval code needs for a point type. It covers point
 * differences as deltas, shifting a point by a delta, negation, conversion to and from double, and
 * infinity and zero sentinels.
 */
using System;

namespace SelroLia.DOCs.Common.DataStructures.Intervals
{
	public interface IIntervalOperations<TPoint, TDelta, TIntervalOperations>
		where TPoint : IComparable<TPoint>, IEquatable<TPoint>
		where TIntervalOperations : IIntervalOperations<TPoint, TDelta, TIntervalOperations>
	{
		TDelta Subtraction(TPoint a, TPoint b);

		TPoint Addition(TPoint a, TDelta b);

		TDelta Invert(TDelta a);

		double ToDouble(TDelta delta);

		TDelta FromDouble(double d);

		TPoint NegInf { get; }

		TPoint PosInf { get; }

		TDelta DeltaNegInf { get; }

		TDelta DeltaPosInf { get; }

		TDelta DeltaZero { get; }
	}
}
