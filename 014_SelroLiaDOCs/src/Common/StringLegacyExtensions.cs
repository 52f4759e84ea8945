/*
 * Extension overloads that turn a char argument into a one-character string and forward it to the
 * string-based String methods. Further helpers join a Substring with other strings, compare a
 * regex Group's value with a string, and parse an int from the end of a string.
 */
using System;
using System.Text.RegularExpressions;

namespace SelroLia.DOCs.Common
{
	public static class StringLegacyExtensions
	{
		public static string[] Split( this string str, char separator,
			StringSplitOptions options = StringSplitOptions.None )
		{
			return str.Split( new string[] { separator.ToString() }, options );
		}
		public static string[] Split( this string str, string separator,
			StringSplitOptions options = StringSplitOptions.None )
		{
			return str.Split( new string[] { separator }, options );
		}
		public static bool Contains( this string str, char value )
		{
			return str.Contains( value.ToString() );
		}
		public static bool Contains( this string str, string value, StringComparison comparisonType )
		{
			// IndexOf returns -1 only when value is absent, so a match at index 0 counts, and an
			// empty value gives true.
			return str.IndexOf( value, comparisonType ) > -1;
		}
		public static bool StartsWith( this string str, char value )
		{
			return str.StartsWith( value.ToString() );
		}
		public static bool EndsWith( this string str, char value )
		{
			return str.EndsWith( value.ToString() );
		}
		public static string SubstringWithConcat( this string str, int length, string str2 )
		{
			return str.Substring( 0, length ) + str2;
		}
		public static string SubstringWithConcat( this string str, int length,
			string str2, string str3 )
		{
			return str.Substring( 0, length ) + str2 + str3;
		}
		public static string SubstringWithConcat( this string str, string str2, string str3,
			int start, int length )
		{
			// The substring comes from str3, not from str, so ("ab", "c", "xyz", 1, 2) gives
			// "abcyz".
			return str + str2 + str3.Substring( start, length );
		}
		public static bool ValueEqual( this Group group, string value )
		{
			return group.Value == value;
		}
		public static string SubstringWithConcat( this string str,
			int startIndex, int length, string value )
		{
			return str.Substring( startIndex, length ) + value;
		}
		public static bool TryParseInt( this string str, int index, out int value )
		{
			// Parses from index to the end, so "ab42" with index 2 gives 42 and true. An index
			// equal to the length parses an empty string and returns false.
			return int.TryParse( str.Substring( index ), out value );
		}
	}
}
