/*
 * Each case builds a term whose second operand holds the search text, passes it to
 * CreateFileContentSearchQuery and inspects the query's Text: its class must match the row and its
 * Value must keep the input unchanged, space included.
 */
using System;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Searching.SearchQueries;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Searching;
using Xunit;

namespace SelroLia.DOCs.Tests.Part044
{
    /// <summary>
    /// A full-text search term's operation picks how its text is searched; other operations are
    /// refused.
    /// </summary>
    public class SearchQueryFactoryTests
    {
        /// <summary>
        /// Only Operation and the second operand are set, so the query text can come from nowhere
        /// but Second.
        /// </summary>
        private static SearchTerm Term(OperationType operation, string text) =>
            new SearchTerm { Operation = operation, Second = ValueOperand.Create(text) };

        [Theory]
        [InlineData(OperationType.FullTextSearchByExactPhrase, typeof(ExactPhraseSearchText))]
        [InlineData(OperationType.FullTextSearchByPhrase, typeof(PhraseSearchText))]
        [InlineData(OperationType.FullTextSearchByWord, typeof(WordSearchText))]
        [InlineData(OperationType.FullTextSearchMatch, typeof(ExtendedSyntaxSearchText))]
        public void File_content_query_text_follows_the_operation(OperationType operation, Type textType)
        {
            var query = new SearchQueryFactory().CreateFileContentSearchQuery(Term(operation, "bolt M6"));

            Assert.IsType(textType, query.Text);
            Assert.Equal("bolt M6", query.Text.Value);
        }

        [Fact]
        public void Non_full_text_operation_is_refused()
        {
            // IsOneOf is not a full-text operation, so the factory throws
            // InvalidOperationException instead of returning a query.
            Assert.Throws<InvalidOperationException>(() =>
                new SearchQueryFactory().CreateFileContentSearchQuery(Term(OperationType.IsOneOf, "x")));
        }
    }
}
