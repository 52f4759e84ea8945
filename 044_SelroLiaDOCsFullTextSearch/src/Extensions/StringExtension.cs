using System.Text.RegularExpressions;

namespace SelroLia.DOCs.FullTextSearch.Extensions
{
    public static class StringExtension
    {
        /// <summary>
        /// Accepts positive decimal integers without sign or leading zero: "12" matches, while "0",
        /// "012" and "-3" do not.
        /// </summary>
        private static readonly Regex _regex = new Regex("^[1-9][0-9]*$", RegexOptions.Compiled);

        public static bool IsMatchFileId(this string name)
        {
            return _regex.IsMatch(name);
        }

        public static bool IsMatchFileVersion(this string name)
        {
            return _regex.IsMatch(name);
        }

        public static int AsVersion(this string name)
        {
            // The regex does not bound length, so "9999999999" passes the match checks yet makes
            // int.Parse throw an OverflowException.
            return int.Parse(name);
        }
    }
}
