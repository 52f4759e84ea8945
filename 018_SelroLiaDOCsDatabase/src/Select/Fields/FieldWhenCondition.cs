/*
 * Renders a searched WHEN branch whose test is a term block, written as "WHEN <terms> THEN
 * <value>".
 */
using System;
using System.Text;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database.Select.Fields
{
	public class FieldWhenCondition : FieldCondition
	{
		/// <summary>
		/// Gets the <see cref="TermBlock"/> - condition
		/// </summary>
		/// <value>
		/// The <see cref="TermBlock"/> - condition.
		/// </value>
		public TermBlock Condition { get; }

		public FieldWhenCondition(CaseFieldBase owner, TermBlock condition, object thenValue, bool escapeThenValue = true) : base(owner, thenValue, escapeThenValue)
		{
			// The condition may not be null, because GetText writes it unconditionally.
			Condition = condition ?? throw new ArgumentNullException(nameof(condition));
		}

		public override void GetText(DatabaseGateway database, StringBuilder builder)
		{
			CheckArguments(database, builder);
			builder.Append(@"WHEN ");
			Condition.GetText(database, builder);
			// A null result value leaves "THEN " with nothing after it.
			builder.Append(" THEN ").Append(ResultValue);
		}
	}
}
