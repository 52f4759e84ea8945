/*
 * Pairs the name of the field to search with the search text, wrapping the field name string in a
 * FieldName.
 */
namespace SelroLia.DOCs.FullTextSearch.Domain.Models.Searching.SearchQueries
{
    public class SearchQuery
    {
        public SearchQuery(string fieldName, SearchText text)
        {
            FieldName = new SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.FieldName(fieldName);
            // Text is stored without a null check.
            Text = text;
        }

        public SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.FieldName FieldName { get; }

        public SearchText Text { get; }
    }
}
