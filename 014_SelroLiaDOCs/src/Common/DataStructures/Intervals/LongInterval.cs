/*
 * Defines an interval over Int64 points whose extreme values stand for infinity, with operations
 * that keep those extremes sticky in sums and differences. Length and ToString pass the struct to
 * IntervalExtensions with LongOperations as the operations type.
 */
using System;

namespace SelroLia.DOCs.Common.DataStructures.Intervals
{
    /// <summary>
    /// An interval of Int64 values. Start equal to Int64.MinValue or End equal to Int64.MaxValue marks an infinite
    /// end. The two-argument constructor includes Start and leaves End out.
    /// </summary>
    public readonly struct LongInterval : IInterval<Int64, Int64, LongInterval, LongInterval.LongOperations>, IEquatable<LongInterval>
    {
        public static readonly Int64 NegativeInfinite = Int64.MinValue;
        public static readonly Int64 PositiveInfinite = Int64.MaxValue;
        /// <summary>
        /// Infinite includes both sentinel ends, and IsStartInfinite and IsEndInfinite both report
        /// true for it.
        /// </summary>
        public static readonly LongInterval Infinite = new LongInterval(Int64.MinValue, Int64.MaxValue, true, true);

        public LongInterval(Int64 start, Int64 end, bool includeStart = true, bool includeEnd = false)
        {
            Start = start;
            End = end;
            IncludeStart = includeStart;
            IncludeEnd = includeEnd;
        }

        public LongOperations Operations => default;
        public Int64 Start { get; }
        public Int64 End { get; }
        public bool IncludeStart { get; }
        public bool IncludeEnd { get; }
        public bool IsStartInfinite => Start.Equals(NegativeInfinite);
        public bool IsEndInfinite => End.Equals(PositiveInfinite);
        public Int64 Length => IntervalExtensions.GetLength<LongInterval, Int64, Int64, LongOperations>(this);
        public LongInterval Interval => this;

        public LongInterval Create(Int64 start, Int64 end, bool includeStart, bool includeEnd) => new LongInterval(start, end, includeStart, includeEnd);

        public bool Equals(LongInterval other) => Start.Equals(other.Start) && End.Equals(other.End) && IncludeStart == other.IncludeStart && IncludeEnd == other.IncludeEnd;
        public override bool Equals(object obj) => obj is LongInterval other && Equals(other);
        /// <summary>
        /// The two flags are folded into the lowest bits with weights 2 and 1, so [1; 5) and [1; 5]
        /// hash differently; Equals also compares both flags.
        /// </summary>
        public override int GetHashCode() => (((Start.GetHashCode() * 397) ^ End.GetHashCode()) * 397) ^ (IncludeStart ? 2 : 0) ^ (IncludeEnd ? 1 : 0);
        public static bool operator ==(LongInterval left, LongInterval right) => left.Equals(right);
        public static bool operator !=(LongInterval left, LongInterval right) => !left.Equals(right);
        public override string ToString() => IntervalExtensions.GetTextRepresentation<LongInterval, Int64, Int64, LongOperations>(this);

        /// <summary>
        /// Point arithmetic; sums and differences stop at the infinity sentinels.
        /// </summary>
        public readonly struct LongOperations : IIntervalOperations<Int64, Int64, LongOperations>
        {
            /// <summary>
            /// Infinity is decided before any arithmetic: Subtraction(Int64.MaxValue, 5) is
            /// Int64.MaxValue, not Int64.MaxValue - 5, and a finite point minus Int64.MaxValue is
            /// Int64.MinValue.
            /// </summary>
            public Int64 Subtraction(Int64 a, Int64 b) => a.Equals(PositiveInfinite) || b.Equals(NegativeInfinite) ? DeltaPosInf : a.Equals(NegativeInfinite) || b.Equals(PositiveInfinite) ? DeltaNegInf : a - b;
            /// <summary>
            /// An infinite point a stays as it is; otherwise an infinite delta b sends the sum to
            /// the matching point sentinel, so Addition(10, Int64.MaxValue) is Int64.MaxValue.
            /// </summary>
            public Int64 Addition(Int64 a, Int64 b) => a.Equals(PositiveInfinite) || a.Equals(NegativeInfinite) ? a : b.Equals(DeltaPosInf) ? PositiveInfinite : b.Equals(DeltaNegInf) ? NegativeInfinite : a + b;
            /// <summary>
            /// Infinite deltas swap instead of being negated: Invert(Int64.MinValue) is
            /// Int64.MaxValue, whereas -Int64.MinValue has no Int64 value.
            /// </summary>
            public Int64 Invert(Int64 a) => a.Equals(DeltaPosInf) ? DeltaNegInf : a.Equals(DeltaNegInf) ? DeltaPosInf : -a;
            public double ToDouble(Int64 delta) => (double)delta;
            /// <summary>
            /// Math.Round rounds halves to even, so FromDouble(2.5) is 2 and FromDouble(3.5) is 4.
            /// </summary>
            public Int64 FromDouble(double d) => (Int64)Math.Round(d);
            public Int64 NegInf => Int64.MinValue;
            public Int64 PosInf => Int64.MaxValue;
            public Int64 DeltaNegInf => Int64.MinValue;
            public Int64 DeltaPosInf => Int64.MaxValue;
            public Int64 DeltaZero => 0L;
        }
    }

    public interface ILongIntervalContainer : IIntervalContainer<Int64, Int64, LongInterval, LongInterval.LongOperations>
    {
    }
}
