/*
 * Defines an immutable double interval with open or closed ends, using negative and positive
 * infinity as its infinite ends. It also nests the arithmetic that generic interval code reaches
 * through Operations. The point and delta types are both double, so conversions to and from double
 * are the identity and a length is a plain difference. Set algebra, length and text come from
 * IntervalExtensions.
 */
using System;

namespace SelroLia.DOCs.Common.DataStructures.Intervals
{
    /// <summary>
    /// An interval of Double values. Start equal to Double.NegativeInfinity or End equal to Double.PositiveInfinity marks an infinite
    /// end. The two-argument constructor includes Start and leaves End out.
    /// </summary>
    public readonly struct DoubleInterval : IInterval<Double, Double, DoubleInterval, DoubleInterval.DoubleOperations>, IEquatable<DoubleInterval>
    {
        public static readonly Double NegativeInfinite = Double.NegativeInfinity;
        public static readonly Double PositiveInfinite = Double.PositiveInfinity;
        /// <summary>
        /// Both ends are closed; a sentinel end is printed and tested as included regardless of its
        /// flag.
        /// </summary>
        public static readonly DoubleInterval Infinite = new DoubleInterval(Double.NegativeInfinity, Double.PositiveInfinity, true, true);

        public DoubleInterval(Double start, Double end, bool includeStart = true, bool includeEnd = false)
        {
            Start = start;
            End = end;
            IncludeStart = includeStart;
            IncludeEnd = includeEnd;
        }

        public DoubleOperations Operations => default;
        public Double Start { get; }
        public Double End { get; }
        public bool IncludeStart { get; }
        public bool IncludeEnd { get; }
        public bool IsStartInfinite => Start.Equals(NegativeInfinite);
        public bool IsEndInfinite => End.Equals(PositiveInfinite);
        /// <summary>
        /// An infinite end gives positive infinity and Start at or after End gives 0; otherwise the
        /// result is End - Start, so [1.5;4) has length 2.5.
        /// </summary>
        public Double Length => IntervalExtensions.GetLength<DoubleInterval, Double, Double, DoubleOperations>(this);
        public DoubleInterval Interval => this;

        public DoubleInterval Create(Double start, Double end, bool includeStart, bool includeEnd) => new DoubleInterval(start, end, includeStart, includeEnd);

        /// <summary>
        /// Double.Equals, unlike ==, treats two NaN values as equal, so intervals with NaN ends
        /// compare equal here.
        /// </summary>
        public bool Equals(DoubleInterval other) => Start.Equals(other.Start) && End.Equals(other.End) && IncludeStart == other.IncludeStart && IncludeEnd == other.IncludeEnd;
        public override bool Equals(object obj) => obj is DoubleInterval other && Equals(other);
        public override int GetHashCode() => (((Start.GetHashCode() * 397) ^ End.GetHashCode()) * 397) ^ (IncludeStart ? 2 : 0) ^ (IncludeEnd ? 1 : 0);
        public static bool operator ==(DoubleInterval left, DoubleInterval right) => left.Equals(right);
        public static bool operator !=(DoubleInterval left, DoubleInterval right) => !left.Equals(right);
        public override string ToString() => IntervalExtensions.GetTextRepresentation<DoubleInterval, Double, Double, DoubleOperations>(this);

        /// <summary>
        /// Point arithmetic; sums and differences stop at the infinity sentinels.
        /// </summary>
        public readonly struct DoubleOperations : IIntervalOperations<Double, Double, DoubleOperations>
        {
            /// <summary>
            /// The sentinel tests run first, so +∞ minus +∞ gives +∞ instead of the NaN that plain
            /// subtraction would give.
            /// </summary>
            public Double Subtraction(Double a, Double b) => a.Equals(PositiveInfinite) || b.Equals(NegativeInfinite) ? DeltaPosInf : a.Equals(NegativeInfinite) || b.Equals(PositiveInfinite) ? DeltaNegInf : a - b;
            /// <summary>
            /// An infinite a is returned unchanged, so -∞ plus +∞ stays -∞ rather than NaN; finite
            /// values add normally.
            /// </summary>
            public Double Addition(Double a, Double b) => a.Equals(PositiveInfinite) || a.Equals(NegativeInfinite) ? a : b.Equals(DeltaPosInf) ? PositiveInfinite : b.Equals(DeltaNegInf) ? NegativeInfinite : a + b;
            /// <summary>
            /// Swapping the sentinels gives the same result as -a would.
            /// </summary>
            public Double Invert(Double a) => a.Equals(DeltaPosInf) ? DeltaNegInf : a.Equals(DeltaNegInf) ? DeltaPosInf : -a;
            public double ToDouble(Double delta) => delta;
            /// <summary>
            /// These are identity conversions: GetMiddle of [1;4) yields 1 + 3/2 = 2.5 with no
            /// rounding.
            /// </summary>
            public Double FromDouble(double d) => d;
            public Double NegInf => Double.NegativeInfinity;
            public Double PosInf => Double.PositiveInfinity;
            public Double DeltaNegInf => Double.NegativeInfinity;
            public Double DeltaPosInf => Double.PositiveInfinity;
            public Double DeltaZero => 0d;
        }
    }

    /// <summary>
    /// Shorthand for the container interface with the double type arguments filled in.
    /// </summary>
    public interface IDoubleIntervalContainer : IIntervalContainer<Double, Double, DoubleInterval, DoubleInterval.DoubleOperations>
    {
    }
}
