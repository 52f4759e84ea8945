/*
 * Small money parameter type that holds values as System.Decimal with four decimal places and a
 * 32-bit scaled range. It marks itself as money and range-capable, parses text with decimal
 * parsing, and creates DecimalParameter instances, the same as Money. Its conversion targets are
 * Int, BigInt, Money and the string types.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Internal.Structure
{
	internal class SmallMoneyParameterType : FloatParameterTypeBase
	{
		public SmallMoneyParameterType()
			: base(SelroLia.DOCs.Data.ParameterTypeId.SmallMoney)
		{
		}

		public override string Name
		{
			get { return Resources.Strings.Texts.SmallMoneyParameterTypeText; }
		}

		public override int MaxSize
		{
			get { return 4; }
		}

		public override Type LanguageType
		{
			get { return typeof(Decimal); }
		}

		/// <summary>
		/// The low 32 bits of Int32.MinValue read as unsigned are 2147483648. With the sign set and
		/// a scale of 4, the minimum is -214748.3648.
		/// </summary>
		public override object MinValue
		{
			get { return new Decimal(Int32.MinValue, 0, 0, true, 4); }
		}

		/// <summary>
		/// 2147483647 with a scale of 4 gives a maximum of 214748.3647.
		/// </summary>
		public override object MaxValue
		{
			get { return new Decimal(Int32.MaxValue, 0, 0, false, 4); }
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
			// Money is listed as a target because its range contains this one.
			List<ParameterType> result = new List<ParameterType>() { ParameterType.Int, ParameterType.BigInt, ParameterType.Money };
			ParameterType.AddStringTypes(result);
			return result;
		}

		/// <summary>
		/// decimal.Parse accepts text beyond the small money bounds, and the comparison operator is
		/// not used.
		/// </summary>
		internal override object ParseString(string s, IFormatProvider provider, SelroLia.DOCs.Model.Search.ComparisonOperator @operator)
		{
			return decimal.Parse(s, provider);
		}

		internal override bool TryParseString(string s, IFormatProvider provider, out object result)
		{
			Decimal value;

			// On failure, result is null and false is returned.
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
			return new SelroLia.DOCs.Model.Parameters.DecimalParameter(owner, info);
		}

		public override Type GetObjectParameterType()
		{
			return typeof(Parameters.DecimalParameter);
		}
	}
}
