/*
 * Treats the whole query as plain words: there are no phrases or excluded words, and GetPlainText
 * returns Value unchanged, even when it is null.
 */
namespace SelroLia.DOCs.FullTextSearch.Domain.Models.Searching.SearchQueries
{
	public class WordSearchText : SearchText
	{
		public WordSearchText(string text)
		{
			Value = text;
		}

		public override System.Collections.Generic.ICollection<SearchPhrase> GetPhrases() 
            => System.Array.Empty<SearchPhrase>();

        public override System.Collections.Generic.IReadOnlyCollection<string> GetExcludedWords()
            => System.Array.Empty<string>();

        public override string GetPlainText()
            => Value;
    }
}
