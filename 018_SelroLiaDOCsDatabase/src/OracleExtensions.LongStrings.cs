using System.Collections.Generic;
using System.Text;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Database
{
	public static partial class OracleExtensions
	{
		/// <summary>
		/// A string value longer than an Oracle string literal may be (the NChar maximum) is
		/// written as TO_NCLOB pieces joined by ||, each piece short enough to be a literal.
		/// Other values, and strings that fit, are left to the ordinary escaping (false).
		/// </summary>
		private static bool ParameterValueTooLongString( object value, ParameterInfo databaseParameterInfo, ParameterTypeId type, out string processedValue )
		{
			processedValue = string.Empty;
			if( !( value is string text ) || !ParameterTypeInfo.IsString( type ) )
			{
				return false;
			}

			int maxLiteralLength = GetMaxSize( ParameterTypeId.NChar );
			if( text.Length <= maxLiteralLength )
			{
				return false;
			}

			var pieces = new List<string>();
			for( int start = 0; start < text.Length; start += maxLiteralLength )
			{
				string piece = text.Substring( start, System.Math.Min( maxLiteralLength, text.Length - start ) );
				pieces.Add( "TO_NCLOB(N'" + piece.Replace( "'", "''" ) + "')" );
			}

			processedValue = string.Join( " || ", pieces );
			return true;
		}
	}
}
