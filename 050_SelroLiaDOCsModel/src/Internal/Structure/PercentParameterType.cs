/*
 * Percent parameter type that holds values as double over the full double range, parses text with
 * double parsing, and formats through PercentParameterFormatter. Its conversion targets are Float,
 * Real and the string types, and it creates PercentParameter instances.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Internal.Structure
{
	internal class PercentParameterType : FloatParameterTypeBase
	{
		public PercentParameterType()
			: base(SelroLia.DOCs.Data.ParameterTypeId.Percent)
		{
		}

		public override string Name
		{
			get { return Resources.Strings.Texts.ProcentParameterTypeText; }
		}

		/// <summary>
		/// Eight bytes, the size of a double.
		/// </summary>
		public override int MaxSize
		{
			get { return 8; }
		}

		public override Type LanguageType
		{
			get { return typeof(double); }
		}

		public override object MinValue
		{
			get { return Double.MinValue; }
		}

		public override object MaxValue
		{
			get { return Double.MaxValue; }
		}

		public override List<ParameterType> GetConversionList()
		{
			List<ParameterType> result = new List<ParameterType>() { ParameterType.Float, ParameterType.Real };
			ParameterType.AddStringTypes(result);

			return result;
		}

		/// <summary>
		/// Uses Double.Parse's default style. Invalid text throws, and the comparison operator is
		/// not used.
		/// </summary>
		internal override object ParseString(string s, IFormatProvider provider, SelroLia.DOCs.Model.Search.ComparisonOperator @operator)
		{
			return Double.Parse(s, provider);
		}

		internal override bool TryParseString(string s, IFormatProvider provider, out object result)
		{
			double value;

			// On failure, result is null. NumberStyles.Any also allows currency symbols and
			// parentheses.
			if (Double.TryParse(s, NumberStyles.Any, provider, out value))
			{
				result = value;
				return true;
			}

			result = null;
			return false;
		}

		/// <summary>
		/// The percent formatter's "P" format multiplies by 100, so a stored 0.5 is shown as 50
		/// percent.
		/// </summary>
		internal override ParameterFormatter GetParameterFormatter()
		{
			return new PercentParameterFormatter();
		}

		/// <summary>
		/// PercentParameter is also what GetObjectParameterType reports, so the two stay in step.
		/// </summary>
		internal override Parameters.Parameter CreateParameter(Parameters.ParameterCollection owner, ParameterInfo info)
		{
			return new Parameters.PercentParameter(owner, info);
		}

		public override Type GetObjectParameterType()
		{
			return typeof(Parameters.PercentParameter);
		}
	}
}
