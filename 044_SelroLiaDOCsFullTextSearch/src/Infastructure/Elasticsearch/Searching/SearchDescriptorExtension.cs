/*
 * Translates a SearchQuery into an Elasticsearch query on the searched field and its subfields.
 * When the query text contains phrases or excluded words, a bool query is built. In it, exact
 * phrases become filters, other phrases become required phrase matches on a language subfield, and
 * excluded words become must-not clauses. The plain text goes in as a should clause. Otherwise the
 * whole text becomes one multi-match query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nest;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Searching.SearchQueries;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Searching
{
    internal static class SearchDescriptorExtension
    {
        internal static SearchDescriptor<T> Query<T>(this SearchDescriptor<T> searchDescriptor,
            SearchQuery searchQuery) where T : class
        {
            var phrases = searchQuery.Text.GetPhrases();
            var excludedWords = searchQuery.Text.GetExcludedWords();

            if (phrases.Any() || excludedWords.Any())
            {
                // Filter clauses match without scoring. When a filter or must clause is present,
                // the should clause only affects scoring; with only excluded words, Elasticsearch
                // requires the should clause to match, so the plain text still selects the
                // documents.
                return searchDescriptor.Query(q => q
                    .Bool(b => new BoolQuery
                    {
                        Filter =
                            CreateExactPhraseMatchQueries(phrases.Where(t => t.IsExact), searchQuery.FieldName),
                        Must =
                            CreatePhraseMatchQueries(phrases.Where(t => !t.IsExact), searchQuery),
                        MustNot =
                            CreateExcludedWordsMatchQueries(searchQuery.FieldName, excludedWords),
                        Should = new QueryContainer[]
                        {
                            CreateMultiMatchQuery(searchQuery.FieldName,
                                searchQuery.Text.GetPlainText())
                        }
                    })
                );
            }

            return searchDescriptor.Query(q => q
                .MultiMatch(m => CreateMultiMatchQuery(searchQuery.FieldName, searchQuery.Text.Value))
            );
        }

        private static IEnumerable<QueryContainer> CreateExcludedWordsMatchQueries(
            string fieldName,
            IReadOnlyCollection<string> excludedWords)
        {
            // Each excluded word gets its own multi-match, so a document that matches any one of
            // them in the field or any subfield is dropped.
            return excludedWords.Select(t => (QueryContainer)CreateMultiMatchQuery(fieldName, t)).ToArray();
        }

        private static QueryContainer[] CreatePhraseMatchQueries(
            IEnumerable<SearchPhrase> phrases,
            SearchQuery searchQuery)
        {
            return phrases.Select(t => (QueryContainer)new MatchPhraseQuery
            {
                // Non-exact phrases are matched on the subfield named by Texts.LangFieldName under
                // the searched field, in the form field.<LangFieldName>.
                Field = new Field(searchQuery.FieldName + "." + Texts.LangFieldName),
                Query = t.Value
            }).ToArray();
        }

        private static QueryContainer[] CreateExactPhraseMatchQueries(
            IEnumerable<SearchPhrase> phrases,
            string fieldName)
        {
            return phrases.Select(t => (QueryContainer)new MatchPhraseQuery
            {
                // Exact phrases are matched on the base field itself.
                Field = new Field(fieldName),
                Query = t.Value
            }).ToArray();
        }

        private static MultiMatchQuery CreateMultiMatchQuery(string fieldName, string text)
        {
            // The wildcard covers every subfield of the field; BestFields scores a document by its
            // best-matching field.
            return new MultiMatchQuery
            {
                Fields = new Field(fieldName).And(fieldName + ".*"),
                Query = text,
                Type = TextQueryType.BestFields
            };
        }
    }
}
