/*
 * Parses a query string with a small syntax of space-separated tokens: ~"..." becomes a non-exact
 * phrase, "..." an exact phrase and -word an excluded word. Whatever text is left over is the
 * plain text. Parsing is lazy and runs once: GetPhrases, GetExcludedWords and GetPlainText each
 * trigger it on first use and then return the cached results.
 */
using System.Linq;

namespace SelroLia.DOCs.FullTextSearch.Domain.Models.Searching.SearchQueries
{
    public class ExtendedSyntaxSearchText : SearchText
    {
        /// <summary>
        /// This flag is set only at the end of Parse, after all three result fields are filled.
        /// </summary>
        private bool _isParsed = default;
        private System.Collections.Generic.List<SearchPhrase> _phrases = default;
        private System.Collections.Generic.List<string> _excludedWords = default;
        private string _plainText = default;

        public ExtendedSyntaxSearchText (string value)  
        {
            Value = value;
        }

        public override System.Collections.Generic.ICollection<SearchPhrase> GetPhrases()
        {
            if (!_isParsed)
                Parse (); 
            return _phrases;
        }
        private void Parse ()
        {
            _phrases = new System.Collections.Generic.List<SearchPhrase> ();
            _excludedWords  = new System.Collections.Generic.List<string> ();
            _plainText = Value;

            // Null input yields empty lists and null plain text.
            if (Value == null)  
            {
                _isParsed = true;
                return; 
            }
            
            var matches = _regex.Matches (Value);
            foreach (System.Text.RegularExpressions.Match match in matches)
            {
               // The out variable's type picks the overload, so the phrase mapping is tried first
               // and the excluded-word mapping second.
               if (TryMapMatch (match, out SearchPhrase phrase))
                    _phrases.Add (phrase);
               else if (TryMapMatch (match, out string excludedWord))
                    _excludedWords.Add (excludedWord);
            }

            // Every match is cut, including quoted tokens that were blank and mapped to nothing.
            // Example: foo "bar baz" -qux ~"a b" gives exact "bar baz", excluded qux, phrase "a b"
            // and plain text foo. Inner gaps keep their spaces, so a -x b gives a, two spaces, b.
            _plainText = CutMatches (_plainText, matches).Trim();

            _isParsed = true;
        }

        /// <summary>
        /// Matches are removed from last to first, so the earlier match indices still point at the
        /// right characters.
        /// </summary>
        private string CutMatches (string value, System.Text.RegularExpressions.MatchCollection matches)
            => Enumerable.Range (0, matches.Count)
                .Select (index => matches.Count - index - 1)
                .Aggregate (value, (acc, index) => acc.Remove (matches [index].Index, matches [index].Length)); 

        private bool TryMapMatch (System.Text.RegularExpressions.Match match, out string excludedWord)
        {
            var group = match.Groups [ "excludedWord" ];
            // The leading hyphen is dropped, so -qux gives qux.
            excludedWord = group.Success 
                ? group.Value.Remove (0, 1) 
                : null;
            return group.Success;
        }

        public override System.Collections.Generic.IReadOnlyCollection<string> GetExcludedWords()
        {
            if (!_isParsed)
                Parse ();
            return _excludedWords;
        }

        public override string GetPlainText()
        {
            if (!_isParsed)
                Parse ();
            return _plainText;
        }

        private static bool TryMapMatch (System.Text.RegularExpressions.Match match, out SearchPhrase phrase)
        {
            var wordGroup = match.Groups ["exactPhrase"];
            if (wordGroup.Success)
            {
                // All quotes are stripped, and a phrase left empty or blank is rejected.
                var value = wordGroup.Value.Replace ("\"", "");
                if (!string.IsNullOrWhiteSpace (value))
                {
                     phrase = new SearchPhrase (value, true);
                     return true;
                }
            }

            var phraseGroup = match.Groups ["phrase"];
            if (phraseGroup.Success)
            {
                // The leading tilde is dropped, then the quotes.
                var value = phraseGroup.Value.Remove(0, 1).Replace ("\"", "");
                if (!string.IsNullOrWhiteSpace (value))
                {
                    phrase = new SearchPhrase (value, false);
                    return true;
                }
            }

            phrase = null;
            return false;
        }


        /// <summary>
        /// A token must start at the string start or after a space, and end before a space or the
        /// string end. The lazy .+? stops at the first closing quote or space that satisfies this.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex _regex = new System.Text.RegularExpressions.Regex(@"(?<=^| )((?<phrase>~"".+?"")|(?<exactPhrase>"".+?"")|(?<excludedWord>-.+?))(?= |$)"); // Расширенный поисковой запрос с добавлением исключений.
    }
}
