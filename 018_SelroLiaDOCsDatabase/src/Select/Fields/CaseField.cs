/*
 * Holds a CASE expression's optional simple-expression field and an ordered list of WHEN
 * conditions, and writes both into a StringBuilder through overrides of CaseFieldBase.
 */
using System.Collections.Generic;
using System.Text;
using SelroLia.DOCs.Database.Interfaces;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database.Select.Fields
{
	/// <summary>
	/// Dynamic field like case(field) when value then .. when other value then ... else ... end as some_case.
	/// </summary>
	/// <seealso cref="SelroLia.DOCs.Database.Select.Fields.CaseFieldBase" />
	public class CaseField : CaseFieldBase
	{
		private readonly List<FieldCondition> _whenConditions = new List<FieldCondition>();

		public string SimpleExpressionField { get; }

		public List<FieldCondition> WhenConditions => _whenConditions;

		public CaseField(QueryBuilder query, string simpleExpressionField, string alias) : base(query, alias)
		{
			SimpleExpressionField = simpleExpressionField;
		}

		/// <inheritdoc />
		public override bool IsEmpty => WhenConditions == null || WhenConditions.Count == 0;

		/// <summary>
		/// Writes nothing when the field is null or empty, so the CASE becomes a searched one;
		/// otherwise writes the field followed by a space.
		/// </summary>
		protected override void BuildSimpleExpression(StringBuilder builder)
		{
			if (string.IsNullOrEmpty(SimpleExpressionField))
				return;
			builder.Append(SimpleExpressionField).Append(" ");
		}

		protected override void BuildWhenConditions(StringBuilder builder)
		{
			// Conditions are written in list order, each followed by a space, e.g. "WHEN a THEN 1
			// WHEN b THEN 2 ".
			WhenConditions.ForEach(condition =>
			{
				condition.GetText(Database, builder);
				builder.Append(" ");
			});
		}
	}
}
