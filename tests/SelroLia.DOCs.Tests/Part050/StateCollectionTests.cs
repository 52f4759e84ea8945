using SelroLia.DOCs.Model;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    // The client model's change-tracking list, built directly.
    public class StateCollectionTests
    {
        // Clear empties a list of value types and marks it modified.
        [Fact]
        public void ClearEmptiesAListOfIntegers()
        {
            var collection = new StateCollection<int>(new[] { 1, 2, 3 });

            collection.Clear();

            Assert.Empty(collection);
            Assert.True(collection.IsModified);
        }
    }
}
