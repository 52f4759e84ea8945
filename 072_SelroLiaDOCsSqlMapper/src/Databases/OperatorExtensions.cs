/*
 * Converts SQL comparison-operator text into an Oper value. Symbols must match exactly and
 * keywords match in any letter case; any other text, including null, throws.
 */
using System;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	public static class OperatorExtensions
	{
		#region methods

		public static Oper Parse(string value)
		{
			if (value == "=")
				return Oper.Equal;
			if (value == "<>")
				return Oper.NotEqual;
			if (value == ">")
				return Oper.GreaterThan;
			if (value == ">=")
				return Oper.GreaterThanOrEqual;
			if (value == "<")
				return Oper.LessThan;
			if (value == "<=")
				return Oper.LessThanOrEqual;

			// Keywords are compared ordinally ignoring case, so "is not" yields IsNot, but "IS
			// NOT" with two inner spaces matches nothing and throws.
			if (string.Equals(value, "IS", StringComparison.OrdinalIgnoreCase))
				return Oper.Is;
			if (string.Equals(value, "IS NOT", StringComparison.OrdinalIgnoreCase))
				return Oper.IsNot;
			if (string.Equals(value, "LIKE", StringComparison.OrdinalIgnoreCase))
				return Oper.Like;
			if (string.Equals(value, "NOT LIKE", StringComparison.OrdinalIgnoreCase))
				return Oper.NotLike;

			throw new InvalidOperationException(value);
		}

		#endregion
	}
}
