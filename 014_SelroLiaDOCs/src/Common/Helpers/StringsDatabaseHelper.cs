/*
 * Prepares strings for SQL: PrepareString doubles single quotes, and PrepareStringSQL also doubles
 * double quotes. GetDatabaseFriendlyName turns an arbitrary name into letters, digits and single
 * underscores, then passes it through Transliterator and falls back to defaultName when nothing is
 * left.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Common.Helpers
{
    public static class StringsDatabaseHelper
    {
        /// <summary>
        /// Every character that is neither a letter nor a digit becomes this underscore.
        /// </summary>
        private const char _charReplacer = '_';
        public static readonly int TableNameMaxLength = 40;
        private static readonly string _stringReplacer = _charReplacer.ToString();
        /// <summary>
        /// Two underscores in a row, the pattern collapsed by GetDatabaseFriendlyName.
        /// </summary>
        private static readonly string _stringReplacerCombo2X = _stringReplacer + _stringReplacer;

        /// <summary>
        /// Возвращает подготовленную строку для использования в запросах к базе данных
        /// </summary>
        /// <param name="preparedString">Подготавливаемая строка</param>
        /// <returns>Подготовленная строка</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string PrepareString( this string preparedString )
        {
            // Null, empty and whitespace-only strings are returned unchanged.
            if ( string.IsNullOrWhiteSpace(preparedString) )
                return preparedString;

            if ( !preparedString.Contains("'") )
                return preparedString;

            // Doubling quotes escapes them inside a quoted SQL literal, e.g. O'Brien becomes
            // O''Brien.
            return preparedString.Replace("'", "''");
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string PrepareStringSQL( this string preparedString )
        {
            // Also doubles double quotes, as needed inside a double-quoted SQL identifier.
            return PrepareString(preparedString).Replace("\"", "\"\"");
        }

        public static string GetDatabaseFriendlyName( string sourceName, string prefixForDigits, string defaultName )
        {
            var result = sourceName.ReplaceSymbols(LeaveLetterOrDigit);
            // A single Replace pass leaves pairs behind, e.g. "a___b_" becomes "a__b_", so the
            // loop repeats until "a_b_" remains.
            while ( result.Contains(_stringReplacerCombo2X) )
                result = result.Replace(_stringReplacerCombo2X, _stringReplacer);
            // Trimming leading and trailing underscores turns "a_b_" into "a_b".
            result = result.Trim(_charReplacer);

            if ( string.IsNullOrEmpty(result) || result == _stringReplacer )
                result = defaultName;

            // The underscore is passed along to Transliterator, and defaultName also goes through
            // transliteration when it replaced an empty result.
            string transliterate = Transliterator.TransliterateString(result, new List<char> { _charReplacer });

            if ( string.IsNullOrEmpty(transliterate) )
                return defaultName;

            // A name starting with a digit gets prefixForDigits in front.
            if ( char.IsDigit(transliterate[0]) )
                transliterate = prefixForDigits + transliterate;

            return transliterate;
        }

        private static IEnumerable<char> LeaveLetterOrDigit( char c )
        {
            yield return char.IsLetterOrDigit(c) ? c : _charReplacer;
        }
    }
}
