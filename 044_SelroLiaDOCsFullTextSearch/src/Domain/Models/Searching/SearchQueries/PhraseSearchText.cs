/*
 * Treats the whole query text as one non-exact phrase, with no excluded words and empty plain
 * text.
 */
namespace SelroLia.DOCs.FullTextSearch.Domain.Models.Searching.SearchQueries
{
	public class PhraseSearchText : SearchText
	{
		public PhraseSearchText(string text)
		{
			Value = text;
		}

		public override System.Collections.Generic.ICollection<SearchPhrase> GetPhrases() 
		{
			// A null Value makes SearchPhrase throw ArgumentNullException here.
			return new SearchPhrase [] {new SearchPhrase (Value, false)};
		}

		public override System.Collections.Generic.IReadOnlyCollection<string> GetExcludedWords()
		{
			return System.Array.Empty<string>();
		}

		public override string GetPlainText()
		{
			return string.Empty;
		}
	}
}
