/*
 * Describes the boolean parameter type. It defaults to false, takes false as its minimum and true
 * as its maximum, is not nullable, and can be searched only by equality. It converts to the three
 * integer types and to the string types. Text input is accepted as the localized yes or no word, a
 * .NET boolean literal, or an integer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Structure
{
	internal class BooleanParameterType : ParameterType
	{
		public BooleanParameterType()
			: base( SelroLia.DOCs.Data.ParameterTypeId.Boolean )
		{
		}

		public override string Name
		{
			get { return Texts.BooleanParameterTypeText; }
		}

		public override int MaxSize
		{
			get { return 1; }
		}

		public override Type LanguageType
		{
			get { return typeof( Boolean ); }
		}

		public override object DefaultValue
		{
			get { return false; }
		}

		public override List<ParameterType> GetConversionList()
		{
			List<ParameterType> list = new List<ParameterType>
			{
				SmallInt,
				Int,
				BigInt
			};

			AddStringTypes( list );
			return list;
		}

		public override List<ComparisonOperator> GetComparisonOperators()
		{
			// Equality is the only operator offered for search.
			return new List<ComparisonOperator>() { ComparisonOperator.Equal };
		}

		internal override ParameterFormatter GetParameterFormatter()
		{
			return new BooleanParameterFormatter();
		}

		/// <summary>
		/// The localized yes and no texts are checked before numbers, then "true" or "false"; other
		/// text makes bool.Parse throw.
		/// </summary>
		internal override Object ParseString( String s, IFormatProvider provider, ComparisonOperator @operator )
		{
			if ( s == Texts.YesText )
				return true;
			else if ( s == Texts.NoText )
				return false;

			// NumberStyles.Any with the caller's provider accepts forms such as " 1 " or "-3". Any
			// nonzero integer counts as true, so "2" gives true and "0" gives false.
			if ( Int32.TryParse( s, NumberStyles.Any, provider, out int intValue ) )
				return intValue != 0;

			return bool.Parse( s );
		}

		internal override bool TryParseString( string s, IFormatProvider provider, out Object result )
		{
			// Value and flag start as false and are set together by whichever step first
			// recognises the text.
			bool value = false;
			bool converted = false;
			if ( s == Texts.YesText )
			{
				value = true;
				converted = true;
			}
			else if ( s == Texts.NoText )
			{
				value = false;
				converted = true;
			}

			// Unlike ParseString, this tries the boolean literal before the integer. No text
			// parses as both, so the order does not change the result.
			if ( !converted )
				converted = bool.TryParse( s, out value );

			if ( !converted )
			{
				converted = Int32.TryParse( s, NumberStyles.Any, provider, out int intValue );
				if ( converted )
					value = intValue != 0;
			}
			// On failure the result is null and the method returns false; a bool is boxed only on
			// success.
			result = converted ? (object)value : (object)null;
			return converted;
		}

		public override bool IsBoolean
		{
			get { return true; }
		}

		public override Object MinValue
		{
			get { return false; }
		}

		public override Object MaxValue
		{
			get { return true; }
		}

		internal override Parameter CreateParameter( ParameterCollection owner, ParameterInfo info )
		{
			return new BooleanParameter( owner, info );
		}

		public override Type GetObjectParameterType()
		{
			return typeof( BooleanParameter );
		}

		public override bool SupportsNullable
		{
			get { return false; }
		}
	}
}
