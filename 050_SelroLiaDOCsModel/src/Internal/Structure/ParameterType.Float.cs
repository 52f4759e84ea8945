/*
 * Defines the floating-point parameter types for double, single and decimal values on a base that
 * fixes their default value, sign, nullability, formatter and the twelve comparison operators they
 * share. Each concrete type maps to its CLR numeric type and bounds, parses text with that type's
 * own parser and creates the matching parameter object. Each also lists the other numeric types it
 * may be converted to, followed by the string types.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

using Texts = SelroLia.DOCs.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Internal.Structure
{
	internal abstract class FloatParameterTypeBase : ParameterType
	{
		public override object DefaultValue
		{
			get
			{
				// Converting the int 0 to the subclass's LanguageType yields a boxed 0.0 double,
				// 0f float or 0m decimal, so the default compares equal to stored values of the
				// same type, which a boxed int 0 would not.
				return System.Convert.ChangeType(0, this.LanguageType);
			}
		}

		public override bool IsFloat
		{
			get
			{
				return true;
			}
		}
		public override bool IsSigned
		{
			get
			{
				return true;
			}
		}

		public override List<ComparisonOperator> GetComparisonOperators()
		{
			// Besides equality and ordering, numbers also accept IsOneOf lists and substring
			// operators on their text.
			return new List<ComparisonOperator>(12)
			{
				ComparisonOperator.Equal,
				ComparisonOperator.NotEqual,
				ComparisonOperator.IsOneOf,
				ComparisonOperator.IsNotOneOf,
				ComparisonOperator.GreaterThan,
				ComparisonOperator.LessThan,
				ComparisonOperator.GreaterThanOrEqual,
				ComparisonOperator.LessThanOrEqual,
				ComparisonOperator.StartsWithSubstring,
				ComparisonOperator.EndsWithSubstring,
				ComparisonOperator.ContainsSubstring,
				ComparisonOperator.NotContainSubstring,
			};
		}

		internal override ParameterFormatter GetParameterFormatter()
		{
			return new FloatPointParameterFormatter();
		}

		public override bool SupportsNullable
		{
			get
			{
				return true;
			}
		}

		protected FloatParameterTypeBase(SelroLia.DOCs.Data.ParameterTypeId typeId)
			: base(typeId)
		{}
	}
	internal class FloatParameterType : FloatParameterTypeBase
	{
		public override string Name
		{
			get
			{
				return Texts.FloatParameterTypeText;
			}
		}

		public override int MaxSize
		{
			get
			{
				return 8;
			}
		}
		public override Type LanguageType
		{
			get
			{
				return typeof(double);
			}
		}
		public override object MinValue
		{
			get
			{
				return double.MinValue;
			}
		}
		public override object MaxValue
		{
			get
			{
				return double.MaxValue;
			}
		}

		/// <summary>
		/// Float can become Real or Percent; Decimal is not among its targets.
		/// </summary>
		public override List<ParameterType> GetConversionList()
		{
			var result = new List<ParameterType>
			{
				ParameterType.Real,
				ParameterType.Percent,
			};

			AddStringTypes(result);

			return result;
		}

		internal override object ParseString(string s, IFormatProvider provider, ComparisonOperator @operator)
		{
			// Uses the default number style, which rejects such input as currency symbols that
			// TryParseString's NumberStyles.Any accepts, and throws on failure; the operator is
			// ignored.
			return double.Parse(s, provider);
		}
		internal override bool TryParseString(string s, IFormatProvider provider, out object result)
		{
			// NumberStyles.Any allows signs, thousands separators, exponents, currency symbols and
			// parentheses for negatives; with a provider whose decimal separator is a comma, "1,5"
			// yields 1.5, and a null provider means the current culture.
			if (double.TryParse(s, NumberStyles.Any, provider, out double doubleResult))
			{
				result = doubleResult;
				return true;
			}

			result = null;
			return false;
		}
		internal override Parameter CreateParameter(ParameterCollection owner, SelroLia.DOCs.Model.Structure.ParameterInfo info)
		{
			return new DoubleParameter(owner, info);
		}
		public override Type GetObjectParameterType()
		{
			return typeof(DoubleParameter);
		}

		public FloatParameterType()
			: base((SelroLia.DOCs.Data.ParameterTypeId)4)
		{
		}
	}
	internal class RealParameterType : FloatParameterTypeBase
	{
		public override string Name
		{
			get
			{
				return Texts.RealParameterTypeText;
			}
		}

		public override int MaxSize
		{
			get
			{
				return 4;
			}
		}
		public override Type LanguageType
		{
			get
			{
				return typeof(float);
			}
		}
		public override object MinValue
		{
			get
			{
				return float.MinValue;
			}
		}
		public override object MaxValue
		{
			get
			{
				return float.MaxValue;
			}
		}

		/// <summary>
		/// Of the three types here, only this one overrides SupportsRange.
		/// </summary>
		public override bool SupportsRange
		{
			get
			{
				return true;
			}
		}

		public override List<ParameterType> GetConversionList()
		{
			var result = new List<ParameterType>
			{
				ParameterType.Float,
				ParameterType.Percent,
			};

			AddStringTypes(result);

			return result;
		}

		internal override object ParseString(string s, IFormatProvider provider, ComparisonOperator @operator)
		{
			return float.Parse(s, provider);
		}
		internal override bool TryParseString(string s, IFormatProvider provider, out object result)
		{
			// Parsed as float, so digits past about seven significant places are rounded away.
			if (float.TryParse(s, NumberStyles.Any, provider, out var floatResult))
			{
				result = floatResult;
				return true;
			}

			result = null;
			return false;
		}
		internal override Parameter CreateParameter(ParameterCollection owner, SelroLia.DOCs.Model.Structure.ParameterInfo info)
		{
			return new SingleParameter(owner, info);
		}
		public override Type GetObjectParameterType()
		{
			return typeof(SingleParameter);
		}

		public RealParameterType()
			: base((SelroLia.DOCs.Data.ParameterTypeId)11)
		{
		}
	}
	internal class DecimalParameterType : FloatParameterTypeBase
	{
		public override string Name
		{
			get
			{
				return Texts.DecimalParameterTypeText;
			}
		}

		public override int MaxSize
		{
			get
			{
				return 38;
			}
		}
		public override Type LanguageType
		{
			get
			{
				return typeof(decimal);
			}
		}
		public override object MinValue
		{
			get
			{
				return decimal.MinValue;
			}
		}
		public override object MaxValue
		{
			get
			{
				return decimal.MaxValue;
			}
		}

		/// <summary>
		/// Decimal converts to either binary floating type, though neither of their lists offers
		/// Decimal back.
		/// </summary>
		public override List<ParameterType> GetConversionList()
		{
			var result = new List<ParameterType>
			{
				ParameterType.Float,
				ParameterType.Real,
			};

			AddStringTypes(result);

			return result;
		}

		internal override object ParseString(string s, IFormatProvider provider, ComparisonOperator @operator)
		{
			return decimal.Parse(s, provider);
		}
		internal override bool TryParseString(string s, IFormatProvider provider, out object result)
		{
			// NumberStyles.Any also admits exponent notation here, so "1.5E2" with the invariant
			// culture yields 150.
			if (decimal.TryParse(s, NumberStyles.Any, provider, out var decimalResult))
			{
				result = decimalResult;
				return true;
			}

			result = null;
			return false;
		}
		internal override Parameter CreateParameter(ParameterCollection owner, SelroLia.DOCs.Model.Structure.ParameterInfo info)
		{
			return new DecimalParameter(owner, info);
		}
		public override Type GetObjectParameterType()
		{
			return typeof(DecimalParameter);
		}

		public DecimalParameterType()
			: base((SelroLia.DOCs.Data.ParameterTypeId)28)
		{
		}
	}
}
