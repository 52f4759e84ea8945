/*
 * Factory helpers that create case fields bound to a query: a searched template with no
 * simple-expression field, a simple CASE template keyed on a query field, or a two-branch bool
 * case.
 */
using System;
using SelroLia.DOCs.Database.Interfaces;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database.Select.Fields
{
	public static class CaseFieldBuilder
	{
		/// <summary>
		/// Default prefix handed to the BoolCaseField constructor for its automatically created
		/// term block.
		/// </summary>
		public const string TermBlockPrefix = "termCase_";

		public static CaseField BuildTemplate(this QueryBuilder query, string caseFieldAlias = "")
		{
			if (query == null) throw new ArgumentNullException(nameof(query));
			return new CaseField(query, null, caseFieldAlias);
		}

		public static CaseField BuildTemplateForField(QueryBuilder query, string whenFieldName, string caseFieldAlias)
		{
			return BuildTemplateForField(query, string.Empty, whenFieldName, caseFieldAlias);
		}

		public static CaseField BuildTemplateForField(QueryBuilder query, string whenTableName, string whenFieldName, string caseFieldAlias)
		{
			if (query == null) throw new ArgumentNullException(nameof(query));
			// The field text comes from query.Field; the two-argument overload passes an empty
			// table name.
			var simpleExpressionField = query.Field(whenTableName, whenFieldName);
			return new CaseField(query, simpleExpressionField, caseFieldAlias);
		}

		public static BoolCaseField BuildBoolCaseTemplate(QueryBuilder query, string caseFieldAlias, BoolCaseFieldUsedType usedType, string termBlockPrefix = TermBlockPrefix)
		{
			return new BoolCaseField(query, caseFieldAlias, usedType, termBlockPrefix);
		}
	}
}
