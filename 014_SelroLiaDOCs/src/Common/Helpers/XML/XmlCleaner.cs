/*
 * Strips characters that the pattern marks as invalid in XML, such as unpaired surrogate halves
 * and the listed control characters.
 */
using System.Text.RegularExpressions;

namespace SelroLia.DOCs.Common.Helpers.XML
{
    public static class XmlCleaner
    {
        private static readonly Regex _invalidXMLChars = new Regex(
            @"(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]|[\uD800-\uDBFF](?![\uDC00-\uDFFF])|[\x00-\x08\x0B\x0C\x0E-\x1F\x7F-\x9F\uFEFF\uFFFE\uFFFF]",
            RegexOptions.Compiled);

        public static string RemoveInvalidXMLChars(string text)
        {
            // Null and empty input both yield an empty string.
            if (!string.IsNullOrEmpty(text))
                return _invalidXMLChars.Replace(text, string.Empty);
            return string.Empty;
        }
    }
}
