using System;
using System.Linq;
using SelroLia.DOCs.Model.Notification.ServerTasks.Triggers;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    // Triggers of server tasks, built directly: the next run time the event service queues a task
    // for, given the task's last run.
    public class ServerTaskTriggerTests
    {
        // A daily task whose last run lies days back (the service was off) runs next at its clock
        // time from now on, not at a time already past.
        [Fact]
        public void ADayTriggerAfterMissedRunsGivesTheNextClockTimeFromNow()
        {
            DateTime now = DateTime.Now;
            var trigger = new DayTrigger { StartTime = now.Date.AddDays(-10).AddHours(9), DayInterval = 1 };

            DateTime next = trigger.GetExecuteTime(now.AddDays(-5));

            Assert.True(next >= now, "next run " + next + " lies before " + now);
            Assert.True(next <= now.AddDays(1));
            Assert.Equal(TimeSpan.FromHours(9), next.TimeOfDay);
        }

        // A monthly task on today's day, whose clock time today is still ahead, runs today.
        [Fact]
        public void AMonthTriggerOnTodaysDayRunsTodayWhenItsTimeIsAhead()
        {
            DateTime slot = DateTime.Now.AddMinutes(10);
            slot = new DateTime(slot.Year, slot.Month, slot.Day, slot.Hour, slot.Minute, slot.Second);
            var trigger = new MonthTrigger
            {
                StartTime = slot.AddDays(-60),
                Months = Enumerable.Repeat(true, 12).ToArray(),
            };
            trigger.MonthDays[slot.Day - 1] = true;

            Assert.Equal(slot, trigger.GetExecuteTime(slot.AddDays(-30)));
        }
    }
}
