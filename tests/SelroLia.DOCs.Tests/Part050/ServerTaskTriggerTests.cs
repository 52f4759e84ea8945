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
    }
}
