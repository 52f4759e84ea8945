/*
 * Checks that DateTimeInterval pieces are half-open, so each includes its start but not its end.
 * Except cuts a break out of a span, and Union sorts and merges intervals that touch while keeping
 * gaps apart.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Common.DataStructures.Intervals;
using Xunit;

namespace SelroLia.DOCs.Tests.Part014
{
    public class IntervalTests
    {
        private static readonly DateTime Day = new DateTime(2026, 3, 2);

        /// <summary>
        /// Builds an interval in whole hours on the fixed day; for example, Hours(9, 13) runs from
        /// 09:00 to 13:00.
        /// </summary>
        private static DateTimeInterval Hours(int from, int to) => new DateTimeInterval(Day.AddHours(from), Day.AddHours(to));

        [Fact]
        public void WorkingTimeMinusBreakLeavesTwoHalfOpenPieces()
        {
            var pieces = Hours(9, 18).Except(Hours(13, 14)).ToArray();

            Assert.Equal(new[] { Hours(9, 13), Hours(14, 18) }, pieces);
            Assert.True(pieces[0].Contains(Day.AddHours(9)));
            // 13:00 is where the first piece ends, and an end is never inside its interval.
            Assert.False(pieces[0].Contains(Day.AddHours(13)));
            // 4 + 4 hours: the 9-hour span loses exactly the one hour of the break.
            Assert.Equal(TimeSpan.FromHours(8), pieces[0].Length + pieces[1].Length);
        }

        [Fact]
        public void UnionJoinsTouchingIntervalsButNotSeparateOnes()
        {
            var merged = new[] { Hours(14, 18), Hours(9, 13), Hours(13, 14), Hours(20, 21) }.Union().ToArray();

            Assert.Equal(new[] { Hours(9, 18), Hours(20, 21) }, merged);
            // Intervals that only touch share no time, so Intersection returns null rather than a
            // zero-length interval.
            Assert.Null(Hours(9, 10).Intersection(Hours(10, 11)));
            Assert.Equal(Hours(10, 11), Hours(9, 11).Intersection(Hours(10, 12)));
        }
    }
}
