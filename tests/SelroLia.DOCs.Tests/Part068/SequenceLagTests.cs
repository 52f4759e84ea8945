using SelroLia.DOCs.Database.Sequences;
using Xunit;

namespace SelroLia.DOCs.Tests.Part068
{
    /// <summary>
    /// The rule the setup's sequence reset selects by: a sequence lags when its last value is
    /// behind the largest value in its columns (ahead of it for a descending sequence); an unknown
    /// column maximum (0) never counts as lagging, nor one at the sequence's minimum (the start of the
    /// calculated maximum: an empty table), even for a sequence never called (last value 0).
    /// </summary>
    public class SequenceLagTests
    {
        [Theory]
        [InlineData(1, 10, 25, true)]
        [InlineData(1, 25, 25, false)]
        [InlineData(1, 30, 25, false)]
        [InlineData(1, 10, 0, false)]
        [InlineData(-1, -10, -25, true)]
        [InlineData(-1, -30, -25, false)]
        [InlineData(1, 0, 1, false, 1)]
        public void LagFollowsTheDirectionOfTheSequence(long increment, long lastValue, long maxColumnValue, bool lagged, long minValue = long.MinValue)
        {
            var sequence = new SequenceInfo("seq_Items", minValue, long.MaxValue, increment)
            {
                LastValue = lastValue,
                MaxColumnValue = maxColumnValue,
            };

            Assert.Equal(lagged, sequence.IsLagged);
        }
    }
}
