/*
 * Abstract base for the integer parameter types. It fixes the traits they share: integer, signed,
 * nullable and range-capable. It also supplies their comparison operators and their formatter.
 * Each subclass provides LanguageType, which DefaultValue uses to box a zero of the right CLR
 * type.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Internal.Structure
{
	internal abstract class IntegerParameterType : ParameterType
	{
        protected IntegerParameterType(global::SelroLia.DOCs.Data.ParameterTypeId typeId)
            : base(typeId)
        {
        }

        /// <summary>
        /// Convert.ChangeType turns the int literal 0 into the subclass's LanguageType, so a
        /// TinyInt default is a boxed byte 0 and a BigInt default is a boxed long 0, not a boxed
        /// int.
        /// </summary>
        public override object DefaultValue
		{
			get { return Convert.ChangeType(0, LanguageType); }
		}

		public override bool IsInt
		{
			get { return true; }
		}

		public override bool IsSigned
		{
			get { return true; }
		}

		public override bool SupportsNullable
		{
			get { return true; }
		}

		public override bool SupportsRange
		{
			get { return true; }
		}

		/// <summary>
		/// Builds a new list on every call, so a caller may change it freely. Besides the equality,
		/// set and ordering operators, it also offers the substring operators.
		/// </summary>
		public override List<ComparisonOperator> GetComparisonOperators()
		{
			return new List<ComparisonOperator>()
				{
					ComparisonOperator.Equal, ComparisonOperator.NotEqual,
					ComparisonOperator.IsOneOf, ComparisonOperator.IsNotOneOf,
					ComparisonOperator.GreaterThan, ComparisonOperator.LessThan,
					ComparisonOperator.GreaterThanOrEqual, ComparisonOperator.LessThanOrEqual,
					ComparisonOperator.StartsWithSubstring, ComparisonOperator.EndsWithSubstring,
					ComparisonOperator.ContainsSubstring, ComparisonOperator.NotContainSubstring
				};
		}

		/// <summary>
		/// Integer values are therefore displayed without group separators unless the format is
		/// exactly "G".
		/// </summary>
		internal override ParameterFormatter GetParameterFormatter()
		{
			return new IntegerParameterFormatter();
		}
	}
}
