using System;
using System.Text;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database.Select.Fields
{
	/// <summary>
	/// Represent dynamic field with case expression only with one field condition is <see cref="Terms"/>.
	/// If condition is true the true value will be returned
	/// otherwise the false value will be returned.
	/// </summary>
	public class BoolCaseField : CaseFieldBase
	{
		/// <summary>
		/// Builds CASE WHEN &lt;terms&gt; THEN true ELSE false END. The terms start empty and are
		/// filled through Terms.
		/// </summary>
		public BoolCaseField(QueryBuilder query, string alias, BoolCaseFieldUsedType usedType, string termBlockPrefix = CaseFieldBuilder.TermBlockPrefix) : base(query, alias)
		{
			var terms = new TermBlock(query, "%%AutoTermBlock%%", termBlockPrefix);
			switch (usedType)
			{
				// Int form: WHEN ... THEN 1 ELSE 0, with both values escaped.
				case BoolCaseFieldUsedType.Int:
					{
						WhenCondition = new FieldWhenCondition(this, terms, 1);
						ElseCondition = new FieldElseCondition(this, 0);
					}
					break;
				// Boolean form: the database's own true and false literals, inserted without
				// escaping so they stay literals.
				case BoolCaseFieldUsedType.Boolean:
					{
						var trueValueString = query.Database.ValuesManager.TrueValueString;
						var falseValueString = query.Database.ValuesManager.FalseValueString;
						WhenCondition = new FieldWhenCondition(this, terms, trueValueString, false);
						ElseCondition = new FieldElseCondition(this, falseValueString, false);
					}
					break;
				default: throw new NotSupportedException(usedType.ToString());
			}
		}

		/// <summary>
		/// Makes a plain CaseField with an empty alias and one WHEN for the given term, returning
		/// the database true or false literal.
		/// </summary>
		public static CaseField CreateForTerm(QueryBuilder query, Term term)
		{
			var valuesManager = query.Database.ValuesManager;
			return FluentApiFieldConditions.
				When(CaseFieldBuilder.BuildTemplate(query, string.Empty), term).
				Then(valuesManager.TrueValueString, false).
				Else(valuesManager.FalseValueString, false);
		}

		/// <inheritdoc/>
		public override bool IsEmpty => false;

		/// <summary>
		/// Term for <see cref="FieldWhenCondition"/>.
		/// </summary>
		public TermBlock Terms => WhenCondition?.Condition;

		public FieldWhenCondition WhenCondition { get; private set; }

		/// <summary>
		/// Writes only the single WHEN. The ELSE part and the CASE keywords come from the base
		/// class.
		/// </summary>
		protected override void BuildWhenConditions(StringBuilder builder)
		{
			WhenCondition.GetText(Database, builder);
			builder.Append(" ");
		}
	}
}
