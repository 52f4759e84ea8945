using SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability.Creators;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    // The check a user's number range text goes through before a range is made from it.
    public class NumberRangeTests
    {
        // A two-number range whose end has more digits than an int holds gets the wrong-input
        // message, as other text that is not a range does, instead of an overflow.
        [Fact]
        public void ATwoNumberRangeBeyondTheIntRangeGetsTheWrongInputMessage()
        {
            var message = NumberRange.GetValidationMessage("1 - 99999999999");

            Assert.NotEmpty(message);
            Assert.Equal(NumberRange.GetValidationMessage("abc"), message);
        }
    }
}
