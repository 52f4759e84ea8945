using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects;
using Xunit;

namespace SelroLia.DOCs.Tests.Part021
{
    public class LoadSettingsFilterExtensionsTests
    {
        [Fact]
        public void ParameterTermIsFoundInANestedGroupAndMustMatchTheOperationWhenOneIsGiven()
        {
            // Readers load a parameter's column when the filter holds a term on that parameter,
            // at any depth of the filter's groups.
            var nestedTerm = new SearchTerm { First = new SearchField { ParameterId = 12 }, Operation = OperationType.Equal };
            var nested = new TermGroup();
            nested.Add(nestedTerm);
            var filter = new TermGroup();
            filter.Add(new SearchTerm { First = new SearchField { ParameterId = 5 }, Operation = OperationType.Equal });
            filter.Add(nested);

            Assert.Same(nestedTerm, filter.FindParameterTerm(12));
            Assert.Same(nestedTerm, filter.FindParameterTerm(12, OperationType.Equal));
            Assert.Null(filter.FindParameterTerm(12, OperationType.NotEqual));
            Assert.Null(filter.FindParameterTerm(99));
        }
    }
}
