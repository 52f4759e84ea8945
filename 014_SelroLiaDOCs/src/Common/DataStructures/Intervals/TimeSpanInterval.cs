using System;

namespace SelroLia.DOCs.Common.DataStructures.Intervals
{
    /// <summary>
    /// An interval of TimeSpan values. Start equal to TimeSpan.MinValue or End equal to TimeSpan.MaxValue marks an infinite
    /// end. The two-argument constructor includes Start and leaves End out.
    /// </summary>
    public readonly struct TimeSpanInterval : IInterval<TimeSpan, TimeSpan, TimeSpanInterval, TimeSpanInterval.TimeSpanOperations>, IEquatable<TimeSpanInterval>
    {
        public static readonly TimeSpan NegativeInfinite = TimeSpan.MinValue;
        public static readonly TimeSpan PositiveInfinite = TimeSpan.MaxValue;
        /// <summary>
        /// Infinite includes both sentinel ends, and IsStartInfinite and IsEndInfinite both report
        /// true for it.
        /// </summary>
        public static readonly TimeSpanInterval Infinite = new TimeSpanInterval(TimeSpan.MinValue, TimeSpan.MaxValue, true, true);

        public TimeSpanInterval(TimeSpan start, TimeSpan end, bool includeStart = true, bool includeEnd = false)
        {
            Start = start;
            End = end;
            IncludeStart = includeStart;
            IncludeEnd = includeEnd;
        }

        public TimeSpanOperations Operations => default;
        public TimeSpan Start { get; }
        public TimeSpan End { get; }
        public bool IncludeStart { get; }
        public bool IncludeEnd { get; }
        public bool IsStartInfinite => Start.Equals(NegativeInfinite);
        public bool IsEndInfinite => End.Equals(PositiveInfinite);
        public TimeSpan Length => IntervalExtensions.GetLength<TimeSpanInterval, TimeSpan, TimeSpan, TimeSpanOperations>(this);
        public TimeSpanInterval Interval => this;

        public TimeSpanInterval Create(TimeSpan start, TimeSpan end, bool includeStart, bool includeEnd) => new TimeSpanInterval(start, end, includeStart, includeEnd);

        public bool Equals(TimeSpanInterval other) => Start.Equals(other.Start) && End.Equals(other.End) && IncludeStart == other.IncludeStart && IncludeEnd == other.IncludeEnd;
        public override bool Equals(object obj) => obj is TimeSpanInterval other && Equals(other);
        /// <summary>
        /// Start and End hash by their TimeSpan hashes; the flags add weights 2 and 1, so the four
        /// inclusion variants of one range always hash apart.
        /// </summary>
        public override int GetHashCode() => (((Start.GetHashCode() * 397) ^ End.GetHashCode()) * 397) ^ (IncludeStart ? 2 : 0) ^ (IncludeEnd ? 1 : 0);
        public static bool operator ==(TimeSpanInterval left, TimeSpanInterval right) => left.Equals(right);
        public static bool operator !=(TimeSpanInterval left, TimeSpanInterval right) => !left.Equals(right);
        public override string ToString() => IntervalExtensions.GetTextRepresentation<TimeSpanInterval, TimeSpan, TimeSpan, TimeSpanOperations>(this);

        /// <summary>
        /// Point arithmetic; sums and differences stop at the infinity sentinels.
        /// </summary>
        public readonly struct TimeSpanOperations : IIntervalOperations<TimeSpan, TimeSpan, TimeSpanOperations>
        {
            /// <summary>
            /// A finite difference uses the TimeSpan operator, which throws OverflowException when
            /// the result leaves TimeSpan's range; the sentinel checks ahead of it turn any
            /// infinite operand into an infinite delta instead.
            /// </summary>
            public TimeSpan Subtraction(TimeSpan a, TimeSpan b) => a.Equals(PositiveInfinite) || b.Equals(NegativeInfinite) ? DeltaPosInf : a.Equals(NegativeInfinite) || b.Equals(PositiveInfinite) ? DeltaNegInf : a - b;
            /// <summary>
            /// Addition(TimeSpan.FromHours(1), TimeSpan.MaxValue) gives TimeSpan.MaxValue, the
            /// positive infinite point, without summing.
            /// </summary>
            public TimeSpan Addition(TimeSpan a, TimeSpan b) => a.Equals(PositiveInfinite) || a.Equals(NegativeInfinite) ? a : b.Equals(DeltaPosInf) ? PositiveInfinite : b.Equals(DeltaNegInf) ? NegativeInfinite : a + b;
            /// <summary>
            /// TimeSpan.MinValue.Negate() throws OverflowException, so the infinite deltas are
            /// swapped before Negate is reached.
            /// </summary>
            public TimeSpan Invert(TimeSpan a) => a.Equals(DeltaPosInf) ? DeltaNegInf : a.Equals(DeltaNegInf) ? DeltaPosInf : a.Negate();
            /// <summary>
            /// TotalMilliseconds keeps fractions, so a delta of 15000 ticks becomes 1.5.
            /// </summary>
            public double ToDouble(TimeSpan delta) => delta.TotalMilliseconds;
            /// <summary>
            /// Milliseconds go back to ticks at 10000 per millisecond and round to the nearest
            /// tick, halves to even: 1.23456 gives 12345.6, so 12346 ticks.
            /// </summary>
            public TimeSpan FromDouble(double d) => TimeSpan.FromTicks((long)Math.Round(d * TimeSpan.TicksPerMillisecond));
            public TimeSpan NegInf => TimeSpan.MinValue;
            public TimeSpan PosInf => TimeSpan.MaxValue;
            public TimeSpan DeltaNegInf => TimeSpan.MinValue;
            public TimeSpan DeltaPosInf => TimeSpan.MaxValue;
            public TimeSpan DeltaZero => TimeSpan.Zero;
        }
    }

    public interface ITimeSpanIntervalContainer : IIntervalContainer<TimeSpan, TimeSpan, TimeSpanInterval, TimeSpanInterval.TimeSpanOperations>
    {
    }
}
