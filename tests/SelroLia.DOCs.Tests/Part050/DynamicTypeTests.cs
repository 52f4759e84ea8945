using SelroLia.DOCs.Model.Macros.ObjectModel;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    public class DynamicTypeTests
    {
        // A macro value holding a long converts to a nullable int as it does to an int.
        [Fact]
        public void AValueHoldingALongConvertsToANullableInt()
        {
            DynamicType value = 42L;

            int? result = value;

            Assert.Equal(42, result);
        }
    }
}
