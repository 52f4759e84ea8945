using System;
using SelroLia.DOCs.Model.Parameters;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    public class DateTimeParameterOffsetTests
    {
        // The offset of first minus second, added to second, gives first again: where the days are
        // borrowed from a month shorter than second's (the documented example, 1 month 18 days
        // 21:45), and where second's day lies past the end of the month before first.
        [Fact]
        public void TheOffsetOfASubtractionAddedToTheSecondDateGivesTheFirst()
        {
            var first = new DateTime(2024, 3, 10, 8, 15, 0);
            var second = new DateTime(2024, 1, 20, 10, 30, 0);

            var offset = DateTimeParameterOffset.GetValueFromSubtraction(first, second);

            Assert.Equal("0.1.18 21:45:0", offset.ToString());
            Assert.Equal(first, offset.ModifyDateTime(second));

            first = new DateTime(2024, 3, 1);
            second = new DateTime(2024, 1, 31);

            offset = DateTimeParameterOffset.GetValueFromSubtraction(first, second);

            Assert.Equal(first, offset.ModifyDateTime(second));
        }
    }
}
