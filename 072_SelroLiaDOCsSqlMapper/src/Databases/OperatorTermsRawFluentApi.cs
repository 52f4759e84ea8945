/*
 * Fluent extensions on Queries.TermBlock that add raw comparison terms. Each method builds one
 * term, passes it to AddTerm, and returns the same block so calls can be chained. Field names are
 * resolved through the database's Naming rules. Value strings go into the term unchanged, so the
 * caller must supply them in final escaped form.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Security;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	public static class OperatorTermsRawFluentApi
	{
		public static Queries.TermBlock WithRawValueFieldTerm(this Queries.TermBlock termBlock, string field, Oper oper, string escapedValue)
		{
			// A string field and an enum field both resolve through Naming.GetName. Only the field
			// name is converted; escapedValue is kept exactly as given.
			termBlock.AddTerm(new Queries.RawOperatorTerm(termBlock, termBlock.Database.Naming.GetName(field), oper, escapedValue));

			return termBlock;
		}

		public static Queries.TermBlock WithRawValueFieldTerm<TEnum>(this Queries.TermBlock termBlock, TEnum field, Oper oper, string escapedValue) where TEnum : Enum
		{
			termBlock.AddTerm(new Queries.RawOperatorTerm(termBlock, termBlock.Database.Naming.GetName(field), oper, escapedValue));

			return termBlock;
		}

		public static Queries.TermBlock WithRawValueFieldTerm(this Queries.TermBlock termBlock, string alias, string field, Oper oper, string escapedValue)
		{
			// Resolves the field together with its table alias through GetNameWithAlias instead of
			// GetName.
			termBlock.AddTerm(new Queries.RawOperatorTerm(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, escapedValue));

			return termBlock;
		}

		public static Queries.TermBlock WithRawValueFieldTerm<TEnum>(this Queries.TermBlock termBlock, string alias, TEnum field, Oper oper, string escapedValue) where TEnum : Enum
		{
			termBlock.AddTerm(new Queries.RawOperatorTerm(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, escapedValue));

			return termBlock;
		}

		/// <summary>
		/// Both operands are raw, so neither side passes through the naming rules.
		/// </summary>
		public static Queries.TermBlock WithRawTerm(this Queries.TermBlock termBlock, string escapedValue1, Oper oper, string escapedValue2)
		{
			termBlock.AddTerm(new Queries.RawOperatorTerm(termBlock, escapedValue1, oper, escapedValue2));

			return termBlock;
		}

		/// <summary>
		/// The whole condition is one raw string, with no operator and no naming applied.
		/// </summary>
		public static Queries.TermBlock WithRawTerm(this Queries.TermBlock termBlock, string term)
		{
			termBlock.AddTerm(new Queries.RawTerm(termBlock, term));

			return termBlock;
		}
	

		/// <summary>
		/// "rawField BETWEEN begin AND end"; the field is taken as written, without naming rules.
		/// </summary>
		public static Queries.TermBlock WithRawBetween(this Queries.TermBlock termBlock, string rawField, int beginValue, int endValue)
		{
			termBlock.AddTerm(new Queries.BetweenTermInt(termBlock, rawField, beginValue, endValue));

			return termBlock;
		}
	}
}
