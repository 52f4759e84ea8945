/*
 * Pulls the text between curly braces out of a string through one shared, lazily created compiled
 * regex.
 */
using System.Text.RegularExpressions;

namespace SelroLia.Reporting.CAD.MacroGenerator.ReportModel
{
    internal class TagParser
    {
        private static TagParser _instance;

        private Regex _parser;

        public static TagParser Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TagParser();
                }
                return _instance;
            }
        }

        private TagParser()
        {
            // The greedy pattern spans from the first brace to the last one on a line, so
            // "a{X}b{Y}" yields "X}b{Y", and "{}" does not match.
            _parser = new Regex("{(?<tag>.+)}", RegexOptions.Compiled);
        }

        public string GetTag(string value)
        {
            Match match = _parser.Match(value);

            if ((match != null) && (match.Success))
            {
                return match.Groups["tag"].Value;
            }

            // Empty string signals no tag.
            return string.Empty;
        }
    }
}
