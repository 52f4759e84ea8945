using System;
using System.Collections.Generic;
using SelroLia.DOCs.References.WorkTime;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    // The calendar's working hours are stored on a base date; the end of the previous working time
    // is looked up on the days before the given time. Runs without a session, on a calendar of
    // weekdays 8:00-17:00.
    public class WorkTimeManagerTests
    {
        private sealed class Hours : IWorkingInterval
        {
            public DateTime StartTime { get; } = new DateTime(2026, 1, 1, 8, 0, 0);
            public DateTime EndTime { get; } = new DateTime(2026, 1, 1, 17, 0, 0);
            public TimeSpan Duration => EndTime - StartTime;
            public TimeSpan StartSpan => StartTime.TimeOfDay;
            public TimeSpan EndSpan => EndTime - StartTime.Date;
        }

        private sealed class Weekdays : IWorkTimeObject
        {
            public DateTime StartDate { get; } = new DateTime(2026, 1, 1);
            public bool ContainsDate(DateTime date) => date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday;
            public IEnumerable<IWorkingInterval> WorkTimeIntervals { get; } = new[] { new Hours() };
            public int PriorityValue => 0;
        }

        [Fact]
        public void PreviousWorkTimeEndIsBeforeTheGivenTime()
        {
            var calendar = new WorkTimeManager(() => new[] { new Weekdays() });

            // Friday 11 December 2026 at noon: Friday's end at 17:00 is still to come, so Thursday's is taken.
            Assert.Equal(new DateTime(2026, 12, 10, 17, 0, 0), calendar.GetPreviousWorkTimeEnd(new DateTime(2026, 12, 11, 12, 0, 0)));
        }
    }
}
