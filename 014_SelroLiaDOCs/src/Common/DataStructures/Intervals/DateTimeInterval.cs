/*
 * Defines an immutable DateTime interval whose ends can be open or closed, with DateTime.MinValue
 * and DateTime.MaxValue acting as infinite ends. It also nests the arithmetic that generic
 * interval code needs. Length, text and the set algebra all run in IntervalExtensions, which
 * reaches the arithmetic through the Operations property and builds new intervals through Create.
 * The arithmetic clamps its results onto the sentinels, so a sum that would leave the DateTime
 * range becomes an infinite end instead of throwing.
 */
using System;

namespace SelroLia.DOCs.Common.DataStructures.Intervals
{
    /// <summary>
    /// An interval of DateTime values. Start equal to DateTime.MinValue or End equal to DateTime.MaxValue marks an infinite
    /// end. The two-argument constructor includes Start and leaves End out.
    /// </summary>
    public readonly struct DateTimeInterval : IInterval<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>, IEquatable<DateTimeInterval>
    {
        public static readonly DateTime NegativeInfinite = DateTime.MinValue;
        public static readonly DateTime PositiveInfinite = DateTime.MaxValue;
        /// <summary>
        /// Both ends are closed here, though Contains and GetTextRepresentation treat a sentinel
        /// end as included whatever its flag says.
        /// </summary>
        public static readonly DateTimeInterval Infinite = new DateTimeInterval(DateTime.MinValue, DateTime.MaxValue, true, true);

        public DateTimeInterval(DateTime start, DateTime end, bool includeStart = true, bool includeEnd = false)
        {
            Start = start;
            End = end;
            IncludeStart = includeStart;
            IncludeEnd = includeEnd;
        }

        /// <summary>
        /// The operations struct has no fields, so its default value is a complete instance;
        /// generic code reaches the arithmetic through this property.
        /// </summary>
        public DateTimeOperations Operations => default;
        public DateTime Start { get; }
        public DateTime End { get; }
        public bool IncludeStart { get; }
        public bool IncludeEnd { get; }
        public bool IsStartInfinite => Start.Equals(NegativeInfinite);
        public bool IsEndInfinite => End.Equals(PositiveInfinite);
        /// <summary>
        /// Any infinite end gives TimeSpan.MaxValue, and Start at or after End gives TimeSpan.Zero;
        /// otherwise the result is End minus Start.
        /// </summary>
        public TimeSpan Length => IntervalExtensions.GetLength<DateTimeInterval, DateTime, TimeSpan, DateTimeOperations>(this);
        public DateTimeInterval Interval => this;

        public DateTimeInterval Create(DateTime start, DateTime end, bool includeStart, bool includeEnd) => new DateTimeInterval(start, end, includeStart, includeEnd);

        /// <summary>
        /// All four fields count, so [a;b) and [a;b] are different intervals.
        /// </summary>
        public bool Equals(DateTimeInterval other) => Start.Equals(other.Start) && End.Equals(other.End) && IncludeStart == other.IncludeStart && IncludeEnd == other.IncludeEnd;
        public override bool Equals(object obj) => obj is DateTimeInterval other && Equals(other);
        /// <summary>
        /// The two inclusion flags are folded into the hash's two lowest bits.
        /// </summary>
        public override int GetHashCode() => (((Start.GetHashCode() * 397) ^ End.GetHashCode()) * 397) ^ (IncludeStart ? 2 : 0) ^ (IncludeEnd ? 1 : 0);
        public static bool operator ==(DateTimeInterval left, DateTimeInterval right) => left.Equals(right);
        public static bool operator !=(DateTimeInterval left, DateTimeInterval right) => !left.Equals(right);
        public override string ToString() => IntervalExtensions.GetTextRepresentation<DateTimeInterval, DateTime, TimeSpan, DateTimeOperations>(this);

        /// <summary>
        /// Point arithmetic; sums and differences stop at the infinity sentinels.
        /// </summary>
        public readonly struct DateTimeOperations : IIntervalOperations<DateTime, TimeSpan, DateTimeOperations>
        {
            /// <summary>
            /// The sentinel tests run before a - b, so MaxValue minus MaxValue yields
            /// TimeSpan.MaxValue rather than zero, and any difference that touches a sentinel
            /// becomes the matching infinite delta.
            /// </summary>
            public TimeSpan Subtraction(DateTime a, DateTime b) => a.Equals(PositiveInfinite) || b.Equals(NegativeInfinite) ? DeltaPosInf : a.Equals(NegativeInfinite) || b.Equals(PositiveInfinite) ? DeltaNegInf : a - b;
            /// <summary>
            /// A finite sum that would pass either end of the DateTime range is pinned to the
            /// sentinel, which is an infinite end: MaxValue minus one hour plus two hours gives
            /// MaxValue. TimeSpan.MinValue is caught by the DeltaNegInf test before Negate runs,
            /// because it has no positive counterpart.
            /// </summary>
            public DateTime Addition(DateTime a, TimeSpan b) => a.Equals(PositiveInfinite) || a.Equals(NegativeInfinite) ? a : b.Equals(DeltaPosInf) ? PositiveInfinite : b.Equals(DeltaNegInf) ? NegativeInfinite : b >= TimeSpan.Zero ? (DateTime.MaxValue - a <= b ? DateTime.MaxValue : a + b) : (a - DateTime.MinValue <= b.Negate() ? DateTime.MinValue : a + b);
            /// <summary>
            /// The sentinels are swapped explicitly because TimeSpan.MinValue cannot be negated.
            /// </summary>
            public TimeSpan Invert(TimeSpan a) => a.Equals(DeltaPosInf) ? DeltaNegInf : a.Equals(DeltaNegInf) ? DeltaPosInf : a.Negate();
            public double ToDouble(TimeSpan delta) => delta.TotalMilliseconds;
            /// <summary>
            /// Milliseconds are turned back into whole ticks with rounding, so 1.5 ms gives 15000
            /// ticks.
            /// </summary>
            public TimeSpan FromDouble(double d) => TimeSpan.FromTicks((long)Math.Round(d * TimeSpan.TicksPerMillisecond));
            public DateTime NegInf => DateTime.MinValue;
            public DateTime PosInf => DateTime.MaxValue;
            public TimeSpan DeltaNegInf => TimeSpan.MinValue;
            public TimeSpan DeltaPosInf => TimeSpan.MaxValue;
            public TimeSpan DeltaZero => TimeSpan.Zero;
        }
    }

    /// <summary>
    /// Shorthand for the container interface with all four DateTime type arguments filled in.
    /// </summary>
    public interface IDateTimeIntervalContainer : IIntervalContainer<DateTime, TimeSpan, DateTimeInterval, DateTimeInterval.DateTimeOperations>
    {
    }
}
