using System;
using SelroLia.DOCs.Model.References.Codifier.CounterLogic;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    public class CodifierCounterTests
    {
        // A monthly counter whose last record was made in the same month of the year before
        // restarts: the next value is the start value, not the last value plus the step.
        [Fact]
        public void AMonthlyCounterRestartsInTheSameMonthOfALaterYear()
        {
            var counter = new CounterInfo
            {
                RestartCondition = CounterRestartConditions.EveryMonth,
                CurrentDate = new DateTime(2024, 3, 5),
                LastRecordCreationDate = new DateTime(2023, 3, 28),
                CurrentCounterValue = 17,
                StartWith = 1,
                Step = 1,
            };

            Assert.Equal(1, NullableCounterProvider.GetValueOfNullableCounter(counter));
            Assert.True(counter.NeedRestart);
        }
    }
}
