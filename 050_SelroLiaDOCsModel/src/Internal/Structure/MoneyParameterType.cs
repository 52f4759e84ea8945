/*
 * Money parameter type that holds values as System.Decimal, with a range equal to the long range.
 * It marks itself as money and range-capable, parses text with decimal parsing, and creates
 * DecimalParameter instances. Its conversion targets are Int, BigInt and the string types.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Internal.Structure
{
	internal class MoneyParameterType : FloatParameterTypeBase
	{
		public MoneyParameterType()
			: base(SelroLia.DOCs.Data.ParameterTypeId.Money)
		{
		}

		public override string Name
		{
			get { return Resources.Strings.Texts.MoneyParameterTypeText; }
		}

		/// <summary>
		/// Eight bytes, the same as BigInt, whose range it copies.
		/// </summary>
		public override int MaxSize
		{
			get { return 8; }
		}

		public override Type LanguageType
		{
			get { return typeof(Decimal); }
		}

		/// <summary>
		/// Decimal(long) keeps the exact value, so the bounds are -9223372036854775808 and
		/// 9223372036854775807 with no fractional part.
		/// </summary>
		public override object MinValue
		{
			get { return new Decimal(Int64.MinValue); }
		}

		public override object MaxValue
		{
			get { return new Decimal(Int64.MaxValue); }
		}

		public override bool IsMoney
		{
			get { return true; }
		}

		public override bool SupportsRange
		{
			get { return true; }
		}

		public override List<ParameterType> GetConversionList()
		{
			List<ParameterType> result = new List<ParameterType>() { ParameterType.Int, ParameterType.BigInt };
			ParameterType.AddStringTypes(result);

			return result;
		}

		/// <summary>
		/// Uses decimal.Parse's default style, so a fractional part is accepted. Text beyond the
		/// decimal range throws, and the comparison operator is not used.
		/// </summary>
		internal override object ParseString(string s, IFormatProvider provider, SelroLia.DOCs.Model.Search.ComparisonOperator @operator)
		{
			return decimal.Parse(s, provider);
		}

		internal override bool TryParseString(string s, IFormatProvider provider, out object result)
		{
			Decimal value;

			// With NumberStyles.Any, text such as a currency-formatted amount can also parse. On
			// failure, result is null.
			if (decimal.TryParse(s, NumberStyles.Any, provider, out value))
			{
				result = value;
				return true;
			}

			result = null;
			return false;
		}

		internal override Parameters.Parameter CreateParameter(Parameters.ParameterCollection owner, ParameterInfo info)
		{
			return new Parameters.DecimalParameter(owner, info);
		}

		public override Type GetObjectParameterType()
		{
			return typeof(Parameters.DecimalParameter);
		}
	}
}
