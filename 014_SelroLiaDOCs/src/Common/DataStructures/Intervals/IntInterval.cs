/*
 * Defines an immutable int interval with open or closed ends, where Int32.MinValue and
 * Int32.MaxValue act as infinite ends. It also nests the arithmetic that generic interval code
 * uses through Operations. Because the sentinels are ordinary int values, the arithmetic checks
 * for them before adding, subtracting or negating. Algebra, length and text come from
 * IntervalExtensions.
 */
using System;

namespace SelroLia.DOCs.Common.DataStructures.Intervals
{
    /// <summary>
    /// An interval of Int32 values. Start equal to Int32.MinValue or End equal to Int32.MaxValue marks an infinite
    /// end. The two-argument constructor includes Start and leaves End out.
    /// </summary>
    public readonly struct IntInterval : IInterval<Int32, Int32, IntInterval, IntInterval.IntOperations>, IEquatable<IntInterval>
    {
        public static readonly Int32 NegativeInfinite = Int32.MinValue;
        public static readonly Int32 PositiveInfinite = Int32.MaxValue;
        /// <summary>
        /// Both ends are closed; the interval covers every int, and the sentinels count as
        /// infinite.
        /// </summary>
        public static readonly IntInterval Infinite = new IntInterval(Int32.MinValue, Int32.MaxValue, true, true);

        public IntInterval(Int32 start, Int32 end, bool includeStart = true, bool includeEnd = false)
        {
            Start = start;
            End = end;
            IncludeStart = includeStart;
            IncludeEnd = includeEnd;
        }

        public IntOperations Operations => default;
        public Int32 Start { get; }
        public Int32 End { get; }
        public bool IncludeStart { get; }
        public bool IncludeEnd { get; }
        public bool IsStartInfinite => Start.Equals(NegativeInfinite);
        public bool IsEndInfinite => End.Equals(PositiveInfinite);
        /// <summary>
        /// An infinite end gives Int32.MaxValue and Start at or after End gives 0; otherwise the
        /// result is End - Start. Flags are ignored, so [2;7) and [2;7] both have length 5.
        /// </summary>
        public Int32 Length => IntervalExtensions.GetLength<IntInterval, Int32, Int32, IntOperations>(this);
        public IntInterval Interval => this;

        public IntInterval Create(Int32 start, Int32 end, bool includeStart, bool includeEnd) => new IntInterval(start, end, includeStart, includeEnd);

        public bool Equals(IntInterval other) => Start.Equals(other.Start) && End.Equals(other.End) && IncludeStart == other.IncludeStart && IncludeEnd == other.IncludeEnd;
        public override bool Equals(object obj) => obj is IntInterval other && Equals(other);
        public override int GetHashCode() => (((Start.GetHashCode() * 397) ^ End.GetHashCode()) * 397) ^ (IncludeStart ? 2 : 0) ^ (IncludeEnd ? 1 : 0);
        public static bool operator ==(IntInterval left, IntInterval right) => left.Equals(right);
        public static bool operator !=(IntInterval left, IntInterval right) => !left.Equals(right);
        public override string ToString() => IntervalExtensions.GetTextRepresentation<IntInterval, Int32, Int32, IntOperations>(this);

        /// <summary>
        /// Point arithmetic; sums and differences stop at the infinity sentinels.
        /// </summary>
        public readonly struct IntOperations : IIntervalOperations<Int32, Int32, IntOperations>
        {
            /// <summary>
            /// The sentinel checks run before a - b, so an operand at Int32.MinValue or
            /// Int32.MaxValue gives an infinite delta rather than a wrapped difference.
            /// </summary>
            public Int32 Subtraction(Int32 a, Int32 b) => a.Equals(PositiveInfinite) || b.Equals(NegativeInfinite) ? DeltaPosInf : a.Equals(NegativeInfinite) || b.Equals(PositiveInfinite) ? DeltaNegInf : a - b;
            /// <summary>
            /// A sentinel a stays where it is, and a sentinel delta jumps to the matching infinite
            /// end; any other sum is the plain a + b.
            /// </summary>
            public Int32 Addition(Int32 a, Int32 b) => a.Equals(PositiveInfinite) || a.Equals(NegativeInfinite) ? a : b.Equals(DeltaPosInf) ? PositiveInfinite : b.Equals(DeltaNegInf) ? NegativeInfinite : a + b;
            /// <summary>
            /// The explicit swap is needed because -Int32.MinValue cannot be represented as an int.
            /// </summary>
            public Int32 Invert(Int32 a) => a.Equals(DeltaPosInf) ? DeltaNegInf : a.Equals(DeltaNegInf) ? DeltaPosInf : -a;
            public double ToDouble(Int32 delta) => (double)delta;
            /// <summary>
            /// Math.Round rounds halves to even, so GetMiddle of [0;5) is 0 + Round(2.5) = 2, and
            /// GetMiddle of [0;7) is Round(3.5) = 4.
            /// </summary>
            public Int32 FromDouble(double d) => (Int32)Math.Round(d);
            public Int32 NegInf => Int32.MinValue;
            public Int32 PosInf => Int32.MaxValue;
            public Int32 DeltaNegInf => Int32.MinValue;
            public Int32 DeltaPosInf => Int32.MaxValue;
            public Int32 DeltaZero => 0;
        }
    }

    /// <summary>
    /// Shorthand for the container interface with the int type arguments filled in.
    /// </summary>
    public interface IIntIntervalContainer : IIntervalContainer<Int32, Int32, IntInterval, IntInterval.IntOperations>
    {
    }
}
