using System.Text;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database.Select.Fields
{
	/// <summary>
	/// Condition like WHEN value THEN ... in DB-Expression. 
	/// </summary>
	public class FieldWhenValueCondition : FieldCondition
	{
		/// <summary>
		/// Gets the <see cref="object"/> - condition.
		/// </summary>
		/// <value>
		/// The <see cref="object"/> - condition.
		/// </value>
		public object WhenValue { get; private set; }

		/// <summary>
		/// The THEN value is set by the base constructor first. The WHEN value is escaped
		/// separately, and each has its own flag.
		/// </summary>
		public FieldWhenValueCondition(CaseFieldBase owner, object whenValue, object thenValue, bool escapeWhenValue = true, bool escapeThenValue = true) : base(owner, thenValue, escapeThenValue)
		{
			SetWhenValue(whenValue, escapeWhenValue);
		}

		public void SetWhenValue(object whenValue, bool escapeWhenValue = true)
		{
			WhenValue = escapeWhenValue ? Owner.Database.Escape(whenValue) : whenValue;
		}

		public override void GetText(DatabaseGateway database, StringBuilder builder)
		{
			CheckArguments(database, builder);
			// Produces e.g. "WHEN 'A' THEN 1". A null THEN value writes "WHEN 'A' THEN " with
			// nothing after it.
			// A term (such as an EXISTS sub-query) is written as its SQL text, not its type name.
			if (WhenValue is EscapedValue { SourceValue: TermBlockItem term })
			{
				builder.Append("WHEN ");
				term.GetText(database, builder);
				builder.Append($" THEN {ResultValue}");
			}
			else
				builder.Append($@"WHEN {WhenValue} THEN {ResultValue}");
			// When the escaped WHEN value wraps a OneOfTerm with a select sub-query, that
			// sub-query's parameters are added to the owning query each time the text is built.
			if (WhenValue is EscapedValue escapedValue)
			{
				if (escapedValue.SourceValue is OneOfTerm oneOfTerm)
				{
					if (oneOfTerm.Select is SelectQueryBuilder selectQueryBuilder)
						Owner.Query.AddParametersFromQuery(selectQueryBuilder);
				}
			}
		}
	}
}
