using System;
using System.Collections.Generic;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.WorkTime;
using Xunit;

namespace SelroLia.DOCs.Tests.Part056
{
    // A project planned in steps (days) schedules its tasks with PlanInStepWorktimeCalculator on the
    // project's calendar (050's WorkTimeManager): a step counts only if it holds working time. Runs
    // without a session, on a calendar of weekdays 8:00-17:00.
    public class PlanInStepScheduleTests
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

        private static readonly WorkTimeManager Calendar = new WorkTimeManager(() => new[] { new Weekdays() });

        // Friday 11 December 2026.
        private static readonly DateTime Friday = new DateTime(2026, 12, 11);

        [Theory]
        [InlineData(1, 14)] // Friday's step; the end moves on to the next working step, Monday
        [InlineData(3, 16)] // Friday, Monday, Tuesday: ends where Wednesday's step starts
        public void TaskEndSkipsStepsWithoutWorkingTime(int durationInSteps, int endDay)
        {
            Assert.Equal(new DateTime(2026, 12, endDay), PlanInStepWorktimeCalculator.CalcTaskEndTime(Calendar, Friday, durationInSteps, null));
        }

        [Fact]
        public void TaskStartStepsBackOverStepsWithoutWorkingTime()
        {
            // Back from Wednesday over the weekend to Friday, the start whose three steps
            // TaskEndSkipsStepsWithoutWorkingTime ends on Wednesday.
            Assert.Equal(Friday, PlanInStepWorktimeCalculator.CalcTaskStartTime(Calendar, new DateTime(2026, 12, 16), 3, null));
        }

        [Fact]
        public void DurationCountsWorkingStepsOnly()
        {
            // Friday to Tuesday evening: the weekend's steps hold no working time.
            Assert.Equal(3, PlanInStepWorktimeCalculator.CalcDurationInDays(Calendar, Friday, new DateTime(2026, 12, 15, 17, 0, 0), null));
        }
    }
}
